using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;

/// <summary>
/// Where the PF_ data classes report their PlayFab results: successes through
/// RaiseCallbackSuccess, errors through PlayFabErrorCallback (passed as the requests' error
/// handler). Dialogs, the game flow and the achievements listen to the two events.
/// </summary>
public static class PF_Bridge
{
    public delegate void PlayFabCallbackHandler(string details, PlayFabAPIMethods method, MessageDisplayStyle style);

    public static event PlayFabCallbackHandler OnPlayfabCallbackSuccess;
    public static event PlayFabCallbackHandler OnPlayfabCallbackError;

    // Endpoints reported under another method's name.
    static readonly Dictionary<string, PlayFabAPIMethods> endpointMethods = new Dictionary<string, PlayFabAPIMethods>
    {
        { "GetTitleData", PlayFabAPIMethods.GetTitleData_General },
        { "GetLeaderboard", PlayFabAPIMethods.GetPlayerLeaderboard },
        { "GetPlayerStatistics", PlayFabAPIMethods.GetUserStatistics },
        { "ExecuteCloudScript", PlayFabAPIMethods.GetMatchRewards }
    };

    public static void RaiseCallbackSuccess(string details, PlayFabAPIMethods method, MessageDisplayStyle style = MessageDisplayStyle.none)
    {
        OnPlayfabCallbackSuccess?.Invoke(details, method, style);
    }

    /// <summary>
    /// Logs the error and raises it for the method its endpoint names ("/Client/GetUserInventory");
    /// an endpoint that names no method is only logged.
    /// </summary>
    public static void PlayFabErrorCallback(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());

        string endpoint = error.ApiEndpoint.Substring(error.ApiEndpoint.LastIndexOf('/') + 1);
        if (endpointMethods.TryGetValue(endpoint, out PlayFabAPIMethods method) || Enum.TryParse(endpoint, out method))
        {
            OnPlayfabCallbackError?.Invoke(error.ErrorMessage, method, MessageDisplayStyle.none);
        }
    }
}

/// <summary>
/// The PlayFab requests whose results are reported through PF_Bridge.
/// </summary>
public enum PlayFabAPIMethods
{
    GetAccountInfo,
    GetUserData,
    GetUserInventory,
    GetUserStatistics,
    UpdateUserStatistics,
    GetPlayerLeaderboard,
    GetLeaderboardAroundCharacter,
    AddUserVirtualCurrency,
    MakePurchase,
    GetModelConfiguration,
    GetMatchRewards,
    AddFriend,
    GetFriendList,
    RemoveFriend,
    GetTitleData_General,
    GetCatalogItems
}

/// <summary>
/// How a reported result is to be shown to the player.
/// </summary>
public enum MessageDisplayStyle
{
    none,
    success
}
