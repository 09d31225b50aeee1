using TMPro;
using UnityEngine;

/// <summary>
/// A player's name tag: follows its Target and goes away with it.
/// </summary>
public class PlayerCanvas : MonoBehaviour
{
    public GameObject Target;
    public TMP_Text PlayerName;
    public Vector3 offset = new Vector3(0, 2f, 0);

    private void LateUpdate()
    {
        if (Target == null)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = Target.transform.position + offset;
    }
}
