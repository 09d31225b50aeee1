/*
 * Runs the single-player tutorial scene. Start spawns the local player, locks input and starts the
 * game, then resumes at the lesson after the saved progress once the greeting window closes. Each
 * lesson's end event saves progress and advances to the next lesson, while the player's death
 * restarts the current one. After the last lesson, two end windows show in turn before leaving.
 * Leaving by finishing, confirmed Escape or confirmed skip stores the maximum progress, destroys
 * the local player and leaves the room.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using CommandPattern;

public class TutorialController : MonoBehaviour
{
    public PopupWindow helloWindow;
    public Lesson[] lessons;
    public PopupWindow endWindow;
    public PopupWindow endWindow2;
    public Transform topCameraTarget;
    public RectTransform timerTextPosition;

    public static int maxLessonIndex = 4;
    private int currentLessonIndex = 0;

    void Start()
    {
        GameplayController.Instance.SpawnLocalPlayer();
        PlayerManager.LocalPlayerManagerInstance.MoveToSpawnPoint(true, 0);

        SetupTutorial();

        FindObjectOfType<OrthoCamCenterController>().targets.Add(topCameraTarget);
        // The shared timer is moved to a marker in this scene, copying its pivot before its
        // position.
        GameplayCanvasController.Instance.timer.GetComponent<RectTransform>().pivot = timerTextPosition.pivot;
        GameplayCanvasController.Instance.timer.GetComponent<RectTransform>().position = timerTextPosition.position;
    }

    void Update()
    {
        //Quit tutorial
        if (Input.GetKeyDown(KeyCode.Escape) && PhotonNetwork.InRoom)
            DialogCanvasController.Instance.RequestConfirmationPrompt("Leaving the game", "Are you sure you want to quit the current game?",
                delegate (bool accepted)
                {
                    if (accepted)
                        LeaveTutorial();
                }, true, "Yes", "No");
    }

    private void SetupTutorial()
    {
        PlayerManager.LocalPlayerManagerInstance.ToggleMovement();
        PlayerManager.LocalPlayerManagerInstance.MakeDynamic();

        InputHandler.Instance.isUnlocked = false;

        GameplayController.Instance.RunGameForEveryone();

        GameplayCanvasController.Instance.HideTimer();

        for(int i = 0; i < lessons.Length; i++)
        {
            lessons[i].LessonEnded += SetupNextLesson;
        }

        PlayerManager.LocalPlayerManagerInstance.OnPlayerDied.AddListener(RestartCurrentLesson);

        helloWindow.Show();
        StartCoroutine(Delay());

        SetStartingLesson();

        // The lesson index is read only when the greeting closes, so it already holds the value
        // from SetStartingLesson.
        helloWindow.Hidden += delegate (GameObject source)
        {
            lessons[currentLessonIndex].SetupLesson();
        };

        // GameObject.Find returns only active objects, so these must be active and named exactly
        // like this, or SetActive is called on null and throws.
        GameObject.Find("showStatsButton").SetActive(false);

        GameObject.Find("BottomUI").SetActive(false);
        PlayerManager.LocalPlayerManagerInstance.transform.Find("ShowcaseCamera").gameObject.SetActive(false);
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(0.5f);

        helloWindow.Show();
    }

    private void SetStartingLesson()
    {
        // Clamping to lessons.Length - 2 before adding one keeps the index inside the array: with
        // five lessons, saved progress 2 resumes at lesson 3, progress 9 at lesson 4, and any
        // value at or below -1 at lesson 0.
        currentLessonIndex = Mathf.Clamp(PF_PlayerData.tutorialProgress, -1, lessons.Length - 2);
        currentLessonIndex++;
    }

    private void SetupNextLesson(Lesson lastLesson)
    {
        // Saves the index of the lesson just finished, before advancing.
        PF_PlayerData.UpdateTutorialProgress(currentLessonIndex);
        //Setup new lesson
        currentLessonIndex++;
        if (currentLessonIndex < lessons.Length)
            lessons[currentLessonIndex].SetupLesson();
        else
            EndTutorial();
    }

    private void EndTutorial()
    {
        helloWindow.gameObject.SetActive(false);
        endWindow.Show();

        endWindow.Hidden += delegate (GameObject source)
        {
            endWindow2.Show();
        };
        endWindow2.Hidden += delegate (GameObject source)
        {
            LeaveTutorial();
        };
    }

    private void LeaveTutorial()
    {
        // Leaving always records full progress, even when lessons remain.
        PF_PlayerData.UpdateTutorialProgress(maxLessonIndex);

        Destroy(PlayerManager.LocalPlayerInstance);

        GameController.Instance.runTutorial = false;

        GameplayController.Instance.LeaveRoom();
    }

    private void RestartCurrentLesson()
    {
        lessons[currentLessonIndex].RestartLesson();
    }

    public void SkipTutorial()
    {
        GameController.Instance.runTutorial = false;

        DialogCanvasController.Instance.RequestConfirmationPrompt("Skip tutorial", "Are you sure you want to skip the tutorial?",
            HandleSkippingTutorialAnswer, true, "Yes", "No");
    }

    private void HandleSkippingTutorialAnswer(bool confirmed)
    {
        if (!confirmed)
            return;

        lessons[currentLessonIndex].gameObject.SetActive(false);

        LeaveTutorial();
    }
}
