/*
 * A pause overlay: Toggle shows or hides the menu together with the cursor. Both leave options
 * close network connections first, then one loads the main menu and the other quits.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{

	[SerializeField]
	private GameObject pauseMenu;

	private PlayerController playerController;

	private void Start()
	{
		Toggle(false);
	}


	public void Toggle(bool show)
	{
		pauseMenu.SetActive(show);
		GameManager.ToggleCursor(show);
	}
	public void Toggle()
	{
		Toggle(!pauseMenu.activeSelf);
	}

	public void LeaveToMainMenu()
	{
		NetworkManager.CloseConnections();
		LoadingScreen.LoadScene("MainMenu_1", "Leaving game");
	}
	public void LeaveToDesktop()
	{
		NetworkManager.CloseConnections();
		Application.Quit();
	}
}
