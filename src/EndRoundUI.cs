/*
 * Drives the end-of-round popup. Show activates the window and picks which panels appear from the
 * current match mode. It then starts the gold display and a timed leaderboard reveal, wires the
 * optional watch-ad handler and opens every popup window through the required
 * PopupWindowController. Hide removes the ad listeners and asks the controller to hide everything.
 * When the controller reports all windows hidden, the object deactivates itself and its
 * leaderboard entries, so the next Show starts blank. ShowRankChange and UpdateRemainingTime are
 * called separately while the screen is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using UnityEngine.UI;
using UnityEngine.Events;

using DG.Tweening;


[RequireComponent(typeof(PopupWindowController))]
public class EndRoundUI : MonoBehaviour
{
    public EndRoundLeaderboardEntry[] leaderboardEntries;

    public MoneyPanel moneyPanel;
    public EndroundScorePanel scorePanel;
    public GameObject RanksHolder;
    public TMP_Text rankChangeText;

    public TMP_Text timerText;

    public Button watchAdButton;

    private PopupWindowController popupWindowController;

    void Awake()
    {
        popupWindowController = GetComponent<PopupWindowController>();
        // Subscribed once in Awake, so the window deactivates itself only after the controller
        // raises AllHidden.
        popupWindowController.AllHidden += OnAllHidden;

        DeactivateAllLeaderboardEntries();
    }

    public void Show(string winnerName, int localPlayerPosition, int gainedGold,  UnityAction watchAdButtonHandler)
    {
        gameObject.SetActive(true);
        // The rank block stays hidden until ShowRankChange pops it in.
        RanksHolder.SetActive(false);
        //Score window handling

        
        if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.DeathMatch || MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale)
        {
            // Only RamRoyale shows rank points; DeathMatch gets the leaderboard without a score
            // panel, and every other mode gets neither.
            if (MatchMaker.Instance.CurrentMode == MatchMaker.GameMode.RamRoyale)
                scorePanel.Show(PF_PlayerData.playerStatistics["RankPoints"]);
            else
                scorePanel.gameObject.SetActive(false);
            StartCoroutine(DisplayEndRoundLeaderboard());
        }
        else
            scorePanel.gameObject.SetActive(false);
        


        //Gained gold handling
        DisplayGainedGoldChange(gainedGold);

        if (watchAdButtonHandler != null)
        {
            // Listeners pile up on the button until Hide clears them, so each Show must be matched
            // by a Hide.
            watchAdButton.onClick.AddListener(watchAdButtonHandler);
        }

        //Show all windows
        popupWindowController.ShowAll("Button");
    }

    public void ShowWatchAdButton()
    {
        watchAdButton.GetComponent<PopupWindow>().Show();
    }

    public void Hide()
    {
        watchAdButton.onClick.RemoveAllListeners();
        popupWindowController.HideAll();
    }

    public void OnAllHidden(GameObject source)
    {
        gameObject.SetActive(false);
        DeactivateAllLeaderboardEntries();
    }

    private IEnumerator DisplayEndRoundLeaderboard()
    {
        List<PlayerManager> sortedPlayers = GameplayController.Instance.GetSortedPlayers(false);
        int numPlayers = sortedPlayers.Count;
        // At most three podium entries; with two players only entries 0 and 1 appear, and the
        // array must hold at least numEntries items.
        int numEntries = numPlayers > 3 ? 3 : numPlayers;
        //Wait for the climax moment
        yield return new WaitForSeconds(2f);

        //Show the leaderboard entries
        for (int i = 0; i < numEntries; i++)
        {
            leaderboardEntries[i].Show();
            // Sorted players and entries share an index, so the first sorted player fills entry 0.
            leaderboardEntries[i].GetComponentInChildren<TMP_Text>().text = sortedPlayers[i].name;
            yield return new WaitForSeconds(0.8f);
        }
    }

    private void DisplayGainedGoldChange(int finalGold)
    {
        moneyPanel.Show(0);
        // The panel is reset to 0 before it gets the round total, so the shown change runs from
        // zero to finalGold.
        moneyPanel.ChangeMoneyAmount(finalGold);

    }

    public void UpdateRemainingTime(float value)
    {
        timerText.text = value.ToString();
    }

    private void DeactivateAllLeaderboardEntries()
    {
        for (int i = 0; i < leaderboardEntries.Length; i++)
        {
            leaderboardEntries[i].gameObject.SetActive(false);
        }
    }
    public void ShowRankChange(int rankChange)
    {
        // Scale is zeroed before activation so the block appears from nothing and bounces up to
        // full size over 1.5 seconds.
        RanksHolder.GetComponent<RectTransform>().localScale = Vector3.zero;
        Utils.IntToTMPTextStaged(rankChange, ref rankChangeText);
        RanksHolder.SetActive(true);
        RanksHolder.GetComponent<RectTransform>().DOScale(1f, 1.5f).SetEase(Ease.OutBounce);
    }
}
