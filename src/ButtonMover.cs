/*
 * Keeps two animated customization arrows in step. Start fetches a CustomizationArrowsEvents
 * behaviour from each Animator, subscribes to its StateEntered event and links the two behaviours
 * to each other. When either arrow's state is entered at time 0, its "Normal" state is restarted
 * at the other arrow's normalizedTime, so both play in phase.
 */
using UnityEngine;

public class ButtonMover : MonoBehaviour
{
    public Animator leftButton;
    public Animator rightButton;

    private CustomizationArrowsEvents leftEvents;
    private CustomizationArrowsEvents rightEvents;
    // Start is called before the first frame update
    void Start()
    {
        leftEvents = leftButton.GetBehaviour<CustomizationArrowsEvents>();
        rightEvents = rightButton.GetBehaviour<CustomizationArrowsEvents>();

        leftEvents.StateEntered += LeftButtonMoveStarted;
        rightEvents.StateEntered += RightButtonMoveStarted;

        // Cross-links the behaviours so each can reach its partner's data.
        leftEvents.otherCustomizationArrowsEvents = rightEvents;
        rightEvents.otherCustomizationArrowsEvents = leftEvents;
    }

    public void LeftButtonMoveStarted(float time)
     {
         // The exact 0 check reacts only to a fresh entry. Any other time value is ignored.
         if(time == 0) 
         {
            // Layer -1 plays on all layers, offset to the right arrow's current progress.
            leftButton.Play("Normal", -1, rightEvents.normalizedTime);
         }
     }
     
     public void RightButtonMoveStarted(float time)
     {
        if(time == 0) 
         {
            rightButton.Play("Normal", -1, leftEvents.normalizedTime);
         }
     }
}
