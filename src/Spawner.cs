using UnityEngine;

/// <summary>
/// Placeholder behaviour with empty Start and Update; attaching it to an object has no effect.
/// </summary>
public class Spawner : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
