/*
 * When a player collects it, plays the debuff sound if the collector is not a bot, then activates
 * the "Blind" power-up on that player's power-up manager.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions.Must;
using DG.Tweening.Core;
using Photon.Pun;

public class BlindCollectible : Collectible
{
    public BlindCollectible()
    {

    }

    protected override void Payload(int playerViewID)
    {
        if (!GameplayController.Instance.gameModel.players[playerViewID].isBot)
        {
            AudioManager.Instance.Play("DebuffCollected", 1.0f);
        }
        GameplayController.Instance.gameModel.players[playerViewID].powerUpManager.Activate("Blind");
    }
}
