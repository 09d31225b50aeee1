using Photon.Pun;

/// <summary>
/// Singleton<T> for classes that take Photon callbacks. Subclasses that declare their own Awake
/// call base.Awake() first. Instance is null while there is none.
/// </summary>
public class MonoBehaviourPunSingleton<T> : MonoBehaviourPunCallbacks where T : MonoBehaviourPunCallbacks
{
    public static T Instance { get; private set; }

    protected void Awake()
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
