using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guarantees a Text on this object, so Start's lookup finds one.
/// </summary>
[RequireComponent(typeof(Text))]
public class ProgressText : MonoBehaviour
{
    Text text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
