/*
 * Runs the public lobby list through HTTP form posts: lobbies and joined players live in Lobbies
 * and Players tables, read by posting a selection and query, and written by posting a SQL
 * statement whose reply is "1" on success. Creating a room looks up the public IP and inserts a
 * Lobbies row, and only then starts the server and opens the LobbyRoom. Joining counts players
 * before inserting a Players row. Replies come back as rows split by "<|>" and fields split by
 * "<:>". The static methods go through the single instance kept by Awake, so they need it to have
 * run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Lobby : MonoBehaviour
{

	/// <summary>
	/// GET_URL serves the table and condition reads, SET_URL the inserts and deletes sent by
	/// IESend, and SQL_URL the reads that pass a whole query.
	/// </summary>
	private const string GET_URL = "http://lobby.example/GetLobbyEntries.php";
	private const string SET_URL = "http://lobby.example/SetLobbyEntries.php";
	private const string SQL_URL = "http://lobby.example/LobbySQLinjection.php";

	public static LobbyRoom LobbyRoom
	{
		get
		{
			return Instance.lobbyRoom;
		}
	}

	/// <summary>
	/// Set by the first Awake; later copies destroy themselves, so every static call goes through
	/// this one.
	/// </summary>
	private static Lobby Instance;
	public static bool Exists { get; private set; }

	public InputField input_roomName, input_playerName;
	[Space]
	public Transform lobbyContent;
	public LobbyEntry lobbyEntryPrefab;

	[Space]

	public LobbyRoom lobbyRoom;



	private void Awake()
	{
		if (!Instance) {
			Instance = this;
		}
		else {
			Destroy(this.gameObject);
			return;
		}
	}

	/// <summary>
	/// Refreshes the list each time the lobby screen is shown.
	/// </summary>
	private void OnEnable()
	{
		RefreshLobbyList();
		Exists = true;
	}
	private void OnDisable()
	{
		Exists = false;
	}

	/// <summary>
	/// Ignores an empty room name. The server starts only after the Lobbies insert succeeds, and
	/// the loading screen stays up until the callback runs, whatever its outcome.
	/// </summary>
	public void CreateRoom()
	{
		if (input_roomName.text.Length < 1) {
			return;
		}

		int port = Server.PORT;
		StartCoroutine(IECreateRoom(input_roomName.text, port, (hasCreated) =>
		{
			if (hasCreated) {
				NetworkManager.StartServer(port);
				lobbyRoom.Enter(input_roomName.text);
				lobbyRoom.StartListen();
			}
			else {
				Debug.Log("Couldn't create lobby");
			}
			LoadingScreen.Hide();
		}));
		LoadingScreen.Show();
	}

	public static void DeleteRoom()
	{
		Instance.StartCoroutine(IEDeleteRoom(true));
	}

	/// <summary>
	/// Old entries are destroyed before reloading, so the list holds only rows from the latest
	/// reply.
	/// </summary>
	public static void RefreshLobbyList()
	{
		Debug.Log("Refresh lobby");
		foreach (Transform item in Instance.lobbyContent) {
			Destroy(item.gameObject);
		}
		Instance.StartCoroutine(Instance.LoadLobbyEntries());
	}


	/// <summary>
	/// Each row holds name, public IP, LAN IP, port and count. A row with fewer than five fields
	/// shows a count of 1 for the host alone; otherwise the stored count plus one is shown, so 2
	/// gives 3. Each yield spreads the entry creation over several frames.
	/// </summary>
	private IEnumerator LoadLobbyEntries()
	{
		//Get players joined in a lobby as well
		string result = "";
		yield return StartCoroutine(GetDatabaseData("lobbyname, ip, lan, port, playercount", "SELECT Lobbies.lobbyname, Lobbies.ip, Lobbies.lan, Lobbies.port, playercount FROM Lobbies LEFT JOIN(SELECT lobbyname, COUNT(*) AS playercount FROM Players GROUP BY lobbyname) Players ON Lobbies.lobbyname = Players.lobbyname;", (ctx) =>
		{
			result = ctx;
		}));


		List<string> entries = new List<string>(result.Split(new string[] { "<|>" }, System.StringSplitOptions.RemoveEmptyEntries));
		for (int i = 0; i < entries.Count; i++) {
			string[] args = entries[i].Split(new string[] { "<:>" }, System.StringSplitOptions.RemoveEmptyEntries);
			Instantiate(lobbyEntryPrefab, lobbyContent).Init(args[0], new Connection(IPAddress.Parse(args[1]), IPAddress.Parse(args[2]), int.Parse(args[3])), args.Length < 5 ? 1 : int.Parse(args[4]) + 1);
			yield return null;
		}
	}


	/// <summary>
	/// On a network or HTTP error, or a reply of "0" for no rows, the callback is never invoked, so
	/// callers keep their default value.
	/// </summary>
	private IEnumerator GetDatabaseData(string selection, string sql, System.Action<string> action)
	{
		List<IMultipartFormSection> form = new List<IMultipartFormSection>();
		form.Add(new MultipartFormDataSection("sel", selection));
		form.Add(new MultipartFormDataSection("sql", sql));

		UnityWebRequest uwr = UnityWebRequest.Post(SQL_URL, form);
		yield return uwr.SendWebRequest();

		if (uwr.isNetworkError || uwr.isHttpError) {
			Debug.Log(uwr.error);
		}
		else {
			if (uwr.downloadHandler.text == "0") {
				Debug.Log("[ERROR] 0 results.");
				yield break;
			}
			action.Invoke(uwr.downloadHandler.text);
		}
	}

	private IEnumerator GetDatabaseData(string selection, string table, string condition, System.Action<string> action)
	{
		List<IMultipartFormSection> form = new List<IMultipartFormSection>();
		form.Add(new MultipartFormDataSection("sel", selection));
		form.Add(new MultipartFormDataSection("table", table));
		form.Add(new MultipartFormDataSection("condition", condition));

		UnityWebRequest uwr = UnityWebRequest.Post(GET_URL, form);
		yield return uwr.SendWebRequest();

		if (uwr.isNetworkError || uwr.isHttpError) {
			Debug.Log(uwr.error);
		}
		else {
			if (uwr.downloadHandler.text == "0") {
				Debug.Log("[ERROR] 0 results.");
				yield break;
			}
			action.Invoke(uwr.downloadHandler.text);
		}
	}

	/// <summary>
	/// Doubles backslashes and single quotes, so a'b\c becomes a''b\\c; null is returned as null.
	/// </summary>
	private static string EscapeSql(string value)
	{
		if (value == null) {
			return null;
		}
		return value.Replace("\\", "\\\\").Replace("'", "''");
	}

	/// <summary>
	/// IECountPlayers already adds one, so the insert runs only when fewer than three Players rows
	/// exist for the room. Otherwise hasEntered gets false without any write.
	/// </summary>
	public static IEnumerator IEEnterRoom(string roomName, int port, System.Action<bool> hasEntered)
	{
		//Add player count
		bool gotSent = false;
		int playerCount = 0;
		yield return Instance.StartCoroutine(IECountPlayers(roomName, (ctx) => { playerCount = ctx; }));

		if (playerCount < 4) {
			string sql = string.Format("INSERT INTO Players (lobbyname, ip, lan, port) VALUES ('{0}', '{1}', '{2}', '{3}')", EscapeSql(roomName), NetworkManager.MyIP.Address, NetworkManager.GetLANIP(), NetworkManager.MyIP.Port);
			yield return Instance.StartCoroutine(IESend(sql, (ctx) =>
			{
				gotSent = ctx;
			}));
		}
		Debug.Log(gotSent ? "[Published Player]" : "[Player publish failed]");

		hasEntered.Invoke(gotSent);
	}

	public static void LeaveRoom()
	{
		Instance.StartCoroutine(IELeaveRoom());
	}
	/// <summary>
	/// Deletes this machine's Players row, matched by public and LAN address, then refreshes the
	/// list whether or not the delete succeeded.
	/// </summary>
	public static IEnumerator IELeaveRoom()
	{
		Debug.Log("Start leave");
		bool gotSent = false;

		string sql = string.Format("DELETE FROM `Players` WHERE `Players`.`ip` = '{0}' AND `Players`.`lan` = '{1}'", NetworkManager.MyIP.Address, NetworkManager.GetLANIP());
		yield return Instance.StartCoroutine(IESend(sql, (ctx) =>
		{
			gotSent = ctx;
		}));

		Debug.Log(gotSent ? "[Deleted player entry]" : "[Delete player entry failed]");
		RefreshLobbyList();
	}

	/// <summary>
	/// Callers seed their value with the LAN address first, so that address stays if this never
	/// calls back.
	/// </summary>
	public static IEnumerator IEGetPublicIP(System.Action<IPAddress> ipRef)
	{
		//Get my IP, the LAN address when the check fails or can't be read
		return NetworkManager.IEGetPublicIP(ipRef);
	}



	/// <summary>
	/// Matches the Lobbies row by public IP and Server.PORT, which removes the room this machine
	/// created on that port.
	/// </summary>
	public static IEnumerator IEDeleteRoom(bool refreshList)
	{
		Debug.Log("Start delete");
		bool gotSent = false;

		//Get my IP
		IPAddress myIp = NetworkManager.GetLANIP();
		yield return Instance.StartCoroutine(IEGetPublicIP((ctx) =>
		{
			myIp = ctx;
		}));

		//UPLOAD
		string sql = string.Format("DELETE FROM `Lobbies` WHERE `Lobbies`.`ip` = '{0}' AND `Lobbies`.`port` = '{1}'", myIp, Server.PORT);
		yield return Instance.StartCoroutine(IESend(sql, (ctx) =>
		{
			gotSent = ctx;
		}));

		Debug.Log(gotSent ? "[Deleted Lobby]" : "[Delete lobby failed]");

		if (refreshList) {
			RefreshLobbyList();
		}
	}

	/// <summary>
	/// The result is true only when the reply body is exactly "1". Any other body, or a network or
	/// HTTP error, gives false.
	/// </summary>
	public static IEnumerator IESend(string sql, System.Action<bool> gotSent)
	{
		List<IMultipartFormSection> form = new List<IMultipartFormSection>();
		form.Add(new MultipartFormDataSection("sql", sql));

		UnityWebRequest uwr = UnityWebRequest.Post(SET_URL, form);
		yield return uwr.SendWebRequest();

		if (uwr.isNetworkError || uwr.isHttpError) {
			Debug.Log(uwr.error);
			Debug.Log("Returned NOTHING!");
			gotSent.Invoke(false);
		}
		else {
			if (uwr.downloadHandler.text == "1") {
				gotSent.Invoke(true);
			}
			else {
				gotSent.Invoke(false);
			}
		}
	}

	/// <summary>
	/// Starts from the LAN address and replaces it with the public one when found, then inserts the
	/// name, public IP, LAN IP and port into Lobbies.
	/// </summary>
	public static IEnumerator IECreateRoom(string roomName, int port, System.Action<bool> onDone)
	{

		bool gotSent = false;
		//Get my IP
		IPAddress myIp = NetworkManager.GetLANIP();
		yield return Instance.StartCoroutine(IEGetPublicIP((ctx) => { myIp = ctx; }));

		//UPLOAD

		string sql = string.Format("INSERT INTO Lobbies (lobbyname, ip, lan, port) VALUES ('{0}', '{1}', '{2}', '{3}')", EscapeSql(roomName), myIp, NetworkManager.GetLANIP(), port);
		yield return Instance.StartCoroutine(IESend(sql, (ctx) =>
		{
			gotSent = ctx;
		}));

		Debug.Log(gotSent ? "[Published Lobby]" : "[Lobby publish failed]");
		onDone.Invoke(gotSent);
	}




	/// <summary>
	/// Stripping the "&lt;:&gt;&lt;|&gt;" separators leaves the bare number, and an empty or
	/// missing reply counts as 0. The result is the number of rows plus one, so 2 rows give 3.
	/// </summary>
	public static IEnumerator IECountPlayers(string roomName, System.Action<int> onDone)
	{
		string result = "";
		yield return Instance.StartCoroutine(Instance.GetDatabaseData("COUNT(*)", "Players", "lobbyname = '" + EscapeSql(roomName) + "'", (ctx) => { result = ctx; }));

		result = result.Replace("<:><|>", ""); //remove weird characters
		Debug.Log("COUNT: " + result);
		if (string.IsNullOrEmpty(result.Trim()))
			result = "0";

		onDone.Invoke(int.Parse(result) + 1); //Returns player count +1 (for myself who is host)

	}

	/// <summary>
	/// Passes on the raw ip, lan and port rows for the room, or an empty string when there are none
	/// or the request fails.
	/// </summary>
	public static IEnumerator IEGetPlayers(string roomName, System.Action<string> onDone)
	{
		string result = "";
		yield return Instance.StartCoroutine(Instance.GetDatabaseData("ip, lan, port", "SELECT ip, lan, port FROM Players WHERE lobbyname = '" + EscapeSql(roomName) + "'", (ctx) => { result = ctx; }));
		Debug.Log("RESULT:" + result);
		onDone.Invoke(result);
	}

	public static string GetPlayerName()
	{
		if (!string.IsNullOrEmpty(Instance.input_playerName.text)) {
			return Instance.input_playerName.text;
		}
		return "Peter";
	}

	public void QuitGame()
	{
		Application.Quit();
	}
}
