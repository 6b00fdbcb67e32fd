/*
 * Plays named clips from three lists on music, speech and effect AudioSources, creating at Start
 * any source not assigned in the inspector. Music uses two sources: each music change swaps them,
 * so the previous track keeps playing on the slave deck. Update then ramps both deck volumes over
 * musicFadeTime according to the fadeIn, fadeOut and crossFade flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class audioBase : MonoBehaviour
{
	// audio sources:
	public AudioSource music;
	public AudioSource musicSlaveDeck;
	public AudioSource speech;
	public AudioSource effect;
	
	public List<AudioClip> musicCollection;
	public List<AudioClip> speechCollection;
	public List<AudioClip> effectsCollection;
	
	public float musicVolume = 1.0f;
	public float speechVolume = 1.0f;
	public float effectVolume = 1.0f;
	
	// fade parameters
	public bool fadeIn = false;
	public bool fadeOut = false;
	public bool crossFade  = false;
	
	private float musicFadeStart;
	public float musicFadeTime = 1.0f;

	private void init()
	{
		// Music decks loop; speech and effects play once.
		addSource(ref music, true);
		addSource(ref musicSlaveDeck, true);
		addSource(ref speech, false);
		addSource(ref effect, false);
	}
	
	private void addSource(ref AudioSource s, bool loop)
	{
		if(s == null)
		{
			s = gameObject.AddComponent<AudioSource>();
			s.loop = loop;
		}
	}
	
	private void assignClip(ref AudioSource s, AudioClip c)
	{
		if(c == null)
		{
			s.Stop();
		}
		else
		{
			s.clip = c;
			s.Play();
		}
	}
	
	private AudioClip getClip(string name, List<AudioClip> list)
	{
		// An empty name or a lone '\r' yields null, which assignClip turns into stopping the
		// source.
		if(name == string.Empty ||(name.Length == 1 && name[0] == '\r'))
		{
			return(null);
		}
		
		foreach(AudioClip c in list)
		{
			if(c.name == name)
			{
				return(c);
			}
		}
		
		Debug.LogWarning("AudioClip '" + name + "' not found");
		return(null);
	}
	
	public void setMusic(string name)
	{
		// Skipped only when the same clip is already playing, so repeated calls don't restart the
		// track.
		if((music.clip == null) || (music.clip.name != name) || !music.isPlaying)
		{
			// The swap comes before assigning, so the old track continues on the slave deck while
			// the new clip starts on music.
			musicFadeInit();
			assignClip(ref music, getClip(name, musicCollection));
		}
	}
	
	public void setEffect(string name)
	{
		assignClip(ref effect, getClip(name, effectsCollection));
	}
	
	public void setSpeech(string name)
	{
		assignClip(ref speech, getClip(name, speechCollection));
	}
	
	void Start () {
		init();
	}
	
	private float musicInterPolation()
	{			
		float elapsedTime = Time.time - musicFadeStart;
		// Rises linearly from 0 to musicVolume; with musicFadeTime 2 and musicVolume 0.8, one
		// second in gives 0.4.
		return(elapsedTime/musicFadeTime * musicVolume);
	}
	
	private void musicFadeUpdate()
	{
		if(Time.time - musicFadeStart < musicFadeTime)
		{
			// crossfade, fadein or fadeout?
			if((crossFade && music.clip != null) || (fadeOut  && music.clip == null))
			{
				// The old deck drops by the amount the new one gains, e.g. 0.8 - 0.4 = 0.4 at the
				// midpoint.
				musicSlaveDeck.volume = musicVolume - musicInterPolation();
			}
			else { musicSlaveDeck.volume = 0; }
			
			// Otherwise the new deck jumps straight to full volume.
			if((crossFade && musicSlaveDeck.clip != null) || (fadeIn && musicSlaveDeck.clip == null))
			{
				music.volume = musicInterPolation();
			}
			else	{ music.volume = musicVolume; }
		}
		else 
		{
			music.volume = musicVolume;
			// After the fade time the slave deck is muted but not stopped.
			musicSlaveDeck.volume = 0;
		}
	}
	
	private void musicFadeInit()
	{
		AudioSource tempDeck = musicSlaveDeck;
		musicSlaveDeck = music;
		music = tempDeck;
		
		musicFadeStart = Time.time;
	}
	
	public void enforceVolumes()
	{
		music.volume = musicVolume;
		// Update sets the slave deck back to 0 on the next frame once the fade time has passed.
		musicSlaveDeck.volume = musicVolume;
		speech.volume = speechVolume;
		effect.volume = effectVolume;
	}
	
	void Update () {
		musicFadeUpdate();
	}
}
