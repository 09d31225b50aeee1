using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the main menu: scales the menu in, loads the player's gold, statistics and profile, shows the owned chests and
/// fills the experience bar by the last match's experience, and Play scales it out and takes the player to the lobby,
/// whose gameplay root starts matchmaking.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    public MainMenuCanvasController canvasController;
    public ExperienceBarController experienceBar;

    // Once per menu load each: the rewards panel adds its callback on every Initialize, and later loads of the same
    // data (after a purchase) would fill the bar again.
    private bool rewardsPanelInitialized, experienceBarActivated;

    private void OnEnable()
    {
        PF_Bridge.OnPlayfabCallbackSuccess += HandleCallbackSuccess;
    }

    private void OnDisable()
    {
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleCallbackSuccess;
    }

    private void Start()
    {
        canvasController.playButton.onClick.AddListener(Play);
        canvasController.ShowMainCanvas();
        PF_PlayerData.GetUserInventory(false);
        PF_PlayerData.GetUserStatistics();
        PF_PlayerData.GetUserReadOnlyData();
    }

    private void HandleCallbackSuccess(string details, PlayFabAPIMethods method, MessageDisplayStyle style)
    {
        if (method == PlayFabAPIMethods.GetUserInventory)
        {
            canvasController.UpdateGoldDisplay();
            if (!rewardsPanelInitialized)
            {
                rewardsPanelInitialized = true;
                canvasController.InitializeRewardsPanel(PF_PlayerData.GetOwnedChestCount(), null);
            }
        }
        else if (method == PlayFabAPIMethods.GetUserData && details == "readonly" && !experienceBarActivated)
        {
            experienceBarActivated = true;
            experienceBar.Activate(PF_PlayerData.playerDisplayData.ExperienceGainedLastMatch, null, null);
        }
    }

    public void Play()
    {
        StartCoroutine(GoToLobby());
    }

    private IEnumerator GoToLobby()
    {
        canvasController.SetPlayButtonUninteractible();
        canvasController.HideMainCanvas();
        // The time the canvas takes to scale out.
        yield return new WaitForSeconds(1f);
        SceneController.Instance.LoadLobby();
    }
}
