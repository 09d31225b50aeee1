/*
 * Speeds up the run animation with the dash charge level of the parent DashCommandReceiver. Start
 * records the animator's initial runSpeed. Each charge-type change scales that speed by the
 * current level's maximum velocity divided by the Minimal level's.
 */
using UnityEngine;
using CommandPattern;

public class RamAnimatorController : MonoBehaviour
{
    private Animator animator;

    private float defaultDashAnimationSpeed;
    private DashCommandReceiver targetDashCommandReceiver;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        defaultDashAnimationSpeed = animator.GetFloat("runSpeed");
        targetDashCommandReceiver = transform.GetComponentInParent<DashCommandReceiver>();
        if(targetDashCommandReceiver != null)
        {
            targetDashCommandReceiver.chargeType.onChargeTypeChanged += HandleChargeType;
        }
    }

    void HandleChargeType(DashCommandReceiver.ChargeType type)
    {
        // For example, a level twice as fast as Minimal doubles the recorded speed, so 1.5 becomes
        // 3.
        float progression = targetDashCommandReceiver.chargeType.current.maxVelocity / targetDashCommandReceiver.chargeType.Minimal.maxVelocity;

        if(animator != null)
        {
            animator.SetFloat("runSpeed", defaultDashAnimationSpeed * progression);
        }
    }
}
