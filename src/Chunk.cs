/*
 * Keeps the parent Tile informed of player weight on this chunk, adding a player's Rigidbody mass
 * when a collision starts and subtracting the same mass when it ends.
 */
using UnityEngine;

public class Chunk : MonoBehaviour
{
    private Tile ownerTile;

    public void Start()
    {
        ownerTile = this.transform.parent.GetComponent<Tile>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            ownerTile.ModifyMassAbove( collision.gameObject.GetComponent<Rigidbody>().mass );
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            ownerTile.ModifyMassAbove( -collision.gameObject.GetComponent<Rigidbody>().mass );
        }
    }
}
