using UnityEngine;
using System.Collections.Generic;

public class saveGameHandlerBase : MonoBehaviour {

    public List<varDB> saveables;           //this so a savegame only stores variable data from things actively loaded in into the memory

    /// <summary>
    /// Each saveable's state is followed by '|'. gameLoad hands segments back by list position, so
    /// saveables must keep the same order between saving and loading.
    /// </summary>
    public void gameSave(string key){   //this stores the saveString for the entire game
        string retVal = string.Empty;
        foreach(varDB db in saveables){
            retVal = retVal + db.state2String() + '|';
        }
        PlayerPrefs.SetString(key, retVal);
    }

    public void gameLoad(string key){
        if(!PlayerPrefs.HasKey(key)){
            Debug.LogWarning("Save '" + key + "' not available, aborting");
            return;
        }
        string saveString = PlayerPrefs.GetString(key);
        if(saveString.Length > 0){
        int start = 0, end = saveString.IndexOf('|');
        foreach(varDB db in saveables){
            if(end < 0)
                break;
            // end is measured from start, so it doubles as the segment length.
            db.string2State(saveString.Substring(start, end), true);
            start += end + 1;
            end = saveString.Substring(start).IndexOf('|');
        }
        }
    }

    public void gameClear(string key){  // low-level clear-save
        PlayerPrefs.SetString(key, string.Empty);
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
