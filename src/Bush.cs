/*
 * Flags players as in the bush while they overlap its trigger and shakes the bush while any player
 * stays inside.
 */
using UnityEngine;

using Photon.Pun;
using Photon.Realtime;

public class Bush : PlantController
{

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            // Exit clears the flag, so a player is only marked while inside the trigger.
            other.GetComponent<PlayerManager>().InBush = true;
            // Starts the local player's time in the bush for the "Getting lost" achievement.
            if (other.GetComponent<PlayerManager>() == PlayerManager.LocalPlayerManagerInstance)
                PlayerAchievementListener.Instance.BushPenetrated(Time.unscaledTime);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            // A new shake starts only when no shake coroutine is stored, so staying inside never
            // stacks shakes.
            if (ShakingCoroutine == null)
            {
                ShakingCoroutine = StartCoroutine(Shake());
            }

        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            other.GetComponent<PlayerManager>().InBush = false;
        }
    }




}
