using UnityEngine;
using DG.Tweening;

/// <summary>
/// Door that slides down when a cart enters its trigger and rises again through Open.
/// </summary>
public class TunnelDoor : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void Close()
    {
        transform.DOLocalMoveY(200, 2f).SetEase(Ease.InOutCubic);
    }

    public void Open()
    {
        transform.DOLocalMoveY(524, 1.2f).SetEase(Ease.OutQuint);
    }

    /// <summary>
    /// Only colliders tagged "Cart" close the door; other objects pass through without effect.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Cart")
        {
            Close();
        }
    }
}
