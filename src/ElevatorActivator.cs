using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

/// <summary>
/// Activates an elevator while any player stands on the pad; only the master client counts players.
/// </summary>
public class ElevatorActivator : MonoBehaviour
{
    int numTrigs;
    public UnityEvent onActivated = new UnityEvent();
    public UnityEvent onDeactivated = new UnityEvent();

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && PhotonNetwork.IsMasterClient)
        {
            // Counts overlapping players, so the pad only deactivates when the last one leaves.
            numTrigs++;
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
            numTrigs--;
            // Fires only on the step down to zero.
            if (numTrigs == 0 && onDeactivated != null)
            {
                onDeactivated.Invoke();
            }
        }
    }
    public bool IsActivated()
    {
        return numTrigs > 0;
    }
}
