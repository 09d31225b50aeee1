using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message laid over the screen while something is under way ("Fetching information"); it
/// stays up while its condition holds, or until hidden.
/// </summary>
public class OverlappingPrompt : PopupWindow
{
    public TMP_Text text;
    // Dims and blocks what is behind the message.
    public GameObject background;
    public Button closeButton;

    private Coroutine waiting;

    private void Awake()
    {
        closeButton.onClick.AddListener(Hide);
    }

    public void Show(string message, Func<bool> keepShowingWhile, bool modal, bool closable)
    {
        text.text = message;
        background.SetActive(modal);
        closeButton.gameObject.SetActive(closable);
        Show();

        if (waiting != null) StopCoroutine(waiting);
        waiting = StartCoroutine(HideWhenDone(keepShowingWhile));
    }

    private IEnumerator HideWhenDone(Func<bool> keepShowingWhile)
    {
        yield return new WaitWhile(keepShowingWhile);
        Hide();
    }
}
