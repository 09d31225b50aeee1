/*
 * Swings a lamp on its local x axis and switches its light on and off. Start reads the current x
 * angle and starts a tween on a private angle between the two deviation limits. Update writes that
 * angle into the local rotation each frame, with y fixed at -90.
 */
using DG.Tweening;
using UnityEngine;

public class Lamp : MonoBehaviour
{
    public float leftDeviation;
    public float rightDeviation;
    public Material lightOffMaterial;
    public Material lightOnMaterial;
    public GameObject lightSource;
    public GameObject lightObject;

    private float currentDeviation;

    private void Start()
    {
        // Seeding from the current x angle makes the first leg start from the pose the lamp
        // already has.
        currentDeviation = transform.rotation.eulerAngles.x;
        DeviateRight();
    }

    private void DeviateLeft()
    {
        DOTween.To(() => currentDeviation, x => currentDeviation = x, leftDeviation, 2f)
               .SetEase(Ease.InOutSine)
               .SetLink(gameObject)
               .OnComplete(() => DeviateRight());
    }

    /// <summary>
    /// Left and right tweens chain each other on completion, so one call starts an endless
    /// 2-second-per-leg swing, until the lamp is destroyed.
    /// </summary>
    public void DeviateRight()
    {
        DOTween.To(() => currentDeviation, x => currentDeviation = x, rightDeviation, 2f)
               .SetEase(Ease.InOutSine)
               .SetLink(gameObject)
               .OnComplete(() => DeviateLeft());
    }

    private void Update()
    {
        transform.localEulerAngles = new Vector3(currentDeviation, -90f, 0f);
    }

    public void LightOn()
    {
        lightObject.SetActive(true);
        lightSource.GetComponent<MeshRenderer>().sharedMaterial = lightOnMaterial;
    }

    public void LightOff()
    {
        // The light object and the source material switch together, so the visible bulb matches
        // the light state.
        lightObject.SetActive(false);
        lightSource.GetComponent<MeshRenderer>().sharedMaterial = lightOffMaterial;
    }
}
