/*
 * Places footprint decals under a character while its animator is in a running or dash state,
 * drawing on a small pool of prefab instances. Awake, and each load of a scene other than the two
 * named ones, builds a fresh list of inactive instances. On a trigger entry a downward ray looks
 * for a surface on the chosen layers, and the first inactive instance is laid flat at this
 * object's position, turned to its heading and parented to the hit surface.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Random = System.Random;

public class Footprint : MonoBehaviour
{
    public GameObject footprintPrefab;
    public LayerMask layersToSpawnOn;
    public int poolSize = 5;

    private float lastFootprintTime;
    private Animator animator;
    private List<GameObject> footprintPool;

    private void Awake() {
        FillPool();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        if (scene.name != "Lobby" && scene.name != "Transition") {
            FillPool();
        }
    }

    private void OnEnable()
    {
        animator = FindAnimator(transform);
    }

    /// <summary>
    /// Walks up from this transform through its parents and returns the nearest Animator.
    /// </summary>
    private Animator FindAnimator(Transform current)
    {
        if (current.GetComponent<Animator>() != null)
        {
            return current.GetComponent<Animator>();
        }

        return FindAnimator(current.parent);
    }

    void OnTriggerEnter(Collider other)
    {
        // At most one print every 0.2 s, while running or dashing.
        if ((animator.GetCurrentAnimatorStateInfo(0).IsName("ram_run") ||
            animator.GetCurrentAnimatorStateInfo(0).IsName("Dash")) && Time.time - lastFootprintTime > 0.2f)
        {
            Transform terrain = GetTerrainBelow();
            if (terrain != null)
            {
                GameObject footprint = GetFootprint();
                if (footprint != null)
                {
                    // Unparenting first makes localScale equal world scale, so the 0.2 scale still
                    // holds after reparenting, which keeps the world transform.
                    footprint.transform.parent = null;
                    footprint.transform.localScale = Vector3.one * 0.2f;
                    footprint.transform.position = transform.position;
                    footprint.transform.rotation = Quaternion.Euler(90, transform.rotation.eulerAngles.y, 0);
                    footprint.transform.parent = terrain;
                    lastFootprintTime = Time.time;
                }
            }
        }
    }

    private Transform GetTerrainBelow()
    {
        RaycastHit hit;
        // Starting one unit above and reaching five units down, the ray finds surfaces from one
        // unit above to four units below this object.
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 5f, layersToSpawnOn))
        {
            return hit.transform;
        }

        return null;
    }

    void FillPool()
    {
        footprintPool = new List<GameObject>();
        for (int i = 0; i < poolSize; i++)
        {
            GameObject footprint = Instantiate(footprintPrefab);
            footprint.SetActive(false);
            footprintPool.Add(footprint);
        }
    }

    GameObject GetFootprint()
    {
        // Activates and returns the first inactive instance, or null when all are active, in which
        // case no print is placed.
        for (int i = 0; i < footprintPool.Count; i++)
        {
            if (!footprintPool[i].activeSelf)
            {
                footprintPool[i].SetActive(true);
                return footprintPool[i];
            }
        }

        return null;
    }
}
