// Stand-in for the PlayFab client SDK (PlayFabClientAPI, PlayFabError): each call is answered
// through its callback on the next frame by the in-process title (PlayFab.StandIn.Title).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using UnityEngine.StandIn;

namespace PlayFab
{
    /// <summary>
    /// The members take the default numbering from zero here, so when cast to int they do not match
    /// the SDK's error numbers (InvalidParams is 1000 there).
    /// </summary>
    public enum PlayFabErrorCode
    {
        InvalidParams, AccountNotFound, NotAuthenticated, NameNotAvailable, InvalidVirtualCurrency, ItemNotFound,
        WrongVirtualCurrency, WrongPrice, InsufficientFunds, UsersAlreadyFriends, CloudScriptNotFound
    }

    public class PlayFabError
    {
        public string ApiEndpoint, ErrorMessage;
        public PlayFabErrorCode Error;
        public Dictionary<string, List<string>> ErrorDetails;
        /// <summary>
        /// Leaves out ErrorDetails, which the SDK's report appends after the message.
        /// </summary>
        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
    }

    public static class PlayFabClientAPI
    {

        // ---------- sign-in ----------
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // There is no TitleId check here, while the SDK throws when PlayFabSettings has no
            // TitleId set.
            Title.Account acc = null;
            Answer(resultCallback, errorCallback, nameof(LoginWithCustomID), () =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw Title.Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");
                acc = Title.SignIn("CustomId:" + request.CustomId, request.CreateAccount == true, out bool created);
                acc.LastLogin = DateTime.UtcNow;
                Title.Save();
                return new LoginResult { PlayFabId = acc.PlayFabId, NewlyCreated = created };
            }, () => Title.Session = acc);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                string name = request.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25) throw Title.Fail(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
                if (Title.Current.Accounts.Any(a => a != acc && a.DisplayName == name)) throw Title.Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
                acc.DisplayName = name;
                Title.Save();
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            });

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetAccountInfoResult { AccountInfo = AccountInfo(acc) });

        static UserAccountInfo AccountInfo(Title.Account acc) => new UserAccountInfo
        {
            PlayFabId = acc.PlayFabId, Username = acc.Username, Created = acc.Created,
            TitleInfo = new UserTitleInfo { DisplayName = acc.DisplayName, Created = acc.Created, LastLogin = acc.LastLogin }
        };

        // ---------- user data ----------
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetUserDataResult { Data = Visible(acc, request.PlayFabId, a => a.Data) });

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetUserDataResult { Data = Visible(acc, request.PlayFabId, a => a.ReadOnlyData) });

        // Another player's data shows only its public records.
        static Dictionary<string, UserDataRecord> Visible(Title.Account acc, string playFabId, Func<Title.Account, Dictionary<string, UserDataRecord>> data)
        {
            if (playFabId == null || playFabId == acc.PlayFabId) return data(acc);
            return data(Title.Find(a => a.PlayFabId == playFabId)).Where(p => p.Value.Permission == UserDataPermission.Public).ToDictionary(p => p.Key, p => p.Value);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                if (request.Data == null && request.KeysToRemove == null) throw Title.Fail(PlayFabErrorCode.InvalidParams, "Data or KeysToRemove is required");
                foreach (var p in request.Data ?? new Dictionary<string, string>())
                    if (p.Value == null) acc.Data.Remove(p.Key);
                    else acc.Data[p.Key] = new UserDataRecord { Value = p.Value, LastUpdated = DateTime.UtcNow, Permission = request.Permission ?? UserDataPermission.Private };
                foreach (var k in request.KeysToRemove ?? new List<string>()) acc.Data.Remove(k);
                Title.Save();
                return new UpdateUserDataResult();
            });

        // ---------- statistics and leaderboards ----------
        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetPlayerStatisticsResult
            {
                Statistics = acc.Statistics.Select(p => new StatisticValue { StatisticName = p.Key, Value = p.Value }).ToList()
            });

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                if (request.Statistics == null || request.Statistics.Any(s => string.IsNullOrEmpty(s.StatisticName)))
                    throw Title.Fail(PlayFabErrorCode.InvalidParams, "Statistics need a StatisticName");
                foreach (var s in request.Statistics) acc.Statistics[s.StatisticName] = s.Value;
                Title.Save();
                return new UpdatePlayerStatisticsResult();
            });

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetLeaderboardResult
            {
                Leaderboard = Title.Ranking(request.StatisticName).Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList()
            });

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                var all = Title.Ranking(request.StatisticName);
                int me = all.FindIndex(e => e.PlayFabId == acc.PlayFabId);
                if (me < 0)
                {
                    me = all.Count;
                    all.Add(new PlayerLeaderboardEntry { DisplayName = acc.DisplayName, PlayFabId = acc.PlayFabId, Position = me });
                }
                int n = Math.Max(1, request.MaxResultsCount ?? 10);
                int start = Math.Max(0, Math.Min(me - n / 2, all.Count - n));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = all.Skip(start).Take(n).ToList() };
            });

        // ---------- currency, catalog, inventory ----------
        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetUserInventoryResult { Inventory = acc.Inventory, VirtualCurrency = acc.VirtualCurrency });

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                string code = request.VirtualCurrency;
                if (!Title.IsCurrency(code)) throw Title.Fail(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency: " + code);
                if (request.Amount < 0) throw Title.Fail(PlayFabErrorCode.InvalidParams, "Amount must not be negative");
                acc.VirtualCurrency.TryGetValue(code, out int balance);
                acc.VirtualCurrency[code] = balance + request.Amount;
                Title.Save();
                return new ModifyUserVirtualCurrencyResult { PlayFabId = acc.PlayFabId, VirtualCurrency = code, BalanceChange = request.Amount, Balance = balance + request.Amount };
            });

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetCatalogItemsResult
            {
                Catalog = Title.Current.Catalog.Where(i => i.CatalogVersion == (request.CatalogVersion ?? "main")).ToList()
            });

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                string version = request.CatalogVersion ?? "main";
                var item = Title.Current.Catalog.FirstOrDefault(i => i.ItemId == request.ItemId && i.CatalogVersion == version)
                    ?? throw Title.Fail(PlayFabErrorCode.ItemNotFound, "Item not found: " + request.ItemId);
                if (request.VirtualCurrency == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out uint price))
                    throw Title.Fail(PlayFabErrorCode.WrongVirtualCurrency, "The item is not sold for " + request.VirtualCurrency);
                if (request.Price != price) throw Title.Fail(PlayFabErrorCode.WrongPrice, $"The price is {price}, not {request.Price}");
                acc.VirtualCurrency.TryGetValue(request.VirtualCurrency, out int balance);
                if (balance < price) throw Title.Fail(PlayFabErrorCode.InsufficientFunds, $"Insufficient funds: {balance} {request.VirtualCurrency}, price {price}");
                acc.VirtualCurrency[request.VirtualCurrency] = balance - (int)price;
                var bought = new ItemInstance
                {
                    ItemId = item.ItemId, ItemInstanceId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), CatalogVersion = version,
                    DisplayName = item.DisplayName, UnitCurrency = request.VirtualCurrency, UnitPrice = price, PurchaseDate = DateTime.UtcNow
                };
                acc.Inventory.Add(bought);
                Title.Save();
                return new PurchaseItemResult { Items = new List<ItemInstance> { bought } };
            });

        // ---------- friends (other accounts of this title) ----------
        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                // The SDK's request can also name a friend by FriendEmail, a field this stub does
                // not have.
                Title.Account friend =
                    request.FriendPlayFabId != null ? Title.Find(a => a.PlayFabId == request.FriendPlayFabId) :
                    request.FriendUsername != null ? Title.Find(a => a.Username == request.FriendUsername) :
                    request.FriendTitleDisplayName != null ? Title.Find(a => a.DisplayName == request.FriendTitleDisplayName) :
                    throw Title.Fail(PlayFabErrorCode.InvalidParams, "A friend id, username or display name is required");
                if (friend == acc) throw Title.Fail(PlayFabErrorCode.InvalidParams, "A player cannot befriend itself");
                if (acc.Friends.Contains(friend.PlayFabId)) throw Title.Fail(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
                acc.Friends.Add(friend.PlayFabId);
                Title.Save();
                return new AddFriendResult { Created = true };
            });

        /// <summary>
        /// Tags is always an empty list, where the SDK returns the tags set on each friend.
        /// IncludeSteamFriends and IncludeFacebookFriends are ignored, so only friends added
        /// through AddFriend are listed.
        /// </summary>
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetFriendsListResult
            {
                Friends = acc.Friends.Select(id => Title.Current.Accounts.First(a => a.PlayFabId == id))
                    .Select(f => new FriendInfo { FriendPlayFabId = f.PlayFabId, TitleDisplayName = f.DisplayName, Username = f.Username, Tags = new List<string>() }).ToList()
            });

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc =>
            {
                if (request.FriendPlayFabId == null) throw Title.Fail(PlayFabErrorCode.InvalidParams, "FriendPlayFabId is required");
                if (!acc.Friends.Remove(request.FriendPlayFabId)) throw Title.Fail(PlayFabErrorCode.AccountNotFound, "Not a friend: " + request.FriendPlayFabId);
                Title.Save();
                return new RemoveFriendResult();
            });

        // ---------- title data and server functions ----------
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback) =>
            Call(resultCallback, errorCallback, acc => new GetTitleDataResult
            {
                Data = Title.Current.TitleData.Where(p => request.Keys == null || request.Keys.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value)
            });

        // The title's own server functions are not here: every function answers an empty result, except that the
        // purchase functions are refused (nothing granted) unless Title.AcceptPurchaseScripts is set.
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) =>
            Call(resultCallback, errorCallback, acc =>
            {
                if (string.IsNullOrEmpty(request.FunctionName)) throw Title.Fail(PlayFabErrorCode.InvalidParams, "FunctionName is required");
                if ((request.FunctionName == "purchaseObject" || request.FunctionName == "purchaseColor") && !Title.AcceptPurchaseScripts)
                    throw Title.Fail(PlayFabErrorCode.CloudScriptNotFound, $"The server function '{request.FunctionName}' is not available: nothing was granted");
                return new ExecuteCloudScriptResult { FunctionName = request.FunctionName };
            });

        // ---------- the answer on the next frame ----------
        static void Call<T>(Action<T> ok, Action<PlayFabError> fail, Func<Title.Account, T> handle, [CallerMemberName] string api = null) =>
            Answer(ok, fail, api, () => handle(Title.Session ?? throw Title.Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method")), null);

        /// <summary>
        /// The handler runs and saves at call time, and only the callbacks wait for the next frame,
        /// whereas the SDK changes nothing until the server answers. A call made before sign-in
        /// reaches errorCallback as NotAuthenticated, where the SDK throws a PlayFabException at
        /// once.
        /// </summary>
        static void Answer<T>(Action<T> ok, Action<PlayFabError> fail, string api, Func<T> handle, Action onSuccess)
        {
            T result = default;
            PlayFabError error = null;
            // Only a Title.Refusal becomes a PlayFabError. Any other exception from the handler is
            // thrown straight to the caller and reaches neither callback.
            try { result = Title.Copy(handle()); }
            catch (Title.Refusal r) { error = new PlayFabError { ApiEndpoint = "/Client/" + api, Error = r.Code, ErrorMessage = r.Message }; }
            Loop.NextFrame(() =>
            {
                if (error != null) { fail?.Invoke(error); return; }
                onSuccess?.Invoke();
                ok?.Invoke(result);
            });
        }
    }
}
