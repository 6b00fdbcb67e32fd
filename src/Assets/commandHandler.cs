using UnityEngine;
using System;

[Serializable]
public class gosubEntry
{
	public int lineNumber;
	public string programName = string.Empty;
	
	public gosubEntry(int x, string y)
	{
		lineNumber = x;
		programName = y;
	}
}
