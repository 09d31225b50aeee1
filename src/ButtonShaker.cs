/*
 * Pulses a UI element's scale between 1 and scaleAmount forever, 0.8 s each way: each tween starts
 * the other when it completes.
 */
using DG.Tweening;
using UnityEngine;

public class ButtonShaker : MonoBehaviour
{
    public float scaleAmount = 1.08f;

    // Start is called before the first frame update
    void Start()
    {
        ScaleUp();
    }

    private void ScaleUp()
    {
        this.GetComponent<RectTransform>()
            .DOScale(this.scaleAmount, 0.8f)
            .SetEase(Ease.InOutCirc)
            .OnComplete(() => ScaleDown());
    }

    private void ScaleDown()
    {
        this.GetComponent<RectTransform>()
            .DOScale(1, 0.8f)
            .SetEase(Ease.InOutCirc)
            .OnComplete(() => ScaleUp());
    }
}
