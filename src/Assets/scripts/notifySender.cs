using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Notify sender. Handles a database of notifyable objects mapped to sender names.
/// </summary>
public class notifySender : MonoBehaviour
{
	[System.Serializable]
	public class notifyDatabaseEntry
	{
		public string key;
		public List<notifyReceiver>receivers;
	}
	
	public List<notifyDatabaseEntry> notifiableObjects;

	public notifyDatabaseEntry findMe(string key)
	{
		// With duplicate keys, only the first entry is ever used.
		foreach(notifyDatabaseEntry n in notifiableObjects)
		{
			if(n.key == key)
			{
				return(n);
			}
		}
		
		return(null);
	}
	
	public void sendNotify(string obj, string comm, string value)
	{
		notifyDatabaseEntry n = findMe(obj);
		
		// Unknown sender names are dropped without a warning.
		if(n == null) 
		{
			return; 
		}
		
		// Every receiver gets the same command and value in list order, and each one filters by
		// its own notification keys.
		foreach(notifyReceiver r in n.receivers)
		{
			r.onNotify(comm, value);
		}
	}
	
	void Start () {	// Use this for initialization
	}

	void Update () {	// Update is called once per frame
	}
}
