/*
 * Makes a player who touches it slide, then destroys it across the network.
 */
using Photon.Pun;
using UnityEngine;

public class BirdPoo : MonoBehaviour
{

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            // And remove itself from the screen.
            PlayerManager player = collision.gameObject.GetComponent<PlayerManager>();
            player.Slide();
            PhotonNetwork.Destroy(gameObject);
        }
    }


}
