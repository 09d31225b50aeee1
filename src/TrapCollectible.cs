/*
 * Traps the collector: it activates "TrapDebuff", zeroes the player's linear and angular velocity,
 * and locks input for human players. It also ends sliding and lerped movement, sets forward
 * movement to zero, and switches the animator from running to idle. Its collected animation swings
 * two wings out and back while the whole trap shrinks over five seconds, and each trap spawns with
 * a random yaw.
 */
using UnityEngine;
using DG.Tweening;
using Photon.Pun;

public class TrapCollectible : Collectible
{
    public GameObject LeftWing;
    public GameObject RightWing;

    public TrapCollectible()
    {

    }

    protected override void Payload(int playerViewID)
    {
        if (!GameplayController.Instance.gameModel.players[playerViewID].isBot)
        {
            AudioManager.Instance.Play("Trapped", 1.0f);
        }
        PlayerManager player = GameplayController.Instance.gameModel.players[playerViewID];
        player.powerUpManager.Activate("TrapDebuff");
        player.m_Rigidbody.velocity = Vector3.zero;
        player.m_Rigidbody.angularVelocity = Vector3.zero;
        if ( !player.isBot )
        {
            // Only human players have their input handler locked; bots skip this step.
            player.GetComponent<CommandPattern.InputHandler>().isUnlocked = false;
        }
        player.EndSlide();
        player.StopLerpingMovement();
        player.currentForwardMovementFactor = 0f;
        player.animator.ResetTrigger("running");
        player.animator.SetTrigger("idle");
    }

    protected override Tweener CollectedAnimation() 
    {
        Sequence leftWingSequence = DOTween.Sequence();
        // Each wing swings to -60 or +60 degrees on x over 2 seconds and back to 0 over 1.5
        // seconds, keeping its current y and z; these 3.5 seconds fit inside the 5-second shrink,
        // and that shrink is the tween returned, so Clean waits for it.
        leftWingSequence.Append(LeftWing.transform.DOLocalRotate(new Vector3(-60.0f, LeftWing.transform.localEulerAngles.y, LeftWing.transform.localEulerAngles.z), 2.0f).SetEase(Ease.OutElastic));
        leftWingSequence.Append(LeftWing.transform.DOLocalRotate(new Vector3(0.0f, LeftWing.transform.localEulerAngles.y, LeftWing.transform.localEulerAngles.z), 1.5f).SetEase(Ease.InElastic));
        
        Sequence rightWingSequence = DOTween.Sequence();
        rightWingSequence.Append(RightWing.transform.DOLocalRotate(new Vector3(60.0f, RightWing.transform.localEulerAngles.y, RightWing.transform.localEulerAngles.z), 2.0f).SetEase(Ease.OutElastic));
        rightWingSequence.Append(RightWing.transform.DOLocalRotate(new Vector3(0.0f, RightWing.transform.localEulerAngles.y, RightWing.transform.localEulerAngles.z), 1.5f).SetEase(Ease.InElastic));
        
        return transform.DOScale(0.0f, 5.0f).SetEase(Ease.InExpo);
    }

    protected override void Awake()
    {
        base.Awake();

        transform.eulerAngles = new Vector3(0, Random.Range(0.0f, 179.0f), 0);
    }
}
