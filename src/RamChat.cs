using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match chat; the message field being focused keeps the player in the room.
/// </summary>
public class RamChat : MonoBehaviour
{
    public InputField MessageInputField;

    public void SetToDefault()
    {
        MessageInputField.text = string.Empty;
    }
}
