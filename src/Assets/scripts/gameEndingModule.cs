using UnityEngine;

public class gameEndingModule : MonoBehaviour
{
	public gameEndingModule()
	{
	}

	public void endGame()
	{
		Application.Quit();
	}
}
