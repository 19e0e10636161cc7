/*
 * Shows one player's name in the lobby room's player list.
 */
using TMPro;
using UnityEngine;

public class LobbyPlayer : MonoBehaviour
{
	public TextMeshProUGUI playerName;

	public void Init(string playerName)
	{
		this.playerName.text = playerName;
	}
}
