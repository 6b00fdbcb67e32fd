/*
 * Stores game variables as string key/value pairs in a list searched linearly by key. A write
 * updates the matching entry or appends a new one, and a read of an unknown key gives an empty
 * string. Integers are kept in string form. state2String and string2State turn the list into
 * 'key:value#' segments and back for save games.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class varDBEntry{
    public string key;
    public string value;
    public varDBEntry(){}

    /// <summary>
    /// Non-numeric values read as 0, with a log message.
    /// </summary>
    public int readInt(){
        int tempInt = 0;
        if(int.TryParse(value, out tempInt))
            return tempInt;
        Debug.Log("Warning: String '" + value + "' in key '" + key + "' could not be converted to int, will be handled as 0");
        return 0;
    }

    public void setInt(int newVal){
        value = newVal.ToString();
    }
}

public class varDB : MonoBehaviour {

    public List<varDBEntry> values;

    private int getNameIndex(string name){
        for(int i = 0; i< values.Count; i++){
            if (name == values[i].key)
                return i;
        }
        return -1;
    }

    private void addValue(string key, string value){
        varDBEntry appended = new varDBEntry();
        appended.key = key;
        appended.value = value;
        values.Add(appended);
    }

    /// <summary>
    /// Updating in place keeps each key written here in a single entry.
    /// </summary>
    public void writeDB(string key, string newVal){
        int index = getNameIndex(key);
        if(index != -1){
            values[index].value = newVal;
        } else{
            addValue(key, newVal);
        }
    }
    public void writeDB(string key, int newVal){
        writeDB(key, newVal.ToString());
    }


    public string readDB(string key){
        int index = getNameIndex(key);
        if (index != -1){
            return values[index].value;
        }
        Debug.Log("Warning: key " + key + " unknown, returning nothing!");
        return string.Empty;
    }

    /// <summary>
    /// E.g. entries hp=10 and name=Ann give 'hp:10#name:Ann#'.
    /// </summary>
    public string state2String(){   //these two are all for storing savegame data
        string retVal = string.Empty;
        foreach(varDBEntry entry in values){    //think I'll use colon rather than '=' to avoid issues with 'if var = stuff' commands
            retVal = retVal + entry.key + ':' + entry.value + '#';
        }
        Debug.Log("saveString: " + retVal);
        return retVal;
    }

    public void clearDB(){
        values.Clear();
    }

    /// <summary>
    /// With preClear set, an input of one character or less leaves the store empty.
    /// </summary>
    public void string2State(string s, bool preClear = true){    //loads the input string into the variables
        if(preClear)
            clearDB();
        if(s.Length <= 1)
            return;
        int start = 0, end = s.IndexOf('#');
        // end is relative to start, so Substring(start, end) takes exactly one segment: for
        // 'hp:10#name:Ann#', end is 5, then 8 within 'name:Ann#'. An empty segment ('##') stops
        // parsing, and each key ends at its segment's first ':'.
        while(end > 0){
            string wip = s.Substring(start, end);
            string key = wip.Substring(0, wip.IndexOf(':'));
            string val = wip.Substring(wip.IndexOf(':') + 1);
            writeDB(key, val);
            start += end + 1;
            end = s.Substring(start).IndexOf('#');
        }
    }

    // Use this for initialization
    public void Start () {
	
    }
}
