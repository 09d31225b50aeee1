/*
 * A tutorial lesson that passes once the local player has dashed for a set total time. Starting
 * the lesson launches a per-frame coroutine that adds time only while the dash receiver reports
 * dashing, and it counts the on-screen timer down as it goes. When enough dash time has built up,
 * the coroutine calls the pass handler, which hides the timer and the controls panel. Restarting
 * stops and relaunches that coroutine, so the dash time it has built up goes back to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DashLesson : Lesson
{
    public Tutorial controls;

    private Coroutine lessonCoroutine;
    public float timeDashingNeededToPass = 2f;

    public override void SetupLesson()
    {
        base.SetupLesson();
        controls.Show(true);
    }

    public override void StartLesson()
    {
        base.StartLesson();
        lessonCoroutine = StartCoroutine(CountTimeDashing());
        GameplayCanvasController.Instance.ShowTimer();
        // The timer starts at the full requirement, shown with two decimals, for example "2.00"
        // with the default value.
        GameplayCanvasController.Instance.SetTimer(timeDashingNeededToPass.ToString("F2"));
    }

    public override void RestartLesson()
    {
        base.RestartLesson();
        StopCoroutine(lessonCoroutine);
        lessonCoroutine = StartCoroutine(CountTimeDashing());
    }

    private IEnumerator CountTimeDashing()
    {
        float timeDashing = 0;
        while (timeDashing < timeDashingNeededToPass)
        {
            // Frames without dashing leave the total unchanged, so the dashes need not be
            // continuous; with the default of 2 and 0.5 seconds dashed so far, the timer reads
            // "1.50".
            if (PlayerManager.LocalPlayerManagerInstance.dashCommandReceiver.isDashing)
            {
                timeDashing += Time.deltaTime;
                GameplayCanvasController.Instance.SetTimer((timeDashingNeededToPass - timeDashing).ToString("F2"));
            }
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
