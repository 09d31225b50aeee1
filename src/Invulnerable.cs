/*
 * Plays the power-up sound for every collector, bots included, and activates "Invulnerable" on
 * that player's power-up manager.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions.Must;
using DG.Tweening.Core;
using Photon.Pun;

public class Invulnerable : Collectible
{
    public Invulnerable()
    {

    }

    protected override void Payload( int playerViewID )
    {
        AudioManager.Instance.Play("PowerUpCollected", 1.0f);
        GameplayController.Instance.gameModel.players[playerViewID].powerUpManager.Activate("Invulnerable");
    }
}
