/*
 * Counts the local player's coins in static totals that all coins share. A pickup counts only when
 * the collecting view is the local player's, and GiveCoin adds coins that come from other sources.
 * Each counted coin raises onCoinCollected, and pickups also raise onCoinPickedUp.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions.Must;
using DG.Tweening.Core;
using Photon.Pun;

public class Coin : Collectible
{
    public static int timesCollected = 0;
    public static int notSynchronizedAmount = 0;
    public static UnityEngine.Events.UnityEvent onCoinCollected = new UnityEngine.Events.UnityEvent();
    public static UnityEngine.Events.UnityEvent onCoinPickedUp = new UnityEngine.Events.UnityEvent();
    
    public enum GatherType
    {
        Pickup,
        Kill,
        Other
    }
    
    public Coin()
    {

    }

    protected override void Payload(int playerViewID)
    {
        if (!GameplayController.Instance.gameModel.players[playerViewID].isBot)
        {
            AudioManager.Instance.Play("GoldPick", 1.0f);
        }

        if ( playerViewID == PlayerManager.LocalPlayerManagerInstance.photonView.ViewID )
        {
            timesCollected++;
            // notSynchronizedAmount rises together with timesCollected, and this class never
            // lowers it.
            notSynchronizedAmount++;
            onCoinCollected?.Invoke();
            onCoinPickedUp?.Invoke();
        }
    }

    public static void GiveCoin( int amount = 1, GatherType gatherType = GatherType.Pickup )
    {
        if ( amount > 0 )
        {
            timesCollected += amount;
            notSynchronizedAmount += amount;
            if (onCoinCollected != null)
            {
                // The event fires once per coin, so GiveCoin(3) invokes listeners three times; an
                // amount of zero or less changes nothing.
                for ( int i = 0; i < amount; i++ ) onCoinCollected.Invoke();
            }
        }
    }
}
