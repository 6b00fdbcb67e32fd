/*
 * Pairs a line number with a program name; serializable so Unity can store it in scenes.
 */
using UnityEngine;
using System;

[Serializable]
public class gosubEntry
{
	public int lineNumber;
	public string programName = string.Empty;
	
	public gosubEntry(int line, string name)
	{
		lineNumber = line;
		programName = name;
	}
}
