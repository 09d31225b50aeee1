using UnityEngine;

/// <summary>
/// Shows and hides the popup windows under this object together; AllHidden is raised once every
/// window that was up has hidden.
/// </summary>
public class PopupWindowController : MonoBehaviour
{
    public event PopupWindow.PopupWindowHandler AllHidden;

    private int windowsHiding;

    /// <summary>
    /// Shows every window except those tagged exceptTag, which are shown on their own later.
    /// </summary>
    public void ShowAll(string exceptTag)
    {
        foreach (PopupWindow window in GetComponentsInChildren<PopupWindow>(true))
        {
            if (!window.CompareTag(exceptTag)) window.Show();
        }
    }

    public void HideAll()
    {
        PopupWindow[] shown = GetComponentsInChildren<PopupWindow>();
        windowsHiding = shown.Length;
        if (windowsHiding == 0)
        {
            AllHidden?.Invoke(gameObject);
            return;
        }

        foreach (PopupWindow window in shown)
        {
            window.Hidden += OnWindowHidden;
            window.Hide();
        }
    }

    private void OnWindowHidden(GameObject source)
    {
        source.GetComponent<PopupWindow>().Hidden -= OnWindowHidden;
        if (--windowsHiding == 0) AllHidden?.Invoke(gameObject);
    }
}
