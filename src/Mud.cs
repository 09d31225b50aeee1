/*
 * Starts a PlayerManager slide when a collider enters this trigger and ends it when the collider
 * leaves.
 */
using UnityEngine;

public class Mud: MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        other.GetComponent<PlayerManager>().StartSlide();
    }

    private void OnTriggerExit(Collider other)
    {
        other.GetComponent<PlayerManager>().EndSlide();
    }
}
