/*
 * One row of the lobby list: Init fills in the room name and a player count out of 4, and JoinRoom
 * registers this player in the database before connecting as a client.
 */
using TMPro;
using UnityEngine;

public class LobbyEntry : MonoBehaviour
{

	[Space]
	public TextMeshProUGUI roomNameText;
	public TextMeshProUGUI playerCount;

	private Connection connection;

	public void Init(string roomName, Connection connection, int playerCount)
	{
		roomNameText.text = roomName;
		this.connection = connection;
		this.playerCount.text = playerCount + "/4";
	}

	/// <summary>
	/// On success the loading screen is left shown; only a failure hides it.
	/// </summary>
	public void JoinRoom()
	{
		StartCoroutine(Lobby.IEEnterRoom(roomNameText.text, connection.port, (hasEntered) =>
		{
			if (hasEntered) {
				NetworkManager.StartClient(connection);
				Lobby.LobbyRoom.Enter(roomNameText.text);
			}
			else {
				Debug.Log("Couldn't join");
				LoadingScreen.Hide();
			}
		}));
		LoadingScreen.Show("Joining Lobby...");
	}
}
