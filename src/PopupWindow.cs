using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A window that pops in (grows from nothing) on Show and shrinks away on Hide; Hidden is raised
/// once it is gone, whether code or one of its buttons hid it. Showing it again while it hides
/// brings it back without raising Hidden.
/// </summary>
public class PopupWindow : MonoBehaviour
{
    public delegate void PopupWindowHandler(GameObject source);
    public event PopupWindowHandler Hidden;

    public float animationTime = 0.25f;

    private Tween tween;
    private Coroutine delayedHide;

    public virtual void Show()
    {
        if (delayedHide != null) StopCoroutine(delayedHide);

        if (!gameObject.activeSelf)
        {
            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
        }

        tween?.Kill();
        tween = transform.DOScale(1f, animationTime).SetEase(Ease.OutBack);
    }

    public void Hide()
    {
        if (!gameObject.activeSelf) return;

        tween?.Kill();
        tween = transform.DOScale(0f, animationTime).SetEase(Ease.InQuad).OnComplete(() =>
        {
            gameObject.SetActive(false);
            Hidden?.Invoke(gameObject);
        });
    }

    public void HideAfterDelay(float delay)
    {
        if (delayedHide != null) StopCoroutine(delayedHide);
        delayedHide = StartCoroutine(HideAfter(delay));
    }

    private IEnumerator HideAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        Hide();
    }
}
