/*
 * Replaces each material on meshRenderer with a copy of MaterialToSwitch that keeps the original's
 * main texture. It then raises the copies' _Slice value by 0.01 every frame. When the first
 * material reaches 1, the object is removed. This takes about 100 frames, so the duration depends
 * on frame rate.
 */
using UnityEngine;
using Photon.Pun;

public class DissolveObject : MonoBehaviour
{

    public Material MaterialToSwitch;
    public MeshRenderer meshRenderer;
    Texture texture;
    float dissolveProgress;

    // Use this for initialization
    void Start()
    {
        // Without a renderer nothing is replaced, and Update never destroys the object.
        if (meshRenderer != null)
        {
            int matCount = meshRenderer.materials.Length;
            Material[] materials = new Material[matCount];
            for (int i = 0; i < matCount; i++)
            {
                materials[i] = new Material(MaterialToSwitch);
                materials[i].mainTexture = meshRenderer.materials[i].mainTexture;
            }
            meshRenderer.materials = materials;
        }
    }

    void Update()
    {
        if (meshRenderer != null)
        {
            for (int i = 0; i < meshRenderer.materials.Length; i++)
            {
                meshRenderer.materials[i].SetFloat("_Slice", dissolveProgress);

            }
            dissolveProgress += 0.01f;

            // Reads the value just written this frame, before the increment.
            if (meshRenderer.materials[0].GetFloat("_Slice") >= 1)
            {
                // An owned network view is destroyed over the network; any other object is
                // destroyed only on this client.
                if (gameObject.GetPhotonView() != null && gameObject.GetPhotonView().IsMine)
                {
                    PhotonNetwork.Destroy(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
