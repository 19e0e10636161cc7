/*
 * Drives the room screen after creating or joining. Enter resets the player list and enables Start
 * only for the server. The host's StartListen polls the Players table every five seconds and opens
 * connections to players it doesn't know yet. AddPlayer and RemovePlayer keep the on-screen list
 * keyed by player id, while the local player's row is added without an id. Exit removes either the
 * room or the player's row, depending on role, and then closes connections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyRoom : MonoBehaviour
{

	public LobbyPlayer lobbyPlayerPrefab;
	[Space]
	public Transform scrollContent;
	public TextMeshProUGUI lobbyRoomName;
	public Button startButton;

	[Space]
	public SceneBundle level1;

	/// <summary>
	/// Keyed by player id; the local player's row isn't in it, so RemovePlayer can't remove that
	/// row.
	/// </summary>
	private Dictionary<int, LobbyPlayer> lobbyPlayers;
	private Coroutine listenCoroutine;

	private void Awake()
	{
		lobbyPlayers = new Dictionary<int, LobbyPlayer>();
	}
	private void OnDisable()
	{
		StopListen();
	}


	public void StartListen()
	{
		StopListen();
		listenCoroutine = StartCoroutine(IEListenForNewPlayers());
	}

	public void StopListen()
	{
		if (listenCoroutine != null) {
			StopCoroutine(listenCoroutine);
		}
	}

	/// <summary>
	/// A player whose public IP equals ours is reached at its LAN address, any other player at its
	/// public one. A player already in Server.Clients under that endpoint is skipped, so each poll
	/// connects only newcomers.
	/// </summary>
	private IEnumerator IEListenForNewPlayers()
	{

		string result = "";
		while (true) {
			yield return new WaitForSeconds(5);
			//Get players joined in a lobby as well
			yield return StartCoroutine(Lobby.IEGetPlayers(lobbyRoomName.text, (ctx) =>
			{
				result = ctx;
			}));

			// An empty reply splits into no entries, so the loop does nothing.
			List<string> entries = new List<string>(result.Split(new string[] { "<|>" }, System.StringSplitOptions.RemoveEmptyEntries));
			for (int i = 0; i < entries.Count; i++) {
				string[] arg = entries[i].Split(new string[] { "<:>" }, System.StringSplitOptions.RemoveEmptyEntries);
				IPAddress ip = IPAddress.Parse(arg[0]);
				IPAddress lanIp = IPAddress.Parse(arg[1]);
				int port = int.Parse(arg[2]);
				IPEndPoint connectToThisEP = new IPEndPoint(NetworkManager.CompareIPs(ip, NetworkManager.MyIP.Address) ? lanIp : ip, port); //If IP equals my public IP use lanIP, else use public IP
				Debug.Log("Found " + (NetworkManager.CompareIPs(ip, NetworkManager.MyIP.Address) ? "local" : "network") + " player: " + connectToThisEP);

				//Init connection with player
				if (!NetworkManager.Server.Clients.ContainsKey(connectToThisEP)) {
					Debug.Log("NEW PLAYER: " + connectToThisEP);
					// The local end is the LAN address on Server.PORT, and incoming messages go to
					// the server's client handler.
					NetworkManager.StartConnectionThreads(new IPEndPoint(NetworkManager.GetLANIP(), Server.PORT), connectToThisEP, new byte[0], (handler, message) =>
					{
						NetworkManager.Server.HandleClientConnection(handler, message, message.Length);
					});
				}

				yield return null;
			}
		}
	}

	public void AddPlayer(Player player)
	{
		LobbyPlayer lobbyPlayer = Instantiate(lobbyPlayerPrefab, scrollContent).GetComponent<LobbyPlayer>();
		lobbyPlayer.Init(player.name);
		lobbyPlayers.Add(player.id, lobbyPlayer);
	}

	public void AddLocalPlayer(string myName)
	{
		LobbyPlayer lobbyPlayer = Instantiate(lobbyPlayerPrefab, scrollContent).GetComponent<LobbyPlayer>();
		lobbyPlayer.Init(myName);
	}

	public void Enter(string lobbyRoomName)
	{
		gameObject.SetActive(true);

		foreach (Transform item in scrollContent) {
			Destroy(item.gameObject);
		}


		this.lobbyRoomName.text = lobbyRoomName;
		AddLocalPlayer(Lobby.GetPlayerName());
		startButton.interactable = NetworkManager.IsServer;
	}


	/// <summary>
	/// Hiding the room first triggers OnDisable, which stops the polling before the room or player
	/// row is deleted.
	/// </summary>
	public void Exit()
	{
		gameObject.SetActive(false);
		if (NetworkManager.IsServer) {
			Lobby.DeleteRoom();
		}
		else {
			Lobby.LeaveRoom();
		}
		NetworkManager.CloseConnections();
		lobbyPlayers.Clear();
	}
	public void StartGame()
	{
		NetworkManager.Server.StartGame();
	}

	/// <summary>
	/// Unknown ids are logged and ignored.
	/// </summary>
	public void RemovePlayer(int id)
	{
		if (!lobbyPlayers.ContainsKey(id)) {
			Debug.Log("Tried remove player that doesn't exist: " + id);
			return;
		}
		LobbyPlayer player = lobbyPlayers[id];
		lobbyPlayers.Remove(id);
		Destroy(player.gameObject);
	}

}
