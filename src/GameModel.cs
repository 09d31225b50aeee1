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
        // Players gone with the last map leave their entries (RemovePlayer skips the local player);
        // a view id that comes back after the room was left belongs to the new player.
        playersList.RemoveAll(p => p == null);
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
