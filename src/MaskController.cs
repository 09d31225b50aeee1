/*
 * Animates the _ScaleX and _ScaleY of a mask shader on this object's material. Enabling the object
 * grows the mask from 0 to about 3 in 0.2 steps, one step per frame. Disable shrinks it back and
 * then deactivates the object. Only the owner of the parent's PhotonView runs either animation,
 * and a request made while one is running is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class MaskController : MonoBehaviour
{
    private Material maskMaterial;
    private Coroutine maskShapeChange = null;

    void Awake()
    {
        // Renderer.material gives this object its own material instance, so scale changes do not
        // reach other objects using the same material.
        this.maskMaterial = transform.GetComponent<Renderer>().material;
    }

    private void OnEnable()
    {
        this.SetMask(true);
    }

    public void Disable()
    {
        this.SetMask(false);
    }

    private void SetMask(bool enable)
    {
        if(!transform.parent.GetComponent<PhotonView>().IsMine)
        {
            return;
        }

        if(maskShapeChange != null)
        { 
            return; 
        }

        maskShapeChange = StartCoroutine(SetMaskCR(enable));
    }

    IEnumerator SetMaskCR(bool enable)
    {
        float currentScaleValue = 0f;
        if (enable)
        {
            while(currentScaleValue <= 3f)
            {
                SetMaskMaterialScale(currentScaleValue);
                currentScaleValue += 0.2f;
                yield return null;
            }
        }
        else
        {
            // Shrinking starts from the current X scale, not from 3.
            currentScaleValue = maskMaterial.GetFloat("_ScaleX");
            while(currentScaleValue >= 0f)
            {
                SetMaskMaterialScale(currentScaleValue);
                currentScaleValue -= 0.2f;
                yield return null;
            }

            this.gameObject.SetActive(false);
        }
        maskShapeChange = null;
    }

    void SetMaskMaterialScale(float value)
    {
        maskMaterial.SetFloat("_ScaleX", value);
        maskMaterial.SetFloat("_ScaleY", value);
    }
}
