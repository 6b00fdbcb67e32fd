using UnityEngine;
using System;
using System.Collections.Generic;

public class notifyReceiver : MonoBehaviour
{
	
	[System.Serializable]
	public class notification
	{
		public string key = "default";
		public bool enabled;
		public notifyType type;
		public string variableName;
		public string labelName;
		public string filename;
	}
	
	public programLogistics logistics;
	public List<notification> notifications;
	private bool inited;
	
	/// <summary>
	/// Resolves logistics from the same GameObject when it is not assigned; onNotify calls this on
	/// each notification.
	/// </summary>
	protected void initReceiver()
	{
		if(inited) { return; }
		
		if(logistics == null)
		{
			logistics = GetComponent<programLogistics>();
		}
	}
	
	private void executeNotification(notification n, string value)
	{
		if(n == null) { return;} // trash call
		
		// Disabled notifications are logged and dropped; notifyAccept toggles this flag.
		if(!n.enabled)
		{
			Debug.LogWarning("Notify '" + n.key + "' not enabled! Ignoring...");
			return;
		}
		
		// name a value if given
		if(value != string.Empty)
		{
			logistics.setMemVal(n.variableName, value);
		}
		
		// execute provided message		
		switch(n.type)
		{
			case notifyType.setVariable:		// just set a variable, don't make a fuzz about it
				break;
			
			case notifyType.commandStart:		// start a new command at fisrt line
				
				// Only commandStart checks for a filename; commandStartAt passes it through
				// unchecked.
				if(n.filename != string.Empty)
				{
					logistics.notifyCommandHandling(n.filename, string.Empty, false);
				}
				else
				{
					Debug.LogWarning("No filename specified for '" + n.key + "'");
				}
				break;
				
			case notifyType.commandStartAt:		// start a new command at specified filename and label
				logistics.notifyCommandHandling(n.filename, n.labelName, false);
				break;
				
			case notifyType.commandGosub:		// gosub at given label
				// Only the gosub case passes true as the last argument, and it supplies a label
				// but no file.
				logistics.notifyCommandHandling(string.Empty, n.labelName, true);
				break;
			
			case notifyType.resume:				// resume command handling after halt
				logistics.resume();
				break;
				
			case notifyType.reveal:				// reveal offsceen text
				if(logistics.userInterface != null) { logistics.userInterface.reveal(); }
				break;
				
			default:							// something else happened...
				Debug.LogWarning("Notification type '" + n.type + "' not yet implemented in receiver.");
				break;
		}
	}
	
	private notification findMe(string key)
	{
		// With duplicate keys, the first match wins.
		foreach(notification n in notifications)
		{
			if(n.key == key)
			{
				return(n);
			}
		}
		
		return(null);
	}
	
	/// <summary>
	/// Called when the receiver is notified of an event
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public virtual void onNotify(string key, string value)
	{
		initReceiver();
		
		if(logistics == null)
		{
			Debug.LogWarning("No program logistics to communicate, ignoring!");
			return;
		}
		
		notification n = findMe(key);
		
		// Unknown keys are ignored silently; subclasses pass keys they don't handle to this
		// method.
		if(n != null)
		{
			executeNotification(n, value);
		}
	}
	
	/// <summary>
	/// Sets whether to accept a key or not
	/// </summary>
	/// <param name="key">key to be un/enabled</param>
	/// <param name="val">0=disable, 1=enable</param>
	public void notifyAccept(string key, int val)
	{
		notification n = findMe(key);
		
		if(n != null)
		{
			// Only exactly 1 enables; any other value disables.
			n.enabled = (val == 1 ? true : false);
		}
	}
	
	void Start()
	{
	}
	
	void Update()
	{
	}
}
