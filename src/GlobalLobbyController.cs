/*
 * Photon lobby callbacks that only log: joining and leaving, each room in a room-list update, and
 * player and room counts from lobby statistics. The static Lobby field defines a default-type
 * TypedLobby named "GlobalLobby" for use elsewhere.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlobalLobbyController : MonoBehaviourPunCallbacks
{
    public override void OnJoinedLobby()
    {
        Debug.LogError("Joined global lobby.");
    }

    public override void OnLeftLobby()
    {
        Debug.LogError("Left global lobby.");
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        // Logs a header, then one line per room with its list index and name.
        Debug.LogError("RoomList: ");
        for (int i = 0; i < roomList.Count; ++i)
        {
            Debug.LogErrorFormat(this, "[{0}] - {1}", new object[]
            {
                i,
                roomList[i].Name
            });
        }
    }

    public override void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {

        for (int i = 0; i < lobbyStatistics.Count; ++i)
        {
            // The format uses {1} and {2}, so i fills {0} and is passed but not printed. Only the
            // counts appear.
            Debug.LogErrorFormat(this, "players: {1}, rooms: {2}", new object[]
            {
                i,
                lobbyStatistics[i].PlayerCount,
                lobbyStatistics[i].RoomCount
            });
        }

    }

    private void Start()
    {

    }

    /// <summary>
    /// Waits until the client is in a lobby, then loops forever, waiting one second per pass and
    /// doing nothing else.
    /// </summary>
    private IEnumerator RefreshRoomList()
    {
        yield return new WaitUntil(() => PhotonNetwork.InLobby);
        while (true)
        {
            yield return new WaitForSeconds(1);
        }
    }

    public static TypedLobby Lobby = new TypedLobby("GlobalLobby", LobbyType.Default);
}
