/*
 * Adds ManaRestoredValue, 50 by default, to the collector's dash stamina and plays the stamina
 * sound for every collector, bots included. The static OnFoodCollected is raised only when the
 * collector is the local player.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions.Must;
using DG.Tweening.Core;
using Photon.Pun;

public class Food : Collectible
{
    public static float ManaRestoredValue = 50.0f;
    
    public static UnityEngine.Events.UnityEvent OnFoodCollected = new UnityEngine.Events.UnityEvent();
    private static ManaBar manaBar;

    public Food()
    {

    }

    protected override void Payload(int playerViewID)
    {
        AudioManager.Instance.Play("StaminaCollected", 1.0f);
        GameplayController.Instance.gameModel.players[playerViewID].dashCommandReceiver.currentStamina += ManaRestoredValue;
        if ( OnFoodCollected != null && GameplayController.Instance.gameModel.players[playerViewID] == PlayerManager.LocalPlayerManagerInstance )
        {
            OnFoodCollected.Invoke();
        }
    }
}
