/*
 * Runs a slow-motion effect as a coroutine. It drops the time scale at once, then eases it back to
 * normal, with isRunning true throughout.
 */
using System.Collections;
using UnityEngine;

public static class BulletTime
{
    private static bool _isRunning = false;
    public static bool isRunning
    {
        get { return _isRunning; }
        private set { _isRunning = value; }
    }
    public static float slowFactor = 8.0f;
    static float entryTimeScaler = 0.5f;
    static float exitTimeScaler = 0.5f;

    static float minimumTimeScaleValue = 0.99f;

    //Corutine
    public static IEnumerator BulletTimeCR()
    {

        isRunning = true;
        // With slowFactor 8 the time scale becomes 0.125. Fixed steps shrink by the same factor,
        // so physics still steps at the same rate relative to game time.
        Time.timeScale = 1f / slowFactor;
        Time.fixedDeltaTime = 0.02f / slowFactor;
        float startingMaximumDeltaTime = Time.maximumDeltaTime;
        // WaitForSeconds counts scaled time, so 0.5 / 8 = 0.0625 at 0.125 scale holds slow motion
        // for 0.5 real seconds.
        yield return new WaitForSeconds(entryTimeScaler / slowFactor);

        // Each step moves the scale toward 1 and keeps fixed steps at 1/50 of it, until the scale
        // passes 0.99.
        while (Time.timeScale <= minimumTimeScaleValue)
        {
            Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, Time.deltaTime * 50);
            Time.fixedDeltaTime = Time.timeScale / 50;
            yield return new WaitForSeconds(exitTimeScaler / slowFactor);
        }

        // The scale snaps to exactly 1 and fixed steps go back to 0.02, since the lerp only nears
        // them.
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = 0.02f;
        isRunning = false;
    }

}
