/*
 * A lesson that is passed by staying alive for a fixed time while dashing is disabled. StartLesson
 * launches a coroutine that counts down from timeAliveToPass each frame and writes the remaining
 * time to the gameplay timer. When the countdown ends, the coroutine calls the pass handler, which
 * hides the timer and the controls panel. RestartLesson stops and relaunches the coroutine, so the
 * countdown begins again from the full time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MovementLesson : Lesson
{
    public Tutorial controls;

    private Coroutine lessonCoroutine;
    public float timeAliveToPass = 10f;

    public override void SetupLesson()
    {
        base.SetupLesson();
        // The controls panel is shown with false here, while the dash lesson passes true.
        controls.Show(false);

    }

    public override void StartLesson()
    {
        base.StartLesson();
        lessonCoroutine = StartCoroutine(CountTimeAlive());
        GameplayCanvasController.Instance.ShowTimer();
    }

    public override void RestartLesson()
    {
        base.RestartLesson();
        StopCoroutine(lessonCoroutine);
        lessonCoroutine = StartCoroutine(CountTimeAlive());
    }

    private IEnumerator CountTimeAlive()
    {
        PlayerManager.LocalPlayerManagerInstance.dashCommandReceiver.CanDash = false;
        float timeAlive = timeAliveToPass;
        while (timeAlive > 0)
        {
            // CanDash is cleared on every frame, not just once, so anything that turns dashing
            // back on during the countdown is overridden on the next frame.
            PlayerManager.LocalPlayerManagerInstance.dashCommandReceiver.CanDash = false;
            timeAlive -= Time.deltaTime;
            // With the default of 10 seconds, the remaining time drops by each frame's delta
            // before it is formatted and shown.
            GameplayCanvasController.Instance.SetTimer(GameController.Instance.FloatToTimeString(timeAlive));
            yield return null;
        }
        HandlePassedTest();
    }

    public override void HandlePassedTest()
    {
        base.HandlePassedTest();
        GameplayCanvasController.Instance.HideTimer();
        controls.Hide();
    }

    public override void EndLesson()
    {
        base.EndLesson();
    }
}
