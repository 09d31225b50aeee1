/*
 * Scripts a ram's entrance with one DOTween sequence, then moves it between markers forever. The
 * ram charges a target and breaks it, turns to charge and shake a tree, then rotates in place.
 * Afterwards it starts a coroutine that walks it to random markers at set intervals. Animator
 * triggers switch between running and idle around each move.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;

public class BackgroundRam : MonoBehaviour
{
    Animator animator;
    public GameObject hitTarget;
    public GameObject tree;
    public GameObject treeHitPos;
    public GameObject collisionPlace;
    public List<GameObject> backgroundRamPositions = new List<GameObject>();

    public float posSwitchDelay = 6f;

    void Awake()
    {
        Sequence seq = DOTween.Sequence();

        animator = GetComponentInChildren<Animator>();
        animator.SetTrigger("running");

        seq.Append(transform.DOMove(collisionPlace.transform.position, 2f)
            .SetEase(Ease.InSine)
            .OnComplete(() =>
            {
                // Passes 500 and the target's own position to DestroyableObject.Destroy once the
                // first charge arrives.
                hitTarget.GetComponent<DestroyableObject>().Destroy(500f, hitTarget.transform.position);
                AudioManager.Instance.PlaySISO("RamHit", 1f);
                animator.SetTrigger("idle");
            }));

        seq.Append(transform.DOLookAt(tree.transform.position, 1f));
        seq.AppendCallback(() => animator.SetTrigger("running"));

        // The height is fixed at 4.785, so the ram keeps to ground level whatever height the
        // marker sits at.
        seq.Append(transform.DOMove(new Vector3(treeHitPos.transform.position.x, 4.785f, treeHitPos.transform.position.z), 0.8f)
            .SetEase(Ease.InSine));
        seq.AppendCallback(() =>
        {
            tree.GetComponentInChildren<TreeController>().StartShaking(new Vector3());
            AudioManager.Instance.PlaySISO("TreeHit", 1f);
            animator.SetTrigger("idle");
        });

        // Ends facing 268 degrees around the y axis before the wandering starts.
        seq.Append(transform.DORotate(new Vector3(0, 268f, 0), 2.5f));

        seq.AppendCallback(() => StartCoroutine(RandomMovement()));
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Every posSwitchDelay seconds it starts a move that takes 1 s to turn, 0.5 s to wait and 3 to
    /// 4 s to run, at most 5.5 s in all. The default delay of 6 s lets each move finish before the
    /// next begins. It needs at least one marker, and a lone marker at the ram's start spot leaves
    /// it waiting forever.
    /// </summary>
    IEnumerator RandomMovement()
    {
        Vector3 LastPos = transform.position;

        while (true)
        {
            Vector3 randomPos = backgroundRamPositions[Random.Range(0, backgroundRamPositions.Count)].transform.position;
            // Vector3 == compares approximately, so markers very close to the last one count as
            // the same spot.
            if(randomPos == LastPos)
            {
                // Picks again next frame, so one position, or all at the same point, does not
                // hold up the frame.
                yield return null;
                continue;
            }

            LastPos = randomPos;

            Sequence seq = DOTween.Sequence();

            seq.Append(transform.DOLookAt(randomPos, 1f));
            seq.AppendInterval(0.5f);

            seq.AppendCallback(() =>
                animator.SetTrigger("running"));
            seq.Append(transform.DOMove(new Vector3(randomPos.x, 4.785f, randomPos.z), Random.Range(3f, 4f)));

            seq.AppendCallback(() => animator.SetTrigger("idle"));
            yield return new WaitForSeconds(posSwitchDelay);
        }

    }
}
