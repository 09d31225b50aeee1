using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dialogs shown over every scene: confirmation (Yes/No answer the callback), info and error
/// prompts with a title, a message and buttons; a loading prompt that stays up until PlayFab
/// reports on every method it was requested for; the overlapping prompt; and a small view of a
/// granted achievement.
/// </summary>
public class DialogCanvasController : Singleton<DialogCanvasController>
{
    [Serializable]
    public class Prompt
    {
        public PopupWindow window;
        public TMP_Text title;
        public TMP_Text message;
        // Dims and blocks what is behind a modal prompt.
        public GameObject background;
        // Yes, or OK on the info and error prompts.
        public Button yesButton;
        public Button noButton;
    }

    public Prompt confirmationPrompt;
    public Prompt infoDialog;
    public Prompt errorPrompt;
    public PopupWindow loadingPrompt;
    public OverlappingPrompt overlapping;

    public PopupWindow achievementView;
    public TMP_Text achievementName;
    public TMP_Text achievementDescription;
    public Image achievementImage;

    private Action<bool> confirmationCallback;
    private Action errorClosedCallback;
    private readonly List<PlayFabAPIMethods> loadingMethods = new List<PlayFabAPIMethods>();

    private void OnEnable()
    {
        PF_Bridge.OnPlayfabCallbackSuccess += HandleCallback;
        PF_Bridge.OnPlayfabCallbackError += HandleCallback;
    }

    private void OnDisable()
    {
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleCallback;
        PF_Bridge.OnPlayfabCallbackError -= HandleCallback;
    }

    private void Start()
    {
        confirmationPrompt.yesButton.onClick.AddListener(() => Answer(true));
        confirmationPrompt.noButton.onClick.AddListener(() => Answer(false));
        infoDialog.yesButton.onClick.AddListener(infoDialog.window.Hide);
        errorPrompt.yesButton.onClick.AddListener(CloseErrorPrompt);
    }

    public void RequestConfirmationPrompt(string title, string message, Action<bool> callback, bool modal, string yesText, string noText)
    {
        confirmationCallback = callback;
        confirmationPrompt.yesButton.GetComponentInChildren<TMP_Text>(true).text = yesText;
        confirmationPrompt.noButton.GetComponentInChildren<TMP_Text>(true).text = noText;
        ShowPrompt(confirmationPrompt, title, message, modal);
    }

    /// <summary>
    /// A closable dialog has an OK button; the other kind is hidden by code (HideInfoDialog).
    /// </summary>
    public void RequestInfoDialog(string title, string message, bool closable, bool modal)
    {
        infoDialog.yesButton.gameObject.SetActive(closable);
        ShowPrompt(infoDialog, title, message, modal);
    }

    public void HideInfoDialog(float delay)
    {
        infoDialog.window.HideAfterDelay(delay);
    }

    public void RequestErrorPrompt(string title, string message, bool modal, Action onClosed)
    {
        errorClosedCallback = onClosed;
        ShowPrompt(errorPrompt, title, message, modal);
    }

    public void RequestLoadingPrompt(PlayFabAPIMethods method)
    {
        loadingMethods.Add(method);
        loadingPrompt.Show();
    }

    public void RequestSmallAchievementView(string name, Sprite sprite, string description, float displayTime)
    {
        achievementName.text = name;
        achievementDescription.text = description;
        achievementImage.sprite = sprite;
        achievementView.Show();
        achievementView.HideAfterDelay(displayTime);
    }

    /// <summary>
    /// Hides what was shown while moving between rooms and maps: the info dialog and the
    /// overlapping prompt.
    /// </summary>
    public void HideTransitional()
    {
        infoDialog.window.Hide();
        overlapping.Hide();
    }

    private void ShowPrompt(Prompt prompt, string title, string message, bool modal)
    {
        prompt.title.text = title;
        prompt.message.text = message;
        prompt.background.SetActive(modal);
        prompt.window.Show();
    }

    private void Answer(bool accepted)
    {
        confirmationPrompt.window.Hide();
        Action<bool> callback = confirmationCallback;
        confirmationCallback = null;
        callback?.Invoke(accepted);
    }

    private void CloseErrorPrompt()
    {
        errorPrompt.window.Hide();
        errorClosedCallback?.Invoke();
    }

    // A PlayFab success or error closes the loading prompt once no requested method is pending.
    private void HandleCallback(string details, PlayFabAPIMethods method, MessageDisplayStyle style)
    {
        if (loadingMethods.Remove(method) && loadingMethods.Count == 0)
        {
            loadingPrompt.Hide();
        }
    }
}
