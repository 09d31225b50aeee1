using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class IntroPanel : MonoBehaviour
{
    public RectTransform RampageLogo, RalridorLogo, Copyright;

    public Image Background;

    public GameObject IntroRam, ScreenCrack, HitPrefab;


    public Sequence GetIntroSequence()
    {
        Sequence seq = DOTween.Sequence();


        seq.AppendInterval(.75f).AppendCallback(
             delegate
             {
               IntroRam.SetActive(true);

               IntroRam.GetComponent<Animator>().SetTrigger("dash");

                Vector3 position = IntroRam.transform.position + IntroRam.transform.forward * 2f;

                GameObject hitSourceObject = Instantiate(HitPrefab, position, IntroRam.transform.rotation);
                hitSourceObject.transform.localScale = Vector3.one * 2;

               AudioManager.Instance.PlaySISO("RamDash", 1f);


             }).Append(IntroRam.transform.DOLocalMoveZ(-8.24f, 1f).SetEase(Ease.InOutQuad).OnComplete(delegate
             {
                 Destroy(IntroRam.GetComponent<Animator>());
             }))
            .AppendCallback(delegate
             {
                 Vector3 initialCameraPosition = Camera.main.transform.position;

                 Camera.main.DOShakePosition(.3f, .3f, 10);
                 ScreenCrack.SetActive(true);


               AudioManager.Instance.StopSISO("RamDash", string.Empty);


               AudioManager.Instance.PlaySISO("IntroHit", 1f);
               AudioManager.Instance.Play("BrokenGlass", 1f);
             });



        // Tweens started inside callbacks are not part of the sequence, so its length counts only
        // the intervals and the move: 0.75 + 1 + 1 + 3.45 = 6.2 s.
        seq.AppendInterval(1f).AppendCallback(
             delegate
             {
                 IntroRam.transform.DOMoveY(-3f, 1.5f);
                 RampageLogo.DOPivotY(.5f, 1.5f).SetEase(Ease.InOutElastic).OnComplete(
                     delegate
                     {
                        Copyright.DOAnchorPosX(0f, .75f).SetEase(Ease.OutElastic);

                     });

                 ScreenCrack.GetComponent<Image>().DOFade(0f, 0.75f);

             }).AppendInterval(3.45f);

        return seq;
    }

    public void Hide()
    {
        RampageLogo.GetComponent<Image>().DOFade(0f, 0.25f);
        Copyright.GetComponent<Image>().DOFade(0f, 0.25f);
    }
}
