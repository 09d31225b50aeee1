/*
 * Fills a slider from 0 toward 1 over the time given to ResetTimer, then stops and deactivates its
 * own game object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpTimer : MonoBehaviour
{
    private Slider slider;

    bool IsRunning;

    float TimeElapsed;
    float TimeToEvaluate;

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    private void Update()
    {
        if (IsRunning)
        {
            // The slider is set before the elapsed time is added, so the last value shown is just
            // below full.
            slider.value = TimeElapsed / TimeToEvaluate;
            TimeElapsed += Time.deltaTime;

            if (TimeElapsed >= TimeToEvaluate)
            {
                StopTimer();
            }
        }
    }

    public void ResetTimer(float time)
    {
        TimeToEvaluate = time;
        TimeElapsed = 0;
        IsRunning = true;
    }

    public void StopTimer()
    {
        IsRunning = false;
        gameObject.SetActive(false);
    }
}
