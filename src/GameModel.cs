using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The players of the room (by PhotonView id and in join order) and the spawn points of the map.
/// </summary>
public class GameModel : MonoBehaviour
{
    public GameObject playerPrefab;
    public GameObject botPrefab;
    public int maxPlayerCount = 4;

    public Dictionary<int, PlayerManager> players = new Dictionary<int, PlayerManager>();
    public List<PlayerManager> playersList = new List<PlayerManager>();
    public int alivePlayers;

    public List<GameObject> spawnPoints = new List<GameObject>();

    public void AddPlayer(int viewId, PlayerManager player)
    {
        // A view id comes back when a player spawns again after the room was left; the new
        // player takes the old one's place.
        if (players.ContainsKey(viewId))
        {
            playersList.Remove(players[viewId]);
        }
        // The local player of the last map went with it, and RemovePlayer leaves the local player's entry.
        foreach (int gone in new List<int>(players.Keys)) if (players[gone] == null) players.Remove(gone);
        players[viewId] = player;
        playersList.Add(player);
    }

    public void RemovePlayer(int viewId)
    {
        playersList.Remove(players[viewId]);
        players.Remove(viewId);
    }
}
