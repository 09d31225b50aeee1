using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place on the map where a player starts; occupied while a player assigned to it exists.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    public int id;
    public List<GameObject> playersInside = new List<GameObject>();

    public bool isOccupied
    {
        get { return playersInside.Exists(p => p != null); }
        // Setting false frees the point for the next assignment.
        set { if (!value) playersInside.Clear(); }
    }
}
