/*
 * Applies the setOptions notification by copying text delay and music and effect volumes from the
 * variable store into the interface and audio handler. skipToNextChoice is forwarded to the
 * interface; any other key goes to the base receiver.
 */
using UnityEngine;

public class DHOptionsSetter : notifyReceiver
{
	visualsBase viz;
	audioBase aud;
	varDB vars;

	void Start()
	{
		initReceiver();
		
		// Without logistics the references stay null and setOptions changes nothing.
		if(logistics != null)
		{
			vars = logistics.memory;
			viz = logistics.userInterface;
			aud = logistics.soundHandler;
		}
	}
	
	void Update()
	{
	}
	
	protected float getVal(string key)
	{
		float val;
		// A missing or non-numeric value gives 0, because TryParse sets its out argument to 0 on
		// failure.
		float.TryParse(vars.readDB(key), out val);
		
		return(val);
	}
	
	public override void onNotify(string key, string value)
	{
		if(key == "setOptions")
		{
			Debug.Log("Received setOptions");
			
			if(vars != null)
			{
				if(viz != null)
				{
					viz.setTexts[0].buildDelay = (int)getVal("textDelay");
				}
				
				// set audio levels
				if(aud != null)
				{
					// Stored volumes are percentages, so 50 becomes 0.5.
					aud.musicVolume = getVal("musicVolume") / 100f;
				}
				
				if(aud != null)
				{
					aud.effectVolume = getVal("sfxVolume") / 100f;
				}
				
				if(aud != null)
				{
					// Pushes the new levels onto the audio sources, which the field assignments
					// alone do not change.
					aud.enforceVolumes();
				}
			}
		}
		else if(key == "skipToNextChoice")
		{
			viz.specialOptions("skipToNextChoice", string.Empty);
		}
		
		else { base.onNotify(key, value); }	// handle generically
	}
}
