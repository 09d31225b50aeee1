/*
 * Colors a preview object's renderer material, either through SetColor or red for as long as C is
 * held.
 */
using UnityEngine;

public class MainMenuPlayerController : MonoBehaviour
{
    public GameObject playerChangeableObject;
    public float rotationSpeed = 80f;

    private Renderer playerRenderer;

    private void Awake()
    {
        // Later reads of material give this renderer its own material copy.
        playerRenderer = playerChangeableObject.GetComponent<Renderer>();
    }

    private void Update()
    {
        if(Input.GetKey(KeyCode.C))
        {
            playerRenderer.material.color = Color.red;
        }
    }

    public void SetColor(Color color)
    {
        playerRenderer.material.color = color;
        return;
    }
}
