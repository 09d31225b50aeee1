using UnityEngine;

/// <summary>
/// On a customization arrow's animator state: tells when the state starts and how far it has run,
/// so the two arrows can be kept in phase.
/// </summary>
public class CustomizationArrowsEvents : StateMachineBehaviour
{
    public event System.Action<float> StateEntered;
    public CustomizationArrowsEvents otherCustomizationArrowsEvents;
    public float normalizedTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        normalizedTime = stateInfo.normalizedTime;
        StateEntered?.Invoke(normalizedTime);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        normalizedTime = stateInfo.normalizedTime;
    }
}
