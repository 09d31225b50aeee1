using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions.Must;
using DG.Tweening.Core;
using Photon.Pun;

public class ControlSwapCollectible : Collectible
{
    public ControlSwapCollectible()
    {

    }

    protected override void Payload(int playerViewID)
    {
        if (!MonoBehaviourPunSingleton<GameplayController>.Instance.gameModel.players[playerViewID].isBot)
        {
            Singleton<AudioManager>.Instance.Play("DebuffCollected", 1.0f);
        }
        MonoBehaviourPunSingleton<GameplayController>.Instance.gameModel.players[playerViewID].powerUpManager.Activate("ControlSwap");
    }
}
