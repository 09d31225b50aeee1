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

    /// <summary>
    /// The sound plays only for human players, while the debuff applies to bots as well.
    /// </summary>
    protected override void Payload(int playerViewID)
    {
        if (!MonoBehaviourPunSingleton<GameplayController>.Instance.gameModel.players[playerViewID].isBot)
        {
            Singleton<AudioManager>.Instance.Play("DebuffCollected", 1.0f);
        }
        MonoBehaviourPunSingleton<GameplayController>.Instance.gameModel.players[playerViewID].powerUpManager.Activate("Blind");
    }
}
