/*
 * Acts as the switchboard for the in-game canvas and is reached through its singleton instance.
 * Other code calls its paired Show and Hide methods to toggle the control panel, timer, lobby,
 * money panel, stats, tutorial and bottom bar. Start hides the main panels, ties coin pickups to
 * the money panel and ties leaving the room to closing the end-of-round screen. ShowEndRoundUI
 * opens that screen with the money collected this round. It also runs a one-second countdown that
 * ends by calling the caller's continue action, unless HideEndRoundUI stops it first. The class
 * also fades a greeting text in and out and attaches a name-tag canvas to each player.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using TMPro;
using DG.Tweening;

public class GameplayCanvasController : Singleton<GameplayCanvasController>
{
    public EndRoundUI endRoundUI;
    public LobbyManager lobby;
    public GameObject controlPanel;
    public MoneyPanel moneyPanel;
    public GameObject timer;
    public TMP_Text timerText;
    public ManaBar manaBar;
    public PopupWindow stats;
    public GameObject playerCanvasPrefab;
    public GameObject playerCanvasContainer;
    public Tutorial tutorial;
    public GameObject statsButton;
    public GameObject bottomUI;
    public GameObject helloText;

    private Coroutine endRoundCountdown;

    void Start()
    {
        endRoundUI.gameObject.SetActive(false);
        lobby.gameObject.SetActive(false);
        controlPanel.SetActive(false);
        moneyPanel.gameObject.SetActive(false);
        timer.SetActive(false);

        // Each collected coin adds one to the displayed money, which ShowEndRoundUI later reports
        // as the round's gain.
        Coin.onCoinCollected.AddListener(() =>
        {
            moneyPanel.IncrementByOne();
        });

        // Leaving the room (after an ad, or to rejoin) ends the end-of-round screen and its countdown.
        GameplayController.Instance.leaveRoomEvent.AddListener(HideEndRoundUI);
    }

    public void ShowControls()
    {
        controlPanel.SetActive(true);
    }

    public void HideControls()
    {
        controlPanel.SetActive(false);
    }

    public void ShowEndRoundUI(string winnerName, int localPlayerPosition, float time, UnityAction onContinue, UnityAction onWatchAdPressed)
    {
        // The money panel's running value is passed on as the round's gained gold.
        endRoundUI.Show(winnerName, localPlayerPosition, moneyPanel.moneyValue, onWatchAdPressed);
        // The handle is kept so HideEndRoundUI can stop the countdown before onContinue runs.
        endRoundCountdown = StartCoroutine(UpdateEndRoundTime(time, onContinue));
    }

    private IEnumerator UpdateEndRoundTime(float time, UnityAction onContinue)
    {
        while (time > 0)
        {
            // Ticks play on the last three counts; starting from 5, the screen shows 5, 4, 3, 2
            // and 1, with ticks at 3, 2 and 1.
            if(time <= 3)
            {
                AudioManager.Instance.Play("Tick", 1f);
            }
            endRoundUI.UpdateRemainingTime(time);
            time--;
            yield return new WaitForSeconds(1);
        }
        AudioManager.Instance.Play("TickGo",1f);
        // Runs one second after the last shown value, and never runs if the coroutine was stopped.
        onContinue();
    }

    public void HideEndRoundUI()
    {
        if (endRoundCountdown != null) StopCoroutine(endRoundCountdown);
        // The activeSelf check keeps Hide from running when the screen was never opened or is
        // already closed.
        if (endRoundUI.gameObject.activeSelf) endRoundUI.Hide();
    }

    public void ShowTimer()
    {
        timer.SetActive(true);
    }

    public void SetTimer(string value)
    {
        timerText.text = value;
    }

    public void HideTimer()
    {
        timer.SetActive(false);
    }

    public void ShowLobby(UnityEvent refreshEvent)
    {
        lobby.Activate(refreshEvent);
    }

    public void HideLobby()
    {
        lobby.gameObject.SetActive(false);
    }

    public void ShowMoneyPanel()
    {
        moneyPanel.Show(0);
    }

    public void HideMoneyPanel()
    {
        moneyPanel.gameObject.SetActive(false);
    }

    public void ShowStats()
    {
        stats.Show();
    }
    public void HideStats()
    {
        stats.Hide();
    }

    public void ShowTutorial()
    {
        tutorial.Show(true);
    }

    public void HideTutorial()
    {
        tutorial.Hide();
    }

    public void ShowBottomUI()
    {
        bottomUI.SetActive(true);
    }

    public void HideBottomUi()
    {
        bottomUI.SetActive(false);
    }

    public void ShowHelloText()
    {
        helloText.SetActive(true);
        TMP_Text helloTextText = helloText.GetComponent<TMP_Text>();
        // Alpha is zeroed first so the fade always starts from invisible, even if the text was
        // left visible.
        helloTextText.color = new Color(helloTextText.color.r, helloTextText.color.g, helloTextText.color.b, 0f);
        helloTextText.DOFade(1f, 0.5f);

        // Each call schedules its own fade-out six seconds later.
        StartCoroutine(HideHelloTextAfterDelay());
    }

    private IEnumerator HideHelloTextAfterDelay()
    {
        yield return new WaitForSeconds(6f);

        TMP_Text helloTextText = helloText.GetComponent<TMP_Text>();
        helloTextText.DOFade(0f, 0.5f).OnComplete(() =>
        {
            helloText.SetActive(false);
        });
    }

    /// <summary>
    /// Creates a name tag that follows target and links it to the player's PlayerManager.
    /// </summary>
    public void SetPlayerCanvas(GameObject target)
    {
        GameObject playerCanvasObject = Instantiate(playerCanvasPrefab);
        PlayerCanvas playerCanvas = playerCanvasObject.GetComponent<PlayerCanvas>();
        playerCanvas.Target = target;
        playerCanvasObject.transform.SetParent(playerCanvasContainer.transform);

        // The local player's tag keeps its name hidden; only other players show their object name.
        if (target != PlayerManager.LocalPlayerInstance)
        {
            playerCanvas.PlayerName.gameObject.SetActive(true);
            playerCanvas.PlayerName.text = target.name;
        }

        // The target must carry a PlayerManager, which keeps a reference to its tag.
        target.GetComponent<PlayerManager>().PlayerCanvas = playerCanvas;
    }
}
