using System.Collections;
using System.Collections.Generic;
using System.Text;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The lobby before a match: the players in the room with their readiness, and the button that
/// marks the local player ready. The match starts once every player is ready.
/// </summary>
public class LobbyManager : MonoBehaviour
{
    public TMP_Text playerListText;
    public Button readyButton;

    private List<int> playerIds = new List<int>();
    private Coroutine settingReady;

    private void Awake()
    {
        readyButton.onClick.AddListener(SetReady);
    }

    private void Update()
    {
        var players = GameplayController.Instance.gameModel.players;
        var list = new StringBuilder();
        foreach (int id in playerIds)
        {
            if (players.TryGetValue(id, out PlayerManager player) && player != null)
            {
                list.AppendLine(player.name + (player.readyToPlay ? " - ready" : ""));
            }
        }
        playerListText.text = list.ToString();
    }

    public void Activate(UnityEvent refreshEvent)
    {
        gameObject.SetActive(true);
    }

    public void TryAddPlayer(int viewId)
    {
        if (!playerIds.Contains(viewId))
        {
            playerIds.Add(viewId);
        }
    }

    public void RemovePlayer(int viewId)
    {
        playerIds.Remove(viewId);
    }

    public void SetReady()
    {
        readyButton.interactable = false;
        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PropagateReadiness", RpcTarget.All, true);
    }

    public void UnreadyPlayer()
    {
        readyButton.interactable = true;
        PlayerManager.LocalPlayerManagerInstance.photonView.RPC("PropagateReadiness", RpcTarget.All, false);
    }

    /// <summary>
    /// After a match: the ready button is offered again for the next map's lobby.
    /// </summary>
    public void ResetPlayers()
    {
        StopSettingReady();
        readyButton.interactable = true;
    }

    public void SetReadyAfter(float seconds)
    {
        StopSettingReady();
        settingReady = StartCoroutine(ReadyAfter(seconds));
    }

    public void StopSettingReady()
    {
        if (settingReady != null)
        {
            StopCoroutine(settingReady);
        }
    }

    private IEnumerator ReadyAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        SetReady();
    }
}
