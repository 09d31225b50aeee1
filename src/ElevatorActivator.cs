/*
 * Counts players inside a trigger pad on the master client and fires events. onActivated fires on
 * every player entry, and onDeactivated fires only when the count returns to zero. On other
 * clients the count stays at zero, so IsActivated reports false there.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

public class ElevatorActivator : MonoBehaviour
{
    int playersOnPad;
    public UnityEvent onActivated = new UnityEvent();
    public UnityEvent onDeactivated = new UnityEvent();

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && PhotonNetwork.IsMasterClient)
        {
            // A second player entering also fires onActivated.
            playersOnPad++;
            if (onActivated != null)
            {
                onActivated.Invoke();
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player" && PhotonNetwork.IsMasterClient)
        {
            playersOnPad--;
            if (playersOnPad == 0 && onDeactivated != null)
            {
                onDeactivated.Invoke();
            }
        }
    }
    public bool IsActivated()
    {
        return playersOnPad > 0;
    }
}
