using UnityEngine;

/// <summary>
/// The HUD's stamina bar; the local player's dash receiver keeps a reference to it.
/// </summary>
public class ManaBar : MonoBehaviour
{
}
