/*
 * Picks a look by index: SetModel stores the three ids, shows only the face and horn objects at
 * those indices and puts one shared material on every body renderer. SetRandomModel draws the ids
 * itself, and the PunRPC mark lets SetModel run on every client so all of them show the same look.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Dresses a ram with one face, one pair of horns and one material set, chosen by id.
/// </summary>
public class ModelSwitcher : MonoBehaviour
{
    public List<GameObject> faces;
    public List<GameObject> horns;
    public List<Material> materialSets;
    public List<Renderer> bodyRenderers;

    public int faceId { get; private set; }
    public int hornsId { get; private set; }
    public int materialSetId { get; private set; }

    public void SetRandomModel()
    {
        SetModel(Random.Range(0, faces.Count), Random.Range(0, horns.Count), Random.Range(0, materialSets.Count));
    }

    [PunRPC]
    public void SetModel(int faceId, int hornsId, int materialSetId)
    {
        this.faceId = faceId;
        this.hornsId = hornsId;
        this.materialSetId = materialSetId;

        for (int i = 0; i < faces.Count; i++)
        {
            // An id outside the list matches no index, so every item in that list ends up hidden.
            faces[i].SetActive(i == faceId);
        }
        for (int i = 0; i < horns.Count; i++)
        {
            horns[i].SetActive(i == hornsId);
        }
        foreach (Renderer body in bodyRenderers)
        {
            body.sharedMaterial = materialSets[materialSetId];
        }
    }
}
