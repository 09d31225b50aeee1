/*
 * An empty Photon-aware component with no members of its own.
 */
using Photon.Pun;
using UnityEngine;

public class MainMenu : MonoBehaviourPun
{

}
