// Stand-in for the PlayFab title's backend, in-process: accounts, their data, statistics, currency, inventory and
// friends, the title data and the catalog. New accounts start from NewAccount.json; with PLAYFAB_STANDIN_FILE set
// the whole state is read from that file at first use and written back after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using UnityEngine.StandIn;

namespace PlayFab.StandIn
{
    public static class Title
    {
        /// <summary>The purchase server functions ("purchaseObject", "purchaseColor") answer success instead of an error (tests).</summary>
        public static bool AcceptPurchaseScripts;

        internal class Account
        {
            public string PlayFabId, DisplayName, Username;
            public List<string> Logins = new List<string>();
            public DateTime Created;
            public DateTime? LastLogin;
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>(), ReadOnlyData = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>(), VirtualCurrency = new Dictionary<string, int>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public List<string> Friends = new List<string>();
        }

        internal class State
        {
            public int NextId;
            public Dictionary<string, string> TitleData = new Dictionary<string, string>();
            public List<CatalogItem> Catalog = new List<CatalogItem>();
            public List<Account> Accounts = new List<Account>();
        }

        class NewAccount
        {
            public Dictionary<string, int> VirtualCurrency, Statistics;
            public Dictionary<string, string> Data, ReadOnlyData;
            public Dictionary<string, JsonElement> TitleData;
            public List<CatalogItem> Catalog;
        }

        internal class Refusal : Exception
        {
            public readonly PlayFabErrorCode Code;
            public Refusal(PlayFabErrorCode code, string message) : base(message) { Code = code; }
        }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static NewAccount template;
        static State state;
        internal static Account Session;

        /// <summary>
        /// Loop.Reset drops every account, the session and the purchase flag, so without
        /// PLAYFAB_STANDIN_FILE no account or its data outlives a reset, unlike the PlayFab
        /// service, which keeps player accounts and their data between sessions.
        /// </summary>
        static Title() => Loop.OnReset += () => { state = null; Session = null; AcceptPurchaseScripts = false; };

        static NewAccount Template => template ??=
            JsonSerializer.Deserialize<NewAccount>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "NewAccount.json")), json);

        static string FilePath => Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_FILE") is string f && f != "" ? f : null;

        internal static State Current
        {
            get
            {
                if (state != null) return state;
                if (FilePath != null && File.Exists(FilePath)) return state = JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath), json);
                state = new State { Catalog = Template.Catalog };
                foreach (var p in Template.TitleData)
                    state.TitleData[p.Key] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : JsonSerializer.Serialize(p.Value);
                return state;
            }
        }

        internal static void Save() { if (FilePath != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, json)); }

        internal static T Copy<T>(T o) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(o, json), json);

        internal static Refusal Fail(PlayFabErrorCode code, string message) => new Refusal(code, message);

        internal static bool IsCurrency(string code) => code != null && Template.VirtualCurrency.ContainsKey(code);

        internal static Account Find(Func<Account, bool> match) =>
            Current.Accounts.FirstOrDefault(match) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");

        /// <summary>The account signed in by this login key ("CustomId:x", "AndroidDeviceId:x" ...); created from NewAccount.json when asked.</summary>
        internal static Account SignIn(string key, bool create, out bool created)
        {
            var acc = Current.Accounts.FirstOrDefault(a => a.Logins.Contains(key));
            created = acc == null;
            if (acc == null)
            {
                if (!create) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                var t = Template;
                DateTime now = DateTime.UtcNow;
                acc = new Account
                {
                    PlayFabId = $"5A3E{++Current.NextId:X12}", Created = now, Logins = { key },
                    Statistics = new Dictionary<string, int>(t.Statistics),
                    VirtualCurrency = new Dictionary<string, int>(t.VirtualCurrency),
                    Data = t.Data.ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value, LastUpdated = now, Permission = UserDataPermission.Private }),
                    ReadOnlyData = t.ReadOnlyData.ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value, LastUpdated = now, Permission = UserDataPermission.Private }),
                };
                Current.Accounts.Add(acc);
            }
            return acc;
        }

        /// <summary>Every account holding the statistic, highest value first (ties in account order), with zero-based positions.</summary>
        internal static List<PlayerLeaderboardEntry> Ranking(string stat)
        {
            if (string.IsNullOrEmpty(stat)) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            return Current.Accounts.Where(a => a.Statistics.ContainsKey(stat)).OrderByDescending(a => a.Statistics[stat])
                .Select((a, i) => new PlayerLeaderboardEntry { DisplayName = a.DisplayName, PlayFabId = a.PlayFabId, Position = i, StatValue = a.Statistics[stat] })
                .ToList();
        }
    }
}
