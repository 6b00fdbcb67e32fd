/*
 * Closes the application on endGame; the Unity editor ignores Application.Quit.
 */
using UnityEngine;

public class gameEndingModule : MonoBehaviour
{
	public void endGame()
	{
		Application.Quit();
	}
}
