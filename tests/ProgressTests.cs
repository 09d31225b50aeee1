/*
 * Tests for the game's player-progress code: account data, read-only data, leaderboards, shop,
 * friends, title data, achievements, chest contents and string helpers. Each test starts the game,
 * waits for the main menu, and drives the PlayFab client calls, which are served by the in-process
 * title server in Title. Menu hooks PF_Bridge's success and error events so that every report
 * lands in the shared got list. Call then clears that list, makes one request and runs frames
 * until the expected method is reported. OtherPlayer and SetReadOnly shape the server state before
 * the game's code reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class ProgressTests
    {
        /// <summary>
        /// Every PF_Bridge report since the last clear, as (method, data string, success). It is
        /// static so the event lambdas and the helpers share one list; Menu replaces it and Call
        /// clears it.
        /// </summary>
        static List<(PlayFabAPIMethods m, string d, bool ok)> got;

        /// <summary>
        /// beforeMenu runs after Game.Start but before the wait for the menu scene, so server data
        /// written there is already in place when the menu first loads it.
        /// </summary>
        static void Menu(Action beforeMenu = null)
        {
            Game.Start(true);
            beforeMenu?.Invoke();
            Game.Until(() => Game.Scene == "SmallMainMenu_quavitia", 20, "main menu");
            Loop.Run(1f);
            // The list is created before the handlers are attached, so the first report already
            // has a list to land in. The handlers read the static field, so they always add to
            // whatever list is current.
            got = new List<(PlayFabAPIMethods, string, bool)>();
            // The handlers take (data, method, extra); the third argument is ignored and the tuple
            // is stored method-first.
            PF_Bridge.OnPlayfabCallbackSuccess += (d, m, s) => got.Add((m, d, true));
            PF_Bridge.OnPlayfabCallbackError += (d, m, s) => got.Add((m, d, false));
        }

        /// <summary>Makes the call and runs frames until PF_Bridge reports the method.</summary>
        static void Call(Action call, PlayFabAPIMethods m, bool ok = true)
        {
            // Clearing first means the wait only accepts a report produced by this call, not a
            // leftover with the same method.
            got.Clear();
            call();
            // Both method and outcome must match, so passing ok: false waits for an error report
            // and ignores any success for the same method.
            Game.Until(() => got.Any(g => g.m == m && g.ok == ok), 5, $"{m} {(ok ? "success" : "error")}");
        }

        /// <summary>The title server writes the signed-in player's read-only data (as its own functions would).</summary>
        internal static void SetReadOnly(string key, string value)
        {
            // Reaches through Title's non-public static Session field to its ReadOnlyData
            // dictionary, which the client can read but has no request to write. A session must
            // already exist, so this is called after Game.Start.
            object acc = typeof(Title).GetField("Session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var data = (Dictionary<string, UserDataRecord>)acc.GetType().GetField("ReadOnlyData").GetValue(acc);
            // The indexer overwrites an existing key. For example, SetReadOnly("ownedFaces",
            // "0,2,3") replaces any earlier faces list.
            data[key] = new UserDataRecord { Value = value };
        }

        /// <summary>Another player's account with a name (unless unnamed) and rank points; the game's account is logged in again.</summary>
        static string OtherPlayer(string name, int rankPoints, bool named = true)
        {
            // CreateAccount makes a fresh account keyed by the name. A single Loop.Step lets the
            // login callback run so id is set before it is returned.
            string id = null;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = name, CreateAccount = true }, r => id = r.PlayFabId, null);
            Loop.Step();
            // The name update and the stat write are made before logging back in, and the tests
            // rely on both landing on the other account. With named false the account keeps no
            // display name.
            if (named) PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
            SetStat("RankPoints", rankPoints);
            // No CreateAccount here: the test-device account must already exist from the game's
            // own start-up.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "test-device" }, null, null);
            Loop.Step();
            return id;
        }

        /// <summary>
        /// Writes a single statistic for whoever is signed in at the time; no callback is awaited.
        /// </summary>
        static void SetStat(string name, int value) => PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
        { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = name, Value = value } } }, null, null);

        static int ServerStat(string name)
        {
            // The value stays -1 if the response has not arrived after one step. First throws if
            // the named statistic is absent.
            int value = -1;
            PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), r => value = r.Statistics.First(s => s.StatisticName == name).Value, null);
            Loop.Step();
            return value;
        }

        /// <summary>
        /// Only whole printed lines equal to the text after trimming are counted, so one grant
        /// gives 1 even if the same words also appear inside longer lines.
        /// </summary>
        static int Count(string line) => Game.Printed.Split('\n').Count(l => l.Trim() == line);

        // ---------- the jobs ----------

        [Fact]
        public void Job36_AccountInfo_GivesTheDisplayName()
        {
            Menu();
            // The display-name update is given one frame to reach the server before the account
            // info is read back.
            PF_Authentication.UpdateDisplayName("Rammer", () => { }, () => { });
            Loop.Step();
            Call(PF_PlayerData.GetAccountInfo, PlayFabAPIMethods.GetAccountInfo);
            Assert.Equal("Rammer", PF_PlayerData.PlayerName);
            // The account was made from a custom id only, so no Google link is expected.
            Assert.False(PF_PlayerData.linkedWithGoogle);
        }

        [Fact]
        public void Job37_ReadOnlyData_FillsExperienceAndOwnedLists()
        {
            Menu();
            SetReadOnly("totalExperience", "340");
            SetReadOnly("experienceOfCurrentLevel", "40");
            SetReadOnly("ownedFaces", "0,2,3");
            SetReadOnly("ownedColors", "red,blue");
            SetReadOnly("ownedAchievements", "Rich,Clumsy");
            // Loading read-only data also triggers a model-configuration request, and the
            // read-only load itself reports with the data string "readonly".
            Call(PF_PlayerData.GetUserReadOnlyData, PlayFabAPIMethods.GetUserData);
            Assert.Contains(got, g => g.m == PlayFabAPIMethods.GetModelConfiguration);
            Assert.Equal("readonly", got.Last().d);
            Assert.Equal(340, PF_PlayerData.playerDisplayData.TotalExperience);
            Assert.Equal(40, PF_PlayerData.playerDisplayData.CurrentLevelExperience);
            // The comma list "0,2,3" is parsed into ints, while colors and achievements stay
            // strings.
            Assert.Equal(new[] { 0, 2, 3 }, PF_PlayerData.ownedFaces);
            Assert.True(PF_PlayerData.isColorOwnedByPlayer("blue"));
            Assert.Equal(new[] { "Rich", "Clumsy" }, PF_PlayerData.ownedAchievements);
        }

        [Fact]
        public void Job38_Leaderboard_OrdersAllPlayersByRankPoints()
        {
            Menu();
            OtherPlayer("Alice", 50);
            OtherPlayer("Bob", 80);
            // Own points are 60, between the other players' 80 and 50. Sorted descending that
            // gives positions 0, 1 and 2.
            Call(() => PF_PlayerData.UpdateUserStatistics(new Dictionary<string, int> { ["RankPoints"] = 60 }), PlayFabAPIMethods.UpdateUserStatistics);
            Call(() => PF_PlayerData.GetLeaderboard("RankPoints", 10), PlayFabAPIMethods.GetPlayerLeaderboard);
            // The game's own entry is compared by id, not display name, because this account was
            // never given one in this test.
            Assert.Equal(new[] { "Bob", PF_PlayerData.playFabID, "Alice" },
                PF_PlayerData.leaderBoard.Select(e => e.PlayFabId == PF_PlayerData.playFabID ? e.PlayFabId : e.DisplayName));
            Assert.Equal(new[] { 0, 1, 2 }, PF_PlayerData.leaderBoard.Select(e => e.Position));
        }

        [Fact]
        public void Job39_Shop_BuysAChestAndARamPart()
        {
            Menu();
            // The starting balance is 100 GO (see the error test), so 100 + 200 = 300. The chest's
            // catalog price is 250 (see Job41), which leaves 50.
            Call(() => PF_PlayerData.AddCurrency("GO", 200), PlayFabAPIMethods.AddUserVirtualCurrency);
            Call(PF_GameData.GetCatalogItems, PlayFabAPIMethods.GetCatalogItems);
            PF_PlayerData.MakePurchase(PF_GameData.catalogItems["chest"]);
            // MakePurchase is followed by an inventory read; the balance and chest count are
            // checked only after that refresh.
            Game.Until(() => got.Any(g => g.m == PlayFabAPIMethods.GetUserInventory), 5, "inventory");
            Assert.Equal(50, PF_PlayerData.virtualCurrency["GO"]);
            Assert.Equal(1, PF_PlayerData.GetOwnedChestCount());
            Assert.Contains("text GoldText: 50", Game.Screen());

            // With purchase scripts accepted, buying face 1 ends in a model-configuration report
            // and plays the purchase sound.
            Title.AcceptPurchaseScripts = true;
            Call(() => PF_PlayerData.PurchaseCustomizableObject("Faces", 1), PlayFabAPIMethods.GetModelConfiguration);
            Assert.Contains("[sound] ItemPurchase", Game.Printed);
        }

        [Fact]
        public void Job40_Friends_AddListAndRemove()
        {
            Menu();
            string alice = OtherPlayer("Alice", 0);
            // Adding by PlayFab id reports AddFriend with the friend's id as data and then reloads
            // the friend list, which is what Call waits for.
            Call(() => PF_FriendsData.AddFriend(PF_FriendsData.FriendIdType.PlayFabId, alice), PlayFabAPIMethods.GetFriendList);
            Assert.Contains(got, g => g.m == PlayFabAPIMethods.AddFriend && g.d == alice);
            var friend = Assert.Single(PF_FriendsData.FriendList);
            Assert.Equal("Alice", friend.TitleDisplayName);
            // A newly added friend carries the single tag "Offline".
            Assert.Equal(new[] { "Offline" }, friend.Tags);
            Assert.True(PF_FriendsData.IsFriended(alice));

            // Removal empties the local list at once, and a fresh server read confirms it.
            Call(() => PF_FriendsData.RemoveFriend(friend), PlayFabAPIMethods.RemoveFriend);
            Assert.Empty(PF_FriendsData.FriendList);
            Call(PF_FriendsData.GetFriends, PlayFabAPIMethods.GetFriendList);
            Assert.Empty(PF_FriendsData.FriendList);

            // Friends with no display name are told apart by their PlayFab ids.
            foreach (var id in new[] { OtherPlayer("Nameless1", 0, false), OtherPlayer("Nameless2", 0, false) })
                Call(() => PF_FriendsData.AddFriend(PF_FriendsData.FriendIdType.PlayFabId, id), PlayFabAPIMethods.GetFriendList);
            // Two unnamed accounts give two entries, not one merged entry.
            Assert.Equal(2, PF_FriendsData.FriendList.Count);
        }

        [Fact]
        public void Job41_TitleData_GivesPricesAndCatalog()
        {
            Menu();
            Call(PF_GameData.GetTitleData, PlayFabAPIMethods.GetTitleData_General);
            // The general title-data load reports with the data string "Title Data Loaded".
            Assert.Equal("Title Data Loaded", got.Last().d);
            Assert.Equal(150, PF_GameData.GetPriceOfItem("Faces", 1));
            Assert.Equal(400, PF_GameData.GetPriceOfItem("MaterialSets", 2));
            // An index with no price (99) gives 0 rather than an error.
            Assert.Equal(0, PF_GameData.GetPriceOfItem("Faces", 99));
            Call(PF_GameData.GetCatalogItems, PlayFabAPIMethods.GetCatalogItems);
            Assert.Equal(250u, PF_GameData.catalogItems["chest"].VirtualCurrencyPrices["GO"]);
        }

        [Fact]
        public void Job42_Achievement_ReachingTheGold_IsGrantedWithPopupAndSound()
        {
            Menu();
            // 100 + 900 = 1000 GO. Adding currency alone grants nothing; the grant comes on the
            // next inventory read.
            Call(() => PF_PlayerData.AddCurrency("GO", 900), PlayFabAPIMethods.AddUserVirtualCurrency);
            Assert.DoesNotContain("AchievementGranted", Game.Printed);
            Call(() => PF_PlayerData.GetUserInventory(false), PlayFabAPIMethods.GetUserInventory);
            Assert.Contains("[sound] AchievementGranted", Game.Printed);
            // The popup text appears only after frames have run, so the screen is checked after
            // Loop.Run.
            Loop.Run(1f);
            Assert.Contains("text AchievementName: Rich", Game.Screen());
            Assert.Contains("Achievement granted!", Game.Printed);
        }

        [Fact]
        public void Job43_ChestContent_ByPrefabId()
        {
            // The chest-content registry is filled before the menu loads, so "hat" resolves to an
            // instance of the Hat prefab.
            var mapper = MenuWithChestContents();
            var hat = mapper.GetChestContent("hat");
            Assert.NotNull(hat);
            Assert.StartsWith("Hat", hat.name);
        }

        [Fact]
        public void Job44_Utils_UnpackNameAndStagedNumber()
        {
            int[] parts = null;
            Utils.UnpackStringToIntArray("3,1,4", ref parts);
            Assert.Equal(new[] { 3, 1, 4 }, parts);
            Assert.Equal("Ram  ", Utils.fixedLength("Ram", 5));
            Assert.Equal("Rammer", Utils.GetPlayerName("Rammer"));
            TMP_Text text = new GameObject("Rank").AddComponent<TextMeshProUGUI>();
            // Positive values are written with a plus sign and colored green; see the last test
            // for negative and zero.
            Utils.IntToTMPTextStaged(3, ref text);
            Assert.Equal("+3", text.text);
            Assert.Equal(Color.green, text.color);
            var asset = ScriptableObject.CreateInstance<ScriptableObject>();
            asset.name = "Rich";
            // The byte-array round trip must keep the asset's name.
            Assert.Equal("Rich", Utils.ByteArrayToObject(Utils.ObjectToByteArray(asset)).name);
        }

        // ---------- the rules they rest on ----------

        [Fact]
        public void PlayFabErrors_PurchasesRefusedGrantNothing_AndAreReported()
        {
            Menu();
            // The balance is 100 and the price 250, so the purchase is refused before any
            // MakePurchase or inventory report.
            PF_PlayerData.MakePurchase(new CatalogItem { ItemId = "chest", VirtualCurrencyPrices = new Dictionary<string, uint> { ["GO"] = 250 } });
            Loop.Run(0.5f);
            Assert.Contains("Insufficient funds", Game.Printed);
            Assert.DoesNotContain(got, g => g.m == PlayFabAPIMethods.MakePurchase || g.m == PlayFabAPIMethods.GetUserInventory);
            Assert.Equal(100, PF_PlayerData.virtualCurrency["GO"]);
            Assert.Equal(0, PF_PlayerData.GetOwnedChestCount());

            // An unknown currency code gives an error report and adds no key to the local
            // balances.
            Call(() => PF_PlayerData.AddCurrency("XX", 5), PlayFabAPIMethods.AddUserVirtualCurrency, ok: false);
            Assert.False(PF_PlayerData.virtualCurrency.ContainsKey("XX"));
            Assert.Equal(0, PF_GameData.GetPriceOfItem("Hats", 1));

            // "red" is registered as a server color so that it can be bought later in this test.
            PF_GameData.serverColors.Add(new ServerColor { name = "red" });
            // got is cleared by hand because these calls are expected to report nothing, so Call
            // cannot be used to wait for them.
            got.Clear();
            PF_PlayerData.PurchaseCustomizableObject("Faces", 1);
            PF_PlayerData.purchaseColor("red");
            Loop.Run(0.5f);
            // Without accepted purchase scripts, both the face and the color purchase fail with
            // this message, play no sound and produce no reports.
            Assert.Contains("'purchaseObject' is not available", Game.Printed);
            Assert.DoesNotContain("ItemPurchase", Game.Printed);
            Assert.Empty(got);

            Title.AcceptPurchaseScripts = true;
            // "blue" is not among the server colors, so even with scripts accepted nothing is
            // reported.
            PF_PlayerData.purchaseColor("blue");
            Loop.Run(0.5f);
            Assert.Empty(got);
            Call(() => PF_PlayerData.purchaseColor("red"), PlayFabAPIMethods.GetUserInventory);
            // The color purchase reports MakePurchase with the color name as data and then
            // refreshes the inventory.
            Assert.Contains(got, g => g.m == PlayFabAPIMethods.MakePurchase && g.d == "red");
        }

        [Fact]
        public void Leaderboard_OwnPositionAndRankChange()
        {
            Menu();
            OtherPlayer("Alice", 50);
            OtherPlayer("Bob", 80);
            Call(() => PF_PlayerData.GetUserLeaderboardPosition("RankPoints"), PlayFabAPIMethods.GetLeaderboardAroundCharacter);
            // The game's account has no rank points yet, so it is last of three (position 2). On
            // the first read the previous position equals the current one.
            Assert.Equal(2, PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition);
            Assert.Equal(2, PF_PlayerData.playerDisplayData.PreviousLeaderboardPosition);

            SetStat("RankPoints", 90);
            // At 90 points it moves to 0, above 80 and 50, and the previous position keeps the
            // earlier 2. The second argument limits the entries around the player to 3.
            Call(() => PF_PlayerData.GetUserLeaderboardPosition("RankPoints", 3), PlayFabAPIMethods.GetLeaderboardAroundCharacter);
            Assert.Equal(3, PF_PlayerData.leaderBoardAroundPlayer.Count);
            Assert.Equal(0, PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition);
            Assert.Equal(2, PF_PlayerData.playerDisplayData.PreviousLeaderboardPosition);

            // A fall from first place.
            SetStat("RankPoints", 10);
            Call(() => PF_PlayerData.GetUserLeaderboardPosition("RankPoints"), PlayFabAPIMethods.GetLeaderboardAroundCharacter);
            // At 10 points it drops back to 2, and the previous position is now 0.
            Assert.Equal(2, PF_PlayerData.playerDisplayData.CurrentLeaderboardPosition);
            Assert.Equal(0, PF_PlayerData.playerDisplayData.PreviousLeaderboardPosition);
        }

        [Fact]
        public void Statistics_UploadAbsoluteTotals_AndReadThemBack()
        {
            Menu();
            // The dictionaries are increments. Kills 2 + 3 = 5 and deaths 1 + 0 = 1 are uploaded
            // as totals, and each update ends with a statistics read-back that Call waits for.
            Call(() => PF_PlayerData.UpdateUserStatistics(new Dictionary<string, int> { ["Kills"] = 2, ["Deaths"] = 1 }), PlayFabAPIMethods.GetUserStatistics);
            Call(() => PF_PlayerData.UpdateUserStatistics(new Dictionary<string, int> { ["Kills"] = 3, ["Deaths"] = 0 }), PlayFabAPIMethods.GetUserStatistics);
            Assert.Equal(5, ServerStat("Kills"));
            Assert.Equal(1, ServerStat("Deaths"));
            Assert.Equal(5, PF_PlayerData.playerDisplayData.Kills);
            // The ratio is kills divided by deaths: 5 / 1 = 5.
            Assert.Equal(5f, PF_PlayerData.playerDisplayData.KDRatio);
        }

        [Fact]
        public void UserData_TutorialProgress_IsReadAndOnlyRaised()
        {
            Menu();
            PF_PlayerData.SetUserData(new Dictionary<string, string> { ["tutorialProgress"] = "2" });
            Call(PF_PlayerData.GetUserData, PlayFabAPIMethods.GetUserData);
            // The plain user-data load reports with the data string "normal", unlike the read-only
            // load.
            Assert.Equal("normal", got.Last().d);
            Assert.Equal(2, PF_PlayerData.tutorialProgress);

            // Progress is only raised: 1 is below the stored 2 and leaves it unchanged, while 3
            // replaces it.
            PF_PlayerData.UpdateTutorialProgress(1);
            Call(PF_PlayerData.GetUserData, PlayFabAPIMethods.GetUserData);
            Assert.Equal(2, PF_PlayerData.tutorialProgress);
            PF_PlayerData.UpdateTutorialProgress(3);
            // The local value is reset to -1 so that the next 3 can only have come from the
            // server.
            PF_PlayerData.tutorialProgress = -1;
            Call(PF_PlayerData.GetUserData, PlayFabAPIMethods.GetUserData);
            Assert.Equal(3, PF_PlayerData.tutorialProgress);
        }

        [Fact]
        public void AchievementConditions_GrantOnceWhenMet()
        {
            var granted = new List<string>();
            // Creates an achievement asset and records its name each time it reports being
            // achieved, so the list shows both order and repeats.
            T Make<T>(string name) where T : Achievement
            {
                var a = ScriptableObject.CreateInstance<T>();
                a.name = name;
                a.OnAchievementAchieved += (n, s, d) => granted.Add(n);
                return a;
            }
            var flag = new AchievementProperty<bool>();
            var named = Make<BoolAchievement>("bool");
            named.conditionValue = true;
            named.SetProperty(flag);
            flag.SetValue(false);
            flag.SetValue(true);
            // Setting false does not meet the condition; the first true grants; the second true
            // does not grant again.
            flag.SetValue(true);

            var kills = new AchievementProperty<int>();
            var deaths = new AchievementProperty<int>();
            var atLeast = Make<IntAchievement>("atLeast3");
            atLeast.greaterThan = true;
            // With greaterThan set and comparison 3, kills of exactly 3 already count, so the
            // comparison includes equality.
            atLeast.comparisonValue = 3;
            atLeast.SetProperty(kills);
            var atMost = Make<IntAchievement>("atMost1");
            // greaterThan is left false, so this one needs deaths at or below 1; deaths of 2 do
            // not meet it.
            atMost.comparisonValue = 1;
            atMost.SetProperty(deaths);
            var both = Make<IntIntAchievement>("both");
            // Sets the "conditions" field directly. Index 0 applies to kills (at least 3) and
            // index 1 to deaths (at most 0), in the order the properties are passed next.
            Build.Set(both, "conditions", new List<Condition> { new Condition { greaterThan = true, comparisonValue = 3 }, new Condition { comparisonValue = 0 } });
            both.SetProperties(new List<AchievementProperty<int>> { kills, deaths });
            deaths.SetValue(2);
            kills.SetValue(2);
            kills.SetValue(3);
            // After deaths 2 and kills 3, only the kill threshold is met; the combined one still
            // fails on deaths.
            Assert.Equal(new[] { "bool", "atLeast3" }, granted);
            deaths.SetValue(0);
            kills.SetValue(4);
            // Deaths 0 meets "atMost1", and with kills at or above 3 both conditions of "both" now
            // hold. Each name appears once.
            Assert.Equal(new[] { "bool", "atLeast3", "atMost1", "both" }, granted);

            var all = Make<DynamicIntAchievement>("all");
            all.greaterThan = true;
            var owned = new AchievementProperty<int>();
            all.SetProperty(owned);
            owned.SetValue(4);
            // The comparison value can be changed after the property is attached. Across the
            // values 4, 4, 5 and 6, "all" is recorded exactly once.
            all.SetComparisonValue(5);
            owned.SetValue(4);
            owned.SetValue(5);
            owned.SetValue(6);
            Make<SpecialAchievement>("special").GrantAchievement();
            // The first four entries come from the earlier achievements, so Skip(4) isolates this
            // section's grants.
            Assert.Equal(new[] { "all", "special" }, granted.Skip(4));
        }

        [Fact]
        public void AchievementGiver_SkipsOwned_GrantsOnce_AndCollections()
        {
            // Both keys are written before the menu loads: Rich is already owned, and four owned
            // horns meet the horns achievement.
            Menu(() => { SetReadOnly("ownedAchievements", "Rich"); SetReadOnly("ownedHorns", "0,1,2,3"); });
            Call(() => PF_PlayerData.AddCurrency("GO", 900), PlayFabAPIMethods.AddUserVirtualCurrency);
            Call(() => PF_PlayerData.GetUserInventory(false), PlayFabAPIMethods.GetUserInventory);
            // Reaching 1000 GO would earn Rich, but owned achievements are skipped, so no sound
            // plays.
            Assert.DoesNotContain("[sound] AchievementGranted", Game.Printed);

            Call(PF_PlayerData.GetUserReadOnlyData, PlayFabAPIMethods.GetUserData);
            Call(PF_PlayerData.GetUserReadOnlyData, PlayFabAPIMethods.GetUserData);
            // Loading read-only data twice grants the horns achievement only once.
            Assert.Equal(1, Count("[sound] AchievementGranted"));
            Loop.Run(1f);
            Assert.Contains("text AchievementName: Horns", Game.Screen());
        }

        [Theory]
        [InlineData(3, 0, true)]
        [InlineData(3, 1, false)]
        public void AchievementGiver_MatchKillsWithoutDeaths_NeedsBothInTheSameMatch(int kills, int deaths, bool untouchable)
        {
            Game.ToMatch();
            Game.Local.kills = kills;
            Game.Local.deaths = deaths;
            Game.Do("press H");
            Game.Until(() => Game.Printed.Contains("Achievement granted!"), 10, "a grant");
            Loop.Run(0.5f);
            Assert.Contains("text AchievementName: " + (untouchable ? "Untouchable I" : "Hat trick"), Game.Screen());
            // Three kills with no deaths grant both the hat-trick and the untouchable achievement
            // (two sounds, the later one shown). A single death leaves only the hat trick.
            Assert.Equal(untouchable ? 2 : 1, Count("[sound] AchievementGranted"));
        }

        [Theory]
        [InlineData("ricochetedContact", "Ricochet")]
        [InlineData("shitContact", "Shit buddy")]
        [InlineData("hidingContact", "Camping out")]
        public void Listener_KillKinds_GrantTheirAchievement(string contactKind, string achievement)
        {
            Game.ToMatch();
            var bot = Game.FindAll<PlayerManager>().First(p => p.isBot);
            var contact = bot.playerCollisionHandler;
            contact.LastPlayerContact = Game.Local;
            // Sets the public bool field named by contactKind on the bot's collision handler, with
            // the local player as last contact, so the kill counts as that kind.
            typeof(PlayerCollisionHandler).GetField(contactKind).SetValue(contact, true);
            bot.Kill();
            Loop.Run(1f);
            Assert.Contains($"text AchievementName: {achievement}", Game.Screen());
            Assert.Equal(1, Count("[sound] AchievementGranted"));
        }

        [Fact]
        public void Listener_LeverNeedsSixHits_BushThirtySeconds()
        {
            Game.ToMatch(MatchMaker.GameMode.DeathMatch);
            var listener = PlayerAchievementListener.Instance;
            // Five hits grant nothing; the sixth grants the lever achievement.
            for (int i = 0; i < 5; i++) listener.IncrementLeverHitCount();
            Assert.DoesNotContain("AchievementGranted", Game.Printed);
            listener.IncrementLeverHitCount();
            Loop.Run(0.5f);
            Assert.Contains("text AchievementName: Today at the railroads...", Game.Screen());

            // Bots are removed before the bush part, presumably so that no kill-based grant adds
            // to the sound count.
            foreach (var bot in Game.FindAll<PlayerManager>().Where(p => p.isBot)) UnityEngine.Object.Destroy(bot.gameObject);
            // An 8 by 4 by 8 box is placed at the local player's position with a Bush component.
            // The shake curve is flat and Leaves is empty so the bush needs no other setup.
            var bush = Build.Box("TestBush", null, Game.Local.transform.position, new Vector3(8, 4, 8), Vector3.up, true).AddComponent<Bush>();
            bush.shakeCurve = Build.Curve(0, 0, 1, 0);
            bush.Leaves = new GameObject[0];
            Game.Do("hold A 29");
            Assert.True(Game.Local.InBush);
            // After 29 units of holding the player is in the bush, and the only grant so far is
            // the lever's.
            Assert.Equal(1, Count("[sound] AchievementGranted"));
            Game.Do("hold A 2");
            // Two more units make 31 in total, past the thirty in the test name, so the bush
            // achievement is shown.
            Assert.Contains("text AchievementName: Getting lost", Game.Screen());
        }

        static PlayfabItemMapper MenuWithChestContents()
        {
            Game.Start(true);
            Game.Until(() => PlayfabItemMapper.Instance != null, 20, "menu's item mapper");
            var mapper = PlayfabItemMapper.Instance;
            // Contents are added while the menu scene is still loading; the mapper must exist
            // first, hence the wait above.
            mapper.chestContents.Add(new ChestContent { id = "hat", prefab = Loop.BuildAsset(() => new GameObject("Hat")) });
            // The color template is a box whose own renderer receives the color.
            mapper.colorObject = Loop.BuildAsset(() =>
            {
                var item = Build.Box("ColorItem", null, Vector3.zero, Vector3.one).AddComponent<ColorItemController>();
                item.colorRenderer = item.GetComponent<Renderer>();
                return item.gameObject;
            });
            Game.Until(() => Game.Scene == "SmallMainMenu_quavitia", 20, "main menu");
            Loop.Run(1f);
            return mapper;
        }

        [Fact]
        public void ChestContent_ColorIdGivesAColoredItem_UnknownIdNothing()
        {
            var mapper = MenuWithChestContents();
            ColorManager.indexedColors["red"] = Color.red;
            // "red" is not a registered chest id, but as an indexed color it yields a color item
            // tinted red. An id that is neither gives null.
            var item = mapper.GetChestContent("red");
            Assert.Equal(Color.red, item.GetComponent<ColorItemController>().colorRenderer.material.color);
            Assert.Null(mapper.GetChestContent("nothing"));
        }

        [Fact]
        public void Friends_ByDisplayName_AndOrderedByStatus()
        {
            Menu();
            OtherPlayer("Alice", 0);
            OtherPlayer("Bob", 0);
            OtherPlayer("Carol", 0);
            foreach (var name in new[] { "Alice", "Bob", "Carol" })
                Call(() => PF_FriendsData.AddFriend(PF_FriendsData.FriendIdType.DisplayName, name), PlayFabAPIMethods.GetFriendList);
            // Adding by display name reports no AddFriend, only the list reload that Call waits
            // for.
            Assert.DoesNotContain(got, g => g.m == PlayFabAPIMethods.AddFriend);
            PF_FriendsData.AddFriend(PF_FriendsData.FriendIdType.DisplayName, "Alice");
            Loop.Step();
            // Adding an existing friend again prints this error and leaves the count at 3.
            Assert.Contains("Users are already friends", Game.Printed);
            Assert.Equal(3, PF_FriendsData.FriendList.Count);
            int changes = 0;
            PF_FriendsData.onFriendStatusChanged += () => changes++;
            // The list keeps the order the friends were added in, so index 1 and 2 are the second
            // and third added.
            var bob = PF_FriendsData.FriendList[1];
            PF_FriendsData.SetFriendTagStatus(ref bob, "Playing");
            var carol = PF_FriendsData.FriendList[2];
            PF_FriendsData.SetFriendTagStatus(ref carol, "InLobby");
            // Playing comes before InLobby, which comes before the untouched Offline friend. Each
            // tag change raises the status event once, so changes is 2.
            Assert.Equal(new[] { "Bob", "Carol", "Alice" }, PF_FriendsData.GetFriendListOrderedByStatus().Select(f => f.TitleDisplayName));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void Utils_ParsingAndStagingBranches()
        {
            int[] parts = null;
            // The third argument replaces the default comma separator.
            Utils.UnpackStringToIntArray("7;8", ref parts, ';');
            Assert.Equal(new[] { 7, 8 }, parts);
            // An empty field between separators cannot be parsed and throws FormatException.
            Assert.Throws<FormatException>(() => Utils.UnpackStringToIntArray("1,,2", ref parts));
            // Longer names are cut to the length and shorter ones padded with spaces, as in "Ram
            // " above.
            Assert.Equal("Ramm", Utils.fixedLength("Rammer", 4));
            PF_PlayerData.playerNameTrailerSize = 4;
            // With a trailer size of 4, the last four characters are cut off as the trailer:
            // "Ram#0042" gives "Ram#" and "0042". A name of only three characters gives null.
            Assert.Equal("Ram#", Utils.GetPlayerName("Ram#0042"));
            Assert.Equal("0042", Utils.GetPlayerNameTrailer("Ram#0042"));
            Assert.Null(Utils.GetPlayerName("Ram"));
            // The size is static, so it is set back to 0, which leaves names whole as in Job44.
            PF_PlayerData.playerNameTrailerSize = 0;
            TMP_Text text = new GameObject("Rank").AddComponent<TextMeshProUGUI>();
            Utils.IntToTMPTextStaged(-2, ref text);
            // A negative value keeps its minus sign and turns red; zero is shown as "0" in grey.
            Assert.Equal(("-2", Color.red), (text.text, text.color));
            Utils.IntToTMPTextStaged(0, ref text);
            Assert.Equal(("0", Color.grey), (text.text, text.color));
        }
    }
}
