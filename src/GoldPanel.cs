/*
 * Animates a gold counter when gold particles hit it. Start wires both StartGrow and
 * UpdateGoldText to the child GoldUICollider's event, so every particle collision bumps the
 * panel's scale and adds one to the displayed amount. Update shrinks the scale back toward one
 * each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class GoldPanel : MonoBehaviour
{
    public TMP_Text goldAmountText;
    RectTransform rectTransform;
    public float hitGrowSpeed = 0.2f;
    public float hitGrowTime = 0.05f;
    public float shrinkingSpeed = 0.4f;
    // Start is called before the first frame update
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        //on collider
        GetComponentInChildren<GoldUICollider>().particleCollissionEvent.AddListener(StartGrow);
        GetComponentInChildren<GoldUICollider>().particleCollissionEvent.AddListener(UpdateGoldText);
    }

    // Update is called once per frame
    void Update()
    {
        // Compares magnitudes: Vector3.one's is about 1.732. MoveTowards stops exactly at one
        // without overshooting.
        if(rectTransform.localScale.magnitude > Vector3.one.magnitude) {
            rectTransform.localScale = Vector3.MoveTowards(rectTransform.localScale, Vector3.one, shrinkingSpeed * Time.deltaTime);
        }
    }

    void StartGrow() {
        StartCoroutine(HitGrow());
    }
    /// <summary>
    /// Grows every axis by hitGrowSpeed per second for hitGrowTime seconds. At 60 fps, 0.2 × 0.05
    /// adds about 0.01. Overlapping hits run separate coroutines, so their growth stacks.
    /// </summary>
    IEnumerator HitGrow() {
        float startTime = Time.time;
        while (Time.time < startTime + hitGrowTime)
        {
            rectTransform.localScale += Vector3.one * hitGrowSpeed * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    void UpdateGoldText() {
        // The text must hold an integer, or int.Parse throws.
        goldAmountText.text = (int.Parse(goldAmountText.text) + 1).ToString();
    }
}
