/*
 * Records Steam achievements once the Steam API has been initialised in Awake. If that
 * initialisation fails, unlock and reset calls only log a warning.
 */
using UnityEngine;
using Steamworks;

public class achievementModule : MonoBehaviour
{
	
	bool inited;
	
	void Awake()
	{
		// try and init steam
		inited = SteamAPI.Init();
		
		if(!inited)
		{
			Debug.LogWarning("Could not log in to Steam! Achievements are not recorded!");
		}
	}
	
	public virtual void unlockAchievement(string achievementID)
	{
		if(inited)
		{
			SteamUserStats.SetAchievement(achievementID);
			// SetAchievement marks the achievement locally; StoreStats sends the change to Steam.
			SteamUserStats.StoreStats();
		}
		else
		{
			Debug.LogWarning("Steam not initialised! Achievement not recorded!");
		}
	}
	
	public virtual void resetAllAchievements()
	{
		if(inited)
		{
			// The true argument resets achievements as well as stats.
			SteamUserStats.ResetAllStats(true);
			Debug.Log("All Stats and and achievements are reset");
		}
		else
		{
			Debug.LogWarning("Steam not initialised! Stats and achievements not reset!");
		}		
	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
