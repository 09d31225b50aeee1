using UnityEngine;

/// <summary>
/// Plays two step sounds per animation cycle on the owning ram.
/// </summary>
public class RamAnimatorEvents : StateMachineBehaviour
{
    private bool wasSoundTriggered;
    private PlayerManager owner;
    private float currentPitch = 1f;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Outside gameplay no sounds are played and the behaviour removes itself.
        if(GameplayController.Instance == null)
        {
            Destroy(this);
            return;
        }
        if(owner == null)
        {
            owner = animator.GetComponentInParent<PlayerManager>();
        }
        // The first step reuses the pitch picked for the previous second step, which starts at
        // the normal pitch of 1.
        AudioManager.Instance.PlaySISOPitched("RamStep_1", currentPitch, 0.33f, owner.gameObject);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // A second step plays once after 65% of the cycle and is re-armed below 55%, so it cannot
        // repeat within one cycle. normalizedTime counts the loops, so only its fraction is used.
        float normalized = animatorStateInfo.normalizedTime % 1f;
        if (normalized > 0.65f && !wasSoundTriggered)
        {
            // The pitch rises with runSpeed; at runSpeed 1 it falls between 0.75 and 0.85.
            currentPitch = Random.Range(0.35f, 0.45f) + animator.GetFloat("runSpeed") / 2.5f;
            AudioManager.Instance.PlaySISOPitched("RamStep_2", currentPitch, 0.33f, owner.gameObject);
            wasSoundTriggered = true;
        }
        else if (normalized < 0.55f)
        {
            wasSoundTriggered = false;
        }
    }
}
