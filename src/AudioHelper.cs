/*
 * Plays one of four death sounds, DeathSound1 to DeathSound4, from a named scene object.
 */
using UnityEngine;

public class AudioHelper : MonoBehaviour
{
    public static void PlayRandomDeathSound(string objName)
    {
        // DeathSoundN
        int soundIndex = Random.Range(1, 5);
        AudioManager.Instance.PlaySISO("DeathSound" + soundIndex, 1f, objName, false);
    }
}
