/*
 * Base flow for a tutorial lesson shown through popup windows. SetupLesson activates the object
 * and shows the setup window, whose OK button hides itself and calls StartLesson to unlock
 * movement. A passed test hides the setup window, and its Hidden event calls EndLesson, which
 * shows the end window, respawns the player and locks movement. Hiding the end window then raises
 * LessonEnded. Subclasses override these virtual steps and call the base versions.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class Lesson : MonoBehaviour
{
    public PopupWindow setupWindow;
    public PopupWindow endWindow;
    public PopupWindow restartWindow;

    public delegate void LessonEndedHandler(Lesson source);
    public event LessonEndedHandler LessonEnded;

    private Button setupOkButton;
    private Button endOkButton;

    private void Awake()
    {
        // Each window must have a Button somewhere among its children, because Awake looks the
        // buttons up here before any lesson step runs.
        setupOkButton = setupWindow.transform.GetComponentInChildren<Button>();
        endOkButton = endWindow.transform.GetComponentInChildren<Button>();

        // Only the button is deactivated, not the window, so the setup window stays up as the
        // lesson prompt until HandlePassedTest hides it.
        setupOkButton.onClick.AddListener(() => setupOkButton.gameObject.SetActive(false));
        setupOkButton.onClick.AddListener(StartLesson);
        endOkButton.onClick.AddListener(() => endWindow.Hide());

        endWindow.Hidden += delegate (GameObject source)
        {
            LessonEnded?.Invoke(this);
        };

        setupWindow.Hidden += delegate (GameObject source)
        {
            EndLesson();
        };
    }

    public virtual void SetupLesson()
    {
        gameObject.SetActive(true);
        setupWindow.Show();
    }

    public virtual void StartLesson()
    {
        UnlockMovement();
    }

    public virtual void RestartLesson()
    {
        RespawnPlayer();
        UnlockMovement();
        restartWindow.Show();
        // The restart notice appears and is hidden again after a delay of 3.
        restartWindow.HideAfterDelay(3);
    }

    public virtual void HandlePassedTest()
    {
        setupWindow.Hide();
    }
    
    public virtual void EndLesson()
    {
        endWindow.Show();
        RespawnPlayer();
        LockMovement();
    }

    protected void RespawnPlayer()
    {
        PlayerManager.LocalPlayerManagerInstance.RespawnPlayer(false, 0);
        // After a respawn only rotation stays frozen, which replaces any other constraints on the
        // player's rigidbody.
        PlayerManager.LocalPlayerManagerInstance.m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    }

    private void UnlockMovement()
    {
        CommandPattern.InputHandler.Instance.isUnlocked = true;
        PlayerManager.LocalPlayerManagerInstance.UnlockMovement();
    }

    protected void LockMovement()
    {
        CommandPattern.InputHandler.Instance.isUnlocked = false;
        PlayerManager.LocalPlayerManagerInstance.LockMovement();
    }
}
