using UnityEngine;
using UnityEngine.Advertisements;

public class AdvertisementController : Singleton<AdvertisementController>
{
    private System.Action handleAdFinished;

    private System.Action handleAdEnded;

    private bool isShowing;

    private string skippableAdString = "video";

    private string rewardedAdString = "rewardedVideo";

    /// <summary>
    /// Callbacks are stored before Show, so a second call before the result arrives replaces the
    /// first caller's callbacks. If no ad is ready, it ends at once as a failed one.
    /// </summary>
    public void ShowAd(bool skippable, System.Action adFinished = null, System.Action adEnded = null)
    {
        this.isShowing = true;

        string adString = skippable ? this.skippableAdString : this.rewardedAdString;

        this.handleAdFinished = adFinished;
        this.handleAdEnded = adEnded;

        // if player is in room, leave it to avoid room creation in background while player is watching ad
        if (Photon.Pun.PhotonNetwork.InRoom)
        {
            Photon.Pun.PhotonNetwork.LeaveRoom();
            // Flushes the leave request right away instead of waiting for the next network send.
            Photon.Pun.PhotonNetwork.SendAllOutgoingCommands();
        }


        // Check if UnityAds ready before calling Show method:
        if (Advertisement.IsReady(adString))
        {
            ShowOptions options = new ShowOptions() { resultCallback = this.HandleShowResult };
            Advertisement.Show(adString, options);

        }
        else
        {
            HandleShowResult(ShowResult.Failed);
        }
    }

    /// <summary>
    /// adFinished runs only on Finished; adEnded runs for every result, after adFinished, and both
    /// are cleared so they never fire twice.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");

                if (this.handleAdFinished != null)
                {
                    this.handleAdFinished();
                }
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }

        if (this.handleAdEnded != null)
        {
            this.handleAdEnded();
        }

        this.handleAdFinished = null;
        this.handleAdEnded = null;

        this.isShowing = false;
    }

    /// <summary>
    /// Reports true while a request is pending as well as while the ad SDK is actually playing.
    /// </summary>
    public bool IsShowing()
    {
        return this.isShowing || Advertisement.isShowing;
    }
}
