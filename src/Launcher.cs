/*
 * Runs the start-up flow from sign-in to matchmaking. Start sets Photon's network rates, activates
 * Google Play Games and asks AuthControl to log in. The login-success handler records whether the
 * account is new. Reaching the Photon master server plays the intro and then calls MoveToGame,
 * which waits for that flag. A new account starts the tutorial and the matchmaker at once. An
 * existing account first requests its PlayFab user data, and the success callback for that request
 * decides on the tutorial before it starts the matchmaker. The two event subscriptions are paired
 * across OnEnable and OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.Events;

public class Launcher : MonoBehaviourPunCallbacks
{
    public TMP_Text debugText;

    // Control Panel
    public GameObject controlPanel;

    // Progress Panel
    public GameObject progressPanel;

    public IntroPanel introPanel;
 
    public Button signInWithFB;
    public Button signInWithDeviceID;
    public Button signInWithGoogle;

    public bool wantTutorial = false;

    private UnityEvent onNamePicked = new UnityEvent();

    #region SetupNetworkInformation
    public override void OnEnable()
    {
        base.OnEnable();
        // These handlers are removed again in OnDisable, so a disabled launcher does not react to
        // login or PlayFab results.
        PF_Authentication.OnLoginSuccess += HandleOnLoginSuccess;
        PF_Bridge.OnPlayfabCallbackSuccess += HandleCallbackSuccess;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PF_Authentication.OnLoginSuccess -= HandleOnLoginSuccess;
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleCallbackSuccess;
    }

    // Start is called before the first frame update
    void Start()
    {
        // With automatic scene sync, clients follow the master client's level loads. The send and
        // serialization rates are per second and are set before any connection is made.
        PhotonNetwork.AutomaticallySyncScene = true;
        PhotonNetwork.SendRate = 40;
        PhotonNetwork.SerializationRate = 20;

        InitializeGooglePlay();
        AuthControl.Instance.Login(true);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    bool isConnecting;
    int updateDisplayNameTries = 0;
    string triedName;
    bool triedSignOut;
    /// <summary>
    /// Stays null until a login success arrives. ManageTutorialRunning waits on it, so connecting
    /// to the master server before login finishes does no harm.
    /// </summary>
    bool? isAccountNewlyCreated;

    private void HandleOnLoginSuccess(string message, MessageDisplayStyle style)
    {
        // In dev mode every account is treated as existing, so the new-account path is skipped.
        if (message.Contains("NewlyCreated") && !GameController.Instance.devModeEnabled)
        {
            this.isAccountNewlyCreated = true;
        }
        else
        {
            this.isAccountNewlyCreated = false;
        }
    }

    IEnumerator MoveToGameAfterIntro()
    {
        yield return introPanel.GetIntroSequence().WaitForCompletion();
        MoveToGame();
    }

    void TryUpdateName()
    {
        updateDisplayNameTries++;
        // The count includes the first call, so at most four name updates are sent. On failure the
        // method is passed as its own error callback and runs again, and the fifth call shows the
        // error prompt instead.
        if (updateDisplayNameTries < 5)
        {
            PF_Authentication.UpdateDisplayName(triedName, () => MoveToGame(), TryUpdateName);
        }
        else
        {
            DialogCanvasController.Instance.RequestErrorPrompt("Error Occured", "Try restarting the game", true, null);
        }
    }

    void InitializeGooglePlay()
    {
        Debug.Log("Google init started \n");
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
            .Builder()
            .AddOauthScope("profile")
            .RequestServerAuthCode(false)
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        Debug.Log("Google init ended \n");
    }
    #endregion

    #region PunCallbacks
    public override void OnConnectedToMaster()
    {
        StartCoroutine(MoveToGameAfterIntro());
    }
    #endregion

    #region MovementManagement
    void MoveToGame()
    {
        if(onNamePicked != null)
        {
            onNamePicked.Invoke();
        }

        introPanel.Hide();
        StartCoroutine(ManageTutorialRunning());
    }

    IEnumerator ManageTutorialRunning()
    {
        // The overlay's predicate checks the same flag that the WaitUntil below polls each frame.
        DialogCanvasController.Instance.overlapping.Show("Fetching information", () => { return isAccountNewlyCreated == null; }, true, false);
        yield return new WaitUntil(() => { return isAccountNewlyCreated != null; });
        if (isAccountNewlyCreated == true)
        {
            DialogCanvasController.Instance.overlapping.Show("Creating Account", () => { return !GameController.Instance.runTutorial; }, true, false);
            // For a new account there is a one-second pause, then the tutorial flag is set and the
            // matchmaker is started by calling its master-connection callback directly.
            yield return new WaitForSeconds(1f);
            GameController.Instance.runTutorial = true;
            MatchMaker.Instance.enabled = true;
            MatchMaker.Instance.OnConnectedToMaster();
        }
        else
        {
            DialogCanvasController.Instance.overlapping.Show("Getting Data", () => { return !MatchMaker.Instance.enabled; }, true, false);
            // An existing account continues in HandleCallbackSuccess once the user data request
            // succeeds.
            PF_PlayerData.GetUserData();
        }
        yield break;
    }

    private void HandleCallbackSuccess(string details, PlayFabAPIMethods method, MessageDisplayStyle displayStyle)
    {
        if(method == PlayFabAPIMethods.GetUserData)
        {
            // A stored tutorial progress below the last lesson index turns the tutorial on, unless
            // dev mode is on. The matchmaker is started in either case.
            if (PF_PlayerData.tutorialProgress < TutorialController.maxLessonIndex && !GameController.Instance.devModeEnabled)
            {
                Debug.LogError(PF_PlayerData.tutorialProgress);
                GameController.Instance.runTutorial = true;
            }

            MatchMaker.Instance.enabled = true;
            MatchMaker.Instance.OnConnectedToMaster();
        }
    }
    #endregion

}
