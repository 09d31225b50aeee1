/*
 * Holds the main menu's UI references and forwards simple commands to them: rewards panel setup,
 * play button state and the gold label, read from the "GO" virtual currency. Showing and hiding
 * animate the horizontal scale of every child of the main canvas to 1 or 0 over one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class MainMenuCanvasController : MonoBehaviour
{
    public TMP_Text goldText;
    public Button playButton;
    public RewardsPanelController rewardsPanel;
    public Canvas mainCanvas;

    #region public_methods
    public void InitializeRewardsPanel(int ownedChestsCount, UnityAction chestOpeningCallback)
    {
        rewardsPanel.Initialize(ownedChestsCount, chestOpeningCallback);
    }

    public void ShowMainCanvas()
    {
        StartCoroutine(ScaleMainMenu(1));
    }

    public void HideMainCanvas()
    {
        StartCoroutine(ScaleMainMenu(0));
    }

    public void SetPlayButtonInteractible()
    {
        playButton.interactable = true;
    }

    public void SetPlayButtonUninteractible()
    {
        playButton.interactable = false;
    }

    public void UpdateGoldDisplay()
    {
        goldText.text = PF_PlayerData.virtualCurrency["GO"].ToString();
    }
    #endregion

    #region coroutines
    /// <summary>
    /// The start scale comes from the first child only and is applied to every child. After the
    /// eased loop, the exact target is set, because the last frame's ratio stays below 1.
    /// </summary>
    private IEnumerator ScaleMainMenu(float targetScale, float lerpTime = 1f)
    {
        float startTime = Time.time;
        float startScale = mainCanvas.transform.GetChild(0).localScale.x;
        while (Time.time < startTime + lerpTime)
        {
            float lerpRatio = (Time.time - startTime) / lerpTime;
            lerpRatio = MovementHelper.InEase(lerpRatio, 2);

            foreach (Transform p in mainCanvas.transform)
            {
                p.transform.localScale = new Vector3(Mathf.Lerp(startScale, targetScale, lerpRatio), 1f, 1f);
            }


            yield return new WaitForEndOfFrame();
        }

        foreach (Transform p in mainCanvas.transform)
        {
            p.transform.localScale = new Vector3(targetScale, 1f, 1f);
        }
    }

    #endregion
}
