/*
 * A full-screen image effect on a camera that also runs in the editor. Each frame, the
 * edge-detection material takes priority when it is enabled. Otherwise a zero intensity copies the
 * image unchanged, and any other value drives the shader's _Amount. Begin starts a fade that
 * lowers the intensity by a fixed step each frame until it drops below zero.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class PostEffect : MonoBehaviour
{
    public bool EdgeDetectionActive = true;

    [Range(-1, 1)]
    public float intensity;
    public Shader shader;
    public Shader EdgeDetectionShader;   
    Material material;
    public Material EdgeDetectionMaterial;

    private void Awake()
    {
        material = new Material(shader);
    }

    private void OnDestroy()
    {
        Destroy(material);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (EdgeDetectionActive)
        {
            Graphics.Blit(source, destination, EdgeDetectionMaterial);
            return;
        }

        if (intensity == 0)
        {
            Graphics.Blit(source, destination);
            return;
        }

        material.SetFloat("_Amount", intensity);
        Graphics.Blit(source, destination, material);
    }

    IEnumerator PostEffectCR(float value)
    {
        intensity = value;

        // The step is per frame, not per second: from 0.5 it takes about 2,500 frames to reach
        // zero.
        while(intensity >= 0)
        {
            yield return null;
            intensity -= 0.0002f;
        }

        intensity = 0;
    }

    public void Begin(float value)
    {
        // The value is scaled down by 1800, so Begin(900) starts at intensity 0.5. A fade still
        // running is replaced.
        StopAllCoroutines();
        StartCoroutine(PostEffectCR(value / 1800));
    }
}
