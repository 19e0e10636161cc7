/*
 * Keeps a single scene instance that, in online games, spawns the local player and one
 * network-driven avatar per known peer. It then starts the UDP listener on whichever side this
 * process is. Spawn points and avatar prefabs are indexed by player ID minus 100, and it also
 * exposes cursor locking and the pause menu.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public bool isOnline;

    [Space]
    [SerializeField] private PlayerController playerControllerPrefab;
    [SerializeField] private NetworkPlayerController[] networkPlayerPrefabs;
    [SerializeField] private Transform[] spawnPoints;

    [Space]
    public PauseMenu pauseMenu;
    public static PauseMenu PauseMenu => Instance.pauseMenu;

    private void Awake()
    {
        // The first instance wins, and any later copy destroys its whole GameObject.
        if (!Instance) Instance = this;
        else Destroy(gameObject);
    }

    private void Start()
    {
        // Offline scenes spawn nothing here.
        if (!isOnline) return;

        SpawnPlayer();

        // The server lists peers from its client connections, and a client lists them from the
        // players it learned over TCP.
        if (NetworkManager.IsServer)
        {
            NetworkManager.Server.StartUDPListenThread();
            Debug.Log("SPAWNING THIS MANY PLAYERS: " + NetworkManager.Server.Clients.Count);
            foreach (ClientConnection clientConnection in NetworkManager.Server.Clients.Values) SpawnNetworkPlayer(clientConnection.player);
        }
        else
        {
            NetworkManager.Client.StartUDPListenThread();
            foreach (Player player in NetworkManager.Client.Players.Values) SpawnNetworkPlayer(player);
        }
    }

    private void SpawnPlayer()
    {
        // IDs start at 100, so ID 100 uses spawnPoints[0] and ID 102 uses spawnPoints[2]. An index
        // past the array throws.
        int playerIndex = NetworkManager.MyID - 100;
        PlayerController playerObject = Instantiate(playerControllerPrefab, spawnPoints[playerIndex].transform.position, spawnPoints[playerIndex].transform.rotation);
        PlayerController playerController = playerObject.GetComponent<PlayerController>();
    }

    private void SpawnNetworkPlayer(Player player)
    {
        int playerIndex = player.id - 100;
        // The same index picks the avatar prefab, which gives each ID its own model.
        NetworkPlayerController networkPlayerObject = Instantiate(networkPlayerPrefabs[playerIndex], spawnPoints[playerIndex].transform.position, spawnPoints[playerIndex].transform.rotation);
        NetworkPlayerController networkPlayerController = networkPlayerObject.GetComponent<NetworkPlayerController>();
        player.SetNetworkPlayer(networkPlayerController);
    }

    /// <summary>
    /// Unlocked shows the cursor and frees it, while locked hides it and pins it to the window.
    /// </summary>
    public static void ToggleCursor(bool unlocked)
    {
        Cursor.lockState = unlocked ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = unlocked;
    }
}
