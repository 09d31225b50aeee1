/*
 * Raises one UnityEvent for the chest-viewing position and one for the standard position, each
 * from its own public method, to whatever listeners are attached.
 */
using UnityEngine;
using UnityEngine.Events;

public class MainMenuCamera : MonoBehaviour
{
    public UnityEvent onChestViewingPositionEvent = new UnityEvent();
    public UnityEvent onStandardPositionEvent = new UnityEvent();

    public void OnChestViewingPosition()
    {
        if (onChestViewingPositionEvent != null)
            onChestViewingPositionEvent.Invoke();
    }

    public void OnStandardPosition()
    {
        if (onStandardPositionEvent != null)
            onStandardPositionEvent.Invoke();
    }
}
