/*
 * Turns a text asset chosen by name from sourceFiles into rows of cells, splitting first on
 * newline and then on '|'. The two-argument readFile also reports the chosen asset's name, while
 * the one-argument form passes a throwaway string and discards it. With outputFileOnDebug set,
 * every parsed row is also written to the log.
 */
using UnityEngine;
using System.Collections.Generic;

public class CSVReader : MonoBehaviour {
	
	const char lineDelimiter = '\n';
	const char cellDelimiter = '|';
	
	public List<TextAsset> sourceFiles;
	public bool outputFileOnDebug = false;
	
	private TextAsset findFile(string fileName)
	{
		foreach(TextAsset t in sourceFiles)
		{
			if(t.name == fileName)
			{
				return(t);
			}
		}
		
		return(null);
	}
	
	/// <summary>
	/// Loads data from a CSV file into a list of entries splitted by linedelimiter and then cell delimiters.
	/// </summary>
	/// <returns>The parsed file.</returns>
	/// <param name="programLoad">Name of file to load (w/o suffix!)</param>
	public List<List<string>> readFile(string programLoad = "")
	{
		string dummyRetString = string.Empty;
		return readFile(programLoad, ref dummyRetString);
	}
	
	public List<List<string>> readFile(string programLoad, ref string retProgramName)
	{
		TextAsset localSource;
		
		// An empty name selects the first asset in sourceFiles; with an empty list this index
		// throws instead of returning null.
		if(programLoad == string.Empty)
		{
			localSource = sourceFiles[0];
		}
		else
		{
			localSource = findFile(programLoad);
		}
		
		// Reached when no asset has the requested name: the caller gets null and an empty name.
		if(localSource == null)
		{
			Debug.Log("No Sourcefile specified! Aborting.");
			retProgramName = string.Empty;
			return(null);
		}
		
		retProgramName = localSource.name;
		
		List <List<string>> result = new List<List<string>>();
		
		// Only '\n' is split on, so with CRLF text each row's last cell keeps a trailing '\r', and
		// a trailing newline adds a final row holding one empty cell.
		string[] lineArray = localSource.text.Split(lineDelimiter);
		
		foreach(string thisLine in lineArray)
		{
			string[] cellArray = thisLine.Split(cellDelimiter);
			
			result.Add(new List<string>(cellArray));
		}
		
		if(outputFileOnDebug)
		{
			foreach(List<string> eachLine in result)
			{
				string thisLine = string.Empty;
				
				foreach(string thisCell in eachLine)
				{
					// Each cell is followed by a slash, so the row a|b logs as a/b/.
					thisLine = thisLine + thisCell + "/";
				}
				
				Debug.Log("csv line: " + thisLine);
			}
		}
		
		return(result);
		
	}
	
	void Start () {
	}
}
