using DG.Tweening;
using UnityEngine;

/// <summary>
/// One of the top-three places on the end screen; pops in when shown.
/// </summary>
public class EndRoundLeaderboardEntry : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
    }
}
