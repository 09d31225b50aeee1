using UnityEngine;

/// <summary>
/// The controls hint: how to turn, and with showDash also how to dash.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public GameObject dashHint;

    public void Show(bool showDash)
    {
        gameObject.SetActive(true);
        dashHint.SetActive(showDash);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
