using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// This class is solely a container for information about a connected client. 
/// </summary>
public class Player
{
    public string name;
    public int id;

    //avaliable when the player joins the game world
    public NetworkPlayerController networkPlayerController { get; private set; }

    public Player(string name, int id)
    {
        this.name = name;
        this.id = id;
    }

    /// <summary>
    /// Null until the player's avatar exists in the game world, so callers check before using
    /// networkPlayerController.
    /// </summary>
    public void SetNetworkPlayer(NetworkPlayerController networkPlayerController)
    {
        this.networkPlayerController = networkPlayerController;
    }
}
