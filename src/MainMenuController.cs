using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the main menu: scales the menu in, loads the player's gold, statistics and profile, and Play scales it out and
/// takes the player to the lobby, whose gameplay root starts matchmaking.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    public MainMenuCanvasController canvasController;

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
