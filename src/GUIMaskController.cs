using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen overlay faded in to a given opacity and out again.
/// </summary>
public class GUIMaskController : MonoBehaviour
{
    public Image mask;

    private Tween fade;

    protected void EnableMask(float alpha, float duration)
    {
        fade?.Kill();
        mask.gameObject.SetActive(true);
        fade = mask.DOFade(alpha, duration);
    }

    protected void DisableMask(float duration)
    {
        fade?.Kill();
        fade = mask.DOFade(0f, duration).OnComplete(() => mask.gameObject.SetActive(false));
    }
}
