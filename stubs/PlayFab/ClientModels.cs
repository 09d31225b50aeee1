// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels), the ones the game's calls use.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    // ---------- sign-in ----------
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    /// <summary>
    /// Lacks the SDK's SessionTicket, EntityToken and InfoResultPayload.
    /// </summary>
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

    // ---------- account ----------
    public class GetAccountInfoRequest { }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public string PlayFabId, Username; public DateTime Created; public UserTitleInfo TitleInfo; public UserFacebookInfo FacebookInfo; public UserGoogleInfo GoogleInfo; }
    public class UserTitleInfo { public string DisplayName; public DateTime Created; public DateTime? LastLogin; }
    public class UserFacebookInfo { }
    public class UserGoogleInfo { }

    // ---------- user data ----------
    public enum UserDataPermission { Private, Public }
    public class UserDataRecord { public string Value; public DateTime LastUpdated; public UserDataPermission? Permission; }
    /// <summary>
    /// Has no Keys list, unlike the SDK's request, so a caller cannot ask for chosen keys only.
    /// </summary>
    public class GetUserDataRequest { public string PlayFabId; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission; }
    public class UpdateUserDataResult { }

    // ---------- statistics and leaderboards ----------
    public class StatisticValue { public string StatisticName; public int Value; }
    /// <summary>
    /// Has no Version field, unlike the SDK's StatisticUpdate.
    /// </summary>
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class GetPlayerStatisticsRequest { }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class PlayerLeaderboardEntry { public string DisplayName, PlayFabId; public int Position, StatValue; }
    public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }

    // ---------- currency, catalog, inventory ----------
    public class CatalogItem { public string ItemId, CatalogVersion, DisplayName; public Dictionary<string, uint> VirtualCurrencyPrices; }
    public class ItemInstance { public string ItemId, ItemInstanceId, CatalogVersion, DisplayName, UnitCurrency; public uint UnitPrice; public DateTime? PurchaseDate; }
    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }
    public class AddUserVirtualCurrencyRequest { public int Amount; public string VirtualCurrency; }
    public class ModifyUserVirtualCurrencyResult { public string PlayFabId, VirtualCurrency; public int BalanceChange, Balance; }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class PurchaseItemRequest { public string CatalogVersion, ItemId, VirtualCurrency; public int Price; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }

    // ---------- friends ----------
    public class FriendInfo { public string FriendPlayFabId, TitleDisplayName, Username; public List<string> Tags; }
    public class AddFriendRequest { public string FriendPlayFabId, FriendUsername, FriendTitleDisplayName; }
    public class AddFriendResult { public bool Created; }
    public class GetFriendsListRequest { public bool? IncludeSteamFriends, IncludeFacebookFriends; }
    public class GetFriendsListResult { public List<FriendInfo> Friends; }
    public class RemoveFriendRequest { public string FriendPlayFabId; }
    public class RemoveFriendResult { }

    // ---------- title data and server functions ----------
    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }
    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
    public class ExecuteCloudScriptResult { public string FunctionName; public object FunctionResult; }
}
