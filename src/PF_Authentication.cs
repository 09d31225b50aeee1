using System;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// PlayFab sign-in by device id and the player's display name. OnLoginSuccess's message holds
/// "NewlyCreated" when the login created the account.
/// </summary>
public static class PF_Authentication
{
    public delegate void LoginSuccessHandler(string message, MessageDisplayStyle style);
    public static event LoginSuccessHandler OnLoginSuccess;

    public static void LoginWithDeviceId(bool createAccount)
    {
        var request = new LoginWithCustomIDRequest
        {
            CustomId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = createAccount
        };

        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            PF_PlayerData.playFabID = result.PlayFabId;
            OnLoginSuccess?.Invoke(result.NewlyCreated ? "NewlyCreated" : "Logged in", MessageDisplayStyle.success);
        }, PF_Bridge.PlayFabErrorCallback);
    }

    /// <summary>
    /// Sets the display name, which is also the name the other players see.
    /// </summary>
    public static void UpdateDisplayName(string displayName, Action onSuccess, Action onFailure)
    {
        var request = new UpdateUserTitleDisplayNameRequest { DisplayName = displayName };

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, result =>
        {
            PhotonNetwork.NickName = result.DisplayName;
            onSuccess();
        }, error =>
        {
            Debug.LogError(error.GenerateErrorReport());
            onFailure();
        });
    }
}
