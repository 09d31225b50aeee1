using UnityEngine;

/// <summary>
/// One instance per type for the whole game: the first one awake becomes Instance and is kept
/// across scene loads; a copy that a reloaded scene brings along destroys itself.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this as T;
        DontDestroyOnLoad(gameObject);
    }
}
