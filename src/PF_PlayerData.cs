/*
 * Keeps the signed-in player's PlayFab state in static fields and refreshes it through PlayFab
 * client API calls: account info, inventory and currencies, user and read-only data, statistics,
 * leaderboards, purchases and match rewards. Each public Get or Update method sends one request,
 * and its success callback overwrites the matching cache and then usually calls
 * PF_Bridge.RaiseCallbackSuccess with a PlayFabAPIMethods tag. Errors go either to
 * PF_Bridge.PlayFabErrorCallback or only to the log. Several callbacks start further requests:
 * purchases re-read inventory and read-only data, and statistic updates re-read all statistics.
 * The caller must set playFabID before any request that sends it, and GetUserLeaderboardPosition
 * also uses it to find the player's own row.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using System.Runtime.CompilerServices;

public static class PF_PlayerData
{
    /***
     * Server-based variables
     * **/

    //GENERAL DATA
    public static string playFabID; // unique PlayFabID
    /// <summary>
    /// Raw display name from the GetAccountInfo result. PlayerName and NameTrailer pass it through
    /// Utils helpers, while FullPlayerName returns it unchanged.
    /// </summary>
    static string playerName; // public username
    public static int playerNameTrailerSize = 0;

    //Getters
    public static string PlayerName { get { return Utils.GetPlayerName(playerName); } }
    public static string FullPlayerName { get { return playerName; } }
    public static string NameTrailer { get { return Utils.GetPlayerNameTrailer(playerName); } }

    //Login Data
    public static bool linkedWithFacebook;
    public static bool linkedWithGoogle;

    //Remote Monitored Stats
    public readonly static Dictionary<string, int> virtualCurrency = new Dictionary<string, int>();
    /// <summary>
    /// A struct held in a static field, so the methods below change it through this field; changing
    /// a copy held in a local variable leaves this value unchanged.
    /// </summary>
    public static PlayerDisplayData playerDisplayData = new PlayerDisplayData();
    /// <summary>
    /// Cleared and refilled on each GetUserInventory success; IsInInventory and GetOwnedChestCount
    /// read it.
    /// </summary>
    public readonly static List<ItemInstance> playerInventory = new List<ItemInstance>();
    /// <summary>
    /// Set from the FunctionResult of the getMatchRewards CloudScript in OnGrantExperienceSuccess.
    /// </summary>
    public static int experienceGrantedAtLastMatch = 0;

    //Account Statistics
    public readonly static Dictionary<string, int> playerStatistics = new Dictionary<string, int>();
    public readonly static Dictionary<int, LeaderboardDisplayStatisticsEntry> leaderboardDisplayStatistics 
        = new Dictionary<int, LeaderboardDisplayStatisticsEntry>();

    /// <summary>
    /// Holds the last page returned by GetLeaderboard, in server order.
    /// </summary>
    public readonly static List<PlayerLeaderboardEntry> leaderBoard = new List<PlayerLeaderboardEntry>();
    /// <summary>
    /// Filled only when a GetLeaderboardAroundPlayer result has more than one row.
    /// </summary>
    public readonly static List<PlayerLeaderboardEntry> leaderBoardAroundPlayer = new List<PlayerLeaderboardEntry>();

    //Stats Structs
    public struct PlayerDisplayDataEntry
    {
        public string DisplayString;
        public string EntryValue;

        public PlayerDisplayDataEntry(string displayString, string entryValue)
        {
            this.DisplayString = displayString;
            this.EntryValue = entryValue;
        }
    }

    /// <summary>
    /// Holds the player's combat, rank and experience figures. Enumerating it yields five label and
    /// value string pairs in a fixed order; the experience fields are not part of that enumeration.
    /// </summary>
    public struct PlayerDisplayData : IEnumerable<PlayerDisplayDataEntry>
    {
        public int Kills;
        public int Deaths;
        public int RankPoints;

        public int PreviousLeaderboardPosition;
        private int _CurrentLeaderboardPosition;
        // Positions start at 0 (first place), so whether there is an earlier one is kept apart.
        private bool _HasLeaderboardPosition;
        /// <summary>
        /// On the first assignment, PreviousLeaderboardPosition takes the new value, so no change
        /// is shown. Later assignments move the old current value into it. Example: set 5 gives
        /// previous 5 and current 5; set 3 gives previous 5 and current 3; set 3 again gives
        /// previous 3 and current 3.
        /// </summary>
        public int  CurrentLeaderboardPosition {
            get
            {
                return _CurrentLeaderboardPosition;
            }

            set
            {
                if (_HasLeaderboardPosition)
                {
                    PreviousLeaderboardPosition = _CurrentLeaderboardPosition;
                }
                else
                {
                    PreviousLeaderboardPosition = value;
                }

                _HasLeaderboardPosition = true;
                _CurrentLeaderboardPosition = value;
            }
        }

        public int PlayerLevel;

        public int TotalExperience;
        public int ExperienceNeededToLevelUp;
        public int CurrentLevelExperience;
        public int ExperienceGainedLastMatch;

        public float KDRatio;
        
        /// <summary>
        /// The argument order is kills, deaths, level, rankPoints, and OnGetUserStatisticsSuccess
        /// passes CurrentLevel third to match it.
        /// </summary>
        public void setStatistics(int kills, int deaths, int level, int rankPoints)
        {
            this.Kills = kills;
            this.Deaths = deaths;
            this.RankPoints = rankPoints;
            this.PlayerLevel = level;

            // Deaths are clamped to at least 1, so zero deaths cannot divide by zero. Example: 7
            // kills and 0 deaths give 7; 9 kills and 4 deaths give 2.25.
            this.KDRatio = (float) kills / (float) Mathf.Max(deaths, 1);
        }

        /// <summary>
        /// Called only from GetDisplayData, with values parsed from read-only user data.
        /// </summary>
        public void setData(int totalXP, int lastMatchXP, int levelUpXP, int currentLevelXP)
        {
            this.TotalExperience = totalXP;
            this.ExperienceGainedLastMatch = lastMatchXP;
            this.ExperienceNeededToLevelUp = levelUpXP;
            this.CurrentLevelExperience = currentLevelXP;
        }

        /// <summary>
        /// This is an iterator in a struct, so it works on a copy of the struct taken when
        /// GetEnumerator is called; later changes do not show in an enumeration already under way.
        /// The K/D value uses default float formatting.
        /// </summary>
        public IEnumerator<PlayerDisplayDataEntry> GetEnumerator()
        {
            yield return new PlayerDisplayDataEntry("Kills", this.Kills.ToString());
            yield return new PlayerDisplayDataEntry("Deaths", this.Deaths.ToString());
            yield return new PlayerDisplayDataEntry("K/D Ratio", this.KDRatio.ToString());
            yield return new PlayerDisplayDataEntry("Rank Points", this.RankPoints.ToString());
            yield return new PlayerDisplayDataEntry("Ranking Position", this.CurrentLeaderboardPosition.ToString());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public struct LeaderboardDisplayStatisticsEntry
    {
        public string playerName;
        public int rankPoints;

        public LeaderboardDisplayStatisticsEntry(string name, int pts)
        {
            this.playerName = name;
            this.rankPoints = pts;
        }
    }

    //Customization
    public static int[] ownedHorns;
    public static int[] ownedFaces;
    public static int[] ownedMaterialSets;

    /// <summary>
    /// Set from user data by GetLatestCustomizationConfig on every GetUserData success.
    /// </summary>
    public static int currentPaletteID;
    public static int currentHornsID;
    public static int currentFaceID;

    /// <summary>
    /// Replaced as a whole by splitting the comma-separated ownedColors record; it is never merged
    /// with earlier contents.
    /// </summary>
    public static List<string> ownedColors = new List<string>();
    /// <summary>
    /// Stays null until read-only data contains an ownedAchievements record.
    /// </summary>
    public static string[] ownedAchievements;


    /// <summary>
    /// The inventory and currency caches are both cleared before refilling, so items or currencies
    /// missing from the new result disappear locally. Purchases pass true, so a loading prompt is
    /// also requested.
    /// </summary>
    public static void GetUserInventory(bool withLoadingPrompt)
    {
        if (withLoadingPrompt)
        {
            DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetUserInventory);
        }

        PlayFabClientAPI.GetUserInventory(
            new GetUserInventoryRequest(),

            result =>
            {
                virtualCurrency.Clear();
                playerInventory.Clear();
                playerInventory.AddRange(result.Inventory);
                foreach (KeyValuePair<string, int> pair in result.VirtualCurrency)
                {
                    virtualCurrency.Add(pair.Key, pair.Value);
                }

                PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetUserInventory);
            }, PF_Bridge.PlayFabErrorCallback
        );
    }

    /// <summary>
    /// Sends the given keys to the server and only logs the outcome. It changes no local field, so
    /// a caller that needs a matching local value must set it separately, as UpdateTutorialProgress
    /// does.
    /// </summary>
    public static void SetUserData(Dictionary<string, string> data)
    {
        var request = new UpdateUserDataRequest();

        request.Data = data;

        PlayFabClientAPI.UpdateUserData(request, (result) =>
        {
            Debug.Log("Successfully updated user data");
        }, (error) =>
        {
            Debug.Log("Got error setting user data");
            Debug.Log(error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Deletes the named user data keys on the server, and the result is only logged.
    /// </summary>
    public static void RemoveUserData(List<string> records)
    {
        var request = new UpdateUserDataRequest();

        request.KeysToRemove = records;

        PlayFabClientAPI.UpdateUserData(request, (result) =>
        {
            Debug.Log("Successfully removed user data");
        }, (error) =>
        {
            Debug.Log("Got error removing user data");
            Debug.Log(error.GenerateErrorReport());
        });
    }

    /// <summary>
    /// Always requests a loading prompt. When the result has no Data, nothing is parsed and no
    /// success is raised.
    /// </summary>
    public static void GetUserData()
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetUserData);

        var request = new GetUserDataRequest();
        request.PlayFabId = playFabID;

        PlayFabClientAPI.GetUserData(
            request,

            result =>
            {
                if (result.Data == null)
                {
                    Debug.Log("No user data to get.");
                }
                else
                {
                    // Needs currentFaceId, currentHornsId and currentMaterialSetId, each holding
                    // an integer. A missing key or a non-numeric value throws here, so
                    // tutorialProgress is not read and no success is raised.
                    GetLatestCustomizationConfig(result.Data);

                    if (result.Data.ContainsKey("tutorialProgress"))
                    {
                        // If the value is not a number, TryParse writes 0 into tutorialProgress
                        // rather than leaving -1.
                        Int32.TryParse(result.Data["tutorialProgress"].Value, out PF_PlayerData.tutorialProgress);
                    }

                    // The "normal" argument tells this success apart from GetUserReadOnlyData,
                    // which raises the same GetUserData tag with "readonly".
                    PF_Bridge.RaiseCallbackSuccess("normal", PlayFabAPIMethods.GetUserData);
                }
            },
            error =>
            {
                Debug.LogError("Error getting user data:");
                PF_Bridge.PlayFabErrorCallback(error);
            }
        );
    }

    /// <summary>
    /// Requests no loading prompt, and an error is only logged, so no error callback is raised for
    /// this request.
    /// </summary>
    public static void GetUserReadOnlyData()
    {
        var request = new GetUserDataRequest();
        request.PlayFabId = playFabID;
        PlayFabClientAPI.GetUserReadOnlyData(
            request, 
            result =>
            {
                if (result.Data == null)
                {
                    Debug.Log("No readonly data to get.");
                }
                else
                {
                    // The order matters: display data first, then colors, then customizable
                    // objects, which raises the GetModelConfiguration success on its own, then
                    // achievements. The "readonly" success comes last.
                    GetDisplayData(result.Data);
                    GetOwnedColors(result.Data);
                    GetOwnedCustomizableObjects(result.Data);
                    GetOwnedAchievements(result.Data);

                    PF_Bridge.RaiseCallbackSuccess("readonly", PlayFabAPIMethods.GetUserData);
                }
            }, 
            error =>
            {
                Debug.Log("Error getting read-only user data:");
                Debug.Log(error.GenerateErrorReport());
            }
        );
    }

    static void GetLatestCustomizationConfig(Dictionary<string, UserDataRecord> Data)
    {
        currentFaceID = Int32.Parse(Data["currentFaceId"].Value);
        currentHornsID = Int32.Parse(Data["currentHornsId"].Value);
        currentPaletteID = Int32.Parse(Data["currentMaterialSetId"].Value);
    }

    /// <summary>
    /// Needs four experience keys with integer values. A missing key or a non-numeric value throws
    /// before any later step runs.
    /// </summary>
    static void GetDisplayData(Dictionary<string, UserDataRecord> Data)
    {
        playerDisplayData.setData(
            Int32.Parse(Data["totalExperience"].Value),
            Int32.Parse(Data["experienceGainedLastMatch"].Value),
            Int32.Parse(Data["experienceNeededToLevelUp"].Value),
            Int32.Parse(Data["experienceOfCurrentLevel"].Value)
        );
    }

    static void GetOwnedColors(Dictionary<string, UserDataRecord> Data)
    {
        if (Data.ContainsKey("ownedColors"))
        {
            // Example: "red,blue" gives ["red","blue"]. An empty string gives a list holding one
            // empty string.
            ownedColors = extractColors(Data["ownedColors"].Value);
        }
    }

    static List<string> extractColors(string colorsString)
    {
        return colorsString.Split(',').ToList();
    }

    /// <summary>
    /// Searches the cached ownedColors with an exact, case-sensitive string comparison.
    /// </summary>
    public static bool isColorOwnedByPlayer(string name)
    {
        for (int i = 0; i < ownedColors.Count; i++)
        {
            if (ownedColors[i] == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns without a request when the color is already owned or not in
    /// PF_GameData.serverColors. On success, inventory is re-read with a prompt and the color name
    /// is reported under the MakePurchase tag.
    /// </summary>
    public static void purchaseColor(string name)
    {
        if (!isColorAvailable(name))
        {
            return;
        }

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "purchaseColor",
            FunctionParameter = new {colorName = name},
            GeneratePlayStreamEvent = true,
        };

        PlayFabClientAPI.ExecuteCloudScript(request,
            (result) => 
            {
                GetUserInventory(true);
                PF_Bridge.RaiseCallbackSuccess(name, PlayFabAPIMethods.MakePurchase);
            }, 
            (error) => 
            {

            }, null
        );
    }

    /// <summary>
    /// Returns false for a color already owned, even if the server offers it. Otherwise it returns
    /// true only when a server color has exactly this name.
    /// </summary>
    static bool isColorAvailable(string name)
    {
        for(int i = 0; i < ownedColors.Count; i++)
        {
            if (ownedColors[i] == name)
            {
                return false;
            }
        }
        for(int i = 0; i < PF_GameData.serverColors.Count; i++)
        {
            if (PF_GameData.serverColors[i].name == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each owned array is replaced only when its key is present. The GetModelConfiguration success
    /// is raised even when none of the three keys exist.
    /// </summary>
    public static void GetOwnedCustomizableObjects(Dictionary<string, UserDataRecord> Data)
    {
        if(Data.ContainsKey("ownedHorns"))
        {
            GetOwnedHornModels(Data["ownedHorns"].Value);
        }
        if(Data.ContainsKey("ownedFaces"))
        {
            GetOwnedFaceModels(Data["ownedFaces"].Value);
        }
        if (Data.ContainsKey("ownedMaterialSets"))
        {
            GetOwnedMaterialSets(Data["ownedMaterialSets"].Value);
        }

        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetModelConfiguration);
    }

    /// <summary>
    /// The three helpers below differ only in the array they fill through ref.
    /// </summary>
    static void GetOwnedHornModels(string data)
    {
        Utils.UnpackStringToIntArray(data, ref ownedHorns);
    }
    static void GetOwnedFaceModels(string data)
    {
        Utils.UnpackStringToIntArray(data, ref ownedFaces);
    }
    static void GetOwnedMaterialSets(string data)
    {
        Utils.UnpackStringToIntArray(data, ref ownedMaterialSets);
    }

    public static void GetOwnedAchievements(Dictionary<string, UserDataRecord> Data)
    {
        if (Data.ContainsKey("ownedAchievements"))
        {
            // Example: "a,b" gives a two-element array; there is no trimming, so "a, b" keeps the
            // leading space in the second element.
            ownedAchievements = Data["ownedAchievements"].Value.Split(',');
        }
    }

    /// <summary>
    /// On success, read-only data is read again, so ownedAchievements picks up the new entry.
    /// Failures are only logged.
    /// </summary>
    public static void GrantAchievement(string achievementName)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "grantAchievement",
            FunctionParameter = new { playFabId = playFabID, achievementName = achievementName },
            GeneratePlayStreamEvent = true,
        };

        PlayFabClientAPI.ExecuteCloudScript(request,
            (result) => 
            {
                Debug.Log("Achievement granted!");
                GetUserReadOnlyData();
            },

            (error) =>
            {
                Debug.Log(error.ErrorMessage);
            }
        );
    }

    /// <summary>
    /// startPos is the zero-based leaderboard position to begin from, and numResults caps how many
    /// rows come back. Errors go to PF_Bridge.PlayFabErrorCallback.
    /// </summary>
    public static void GetLeaderboard(string statName, int numResults, int startPos = 0)
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetPlayerLeaderboard);

        var request = new GetLeaderboardRequest
        {
            StatisticName = statName,
            StartPosition = startPos,
            MaxResultsCount = numResults
        };
        PlayFabClientAPI.GetLeaderboard(request, OnGetLeaderboardSuccess, OnGetLeaderboardError);
    }

    private static void OnGetLeaderboardSuccess(GetLeaderboardResult result)
    {
        // Cleared first, so a short or empty page leaves no rows from an earlier request.
        leaderBoard.Clear();
        foreach (var statValue in result.Leaderboard)
        {
            leaderBoard.Add(statValue);
        }

        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetPlayerLeaderboard);
    }

    private static void OnGetLeaderboardError(PlayFabError error)
    {
        PF_Bridge.PlayFabErrorCallback(error);
    }

    /// <summary>
    /// With the default numResults of 1, the server returns only the player's own row. Larger
    /// values return rows around the player.
    /// </summary>
    public static void GetUserLeaderboardPosition(string statName, int numResults = 1)
    {
        var request = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = statName,
            MaxResultsCount = numResults
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, OnGetUserLeaderboardPositionSuccess, OnGetUserLeaderboardPositionError);
    }

    private static void OnGetUserLeaderboardPositionSuccess(GetLeaderboardAroundPlayerResult result)
    {
        // A single row is taken to be the player's own, and leaderBoardAroundPlayer is left
        // untouched.
        if(result.Leaderboard.Count == 1)
        {
            playerDisplayData.CurrentLeaderboardPosition = result.Leaderboard[0].Position;
            Debug.Log("Player Leaderboard position assigned.");
        }
        else if(result.Leaderboard.Count > 1)
        {
            leaderBoardAroundPlayer.Clear();
            foreach (var statValue in result.Leaderboard)
            {
                leaderBoardAroundPlayer.Add(statValue);
            }

            // Example: with numResults 5, up to five rows replace leaderBoardAroundPlayer, and the
            // row whose PlayFabId equals playFabID gives the position.
            playerDisplayData.CurrentLeaderboardPosition = result.Leaderboard.Find(x => x.PlayFabId == playFabID).Position;
            Debug.Log("leaderBoardAroundPlayer filled.");
        }
        else
        {
            Debug.LogWarning("There are no entries in Leaderboard!");
            // With no rows, it returns before the success call, so no completion is signalled for
            // this request.
            return;
        }

        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetLeaderboardAroundCharacter);
    }

    private static void OnGetUserLeaderboardPositionError(PlayFabError error)
    {
        Debug.LogError(error.ErrorMessage);
    }

    /// <summary>
    /// Sets playerName and the two link flags. A link flag is true whenever the account info
    /// includes that provider's block.
    /// </summary>
    public static void GetAccountInfo()
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetAccountInfo);

        GetAccountInfoRequest request = new GetAccountInfoRequest();

        PlayFabClientAPI.GetAccountInfo(request, (result) =>
        {
            playerName = result.AccountInfo.TitleInfo.DisplayName;

            linkedWithFacebook = result.AccountInfo.FacebookInfo != null;
            linkedWithGoogle = result.AccountInfo.GoogleInfo != null;

            Debug.Log(linkedWithFacebook + " " + linkedWithGoogle);

            PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetAccountInfo);
        },
        PF_Bridge.PlayFabErrorCallback);
    }

    public static void GetUserStatistics()
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetUserStatistics);

        var request = new GetPlayerStatisticsRequest();

        PlayFabClientAPI.GetPlayerStatistics(request, OnGetUserStatisticsSuccess, OnGetUserStatisticsError);
    }

    /// <summary>
    /// Clears the cache and rebuilds it from the server result, logging each statistic.
    /// </summary>
    private static void OnGetUserStatisticsSuccess(GetPlayerStatisticsResult result)
    {
        playerStatistics.Clear();
        foreach (var stat in result.Statistics)
        {
            Debug.Log(stat.StatisticName + ": " + stat.Value);

            playerStatistics.Add(stat.StatisticName, stat.Value);
        }

        // Needs Kills, Deaths, CurrentLevel and RankPoints in the result. If one is missing, the
        // indexer throws and no success is raised.
        playerDisplayData.setStatistics(playerStatistics["Kills"], playerStatistics["Deaths"], playerStatistics["CurrentLevel"], playerStatistics["RankPoints"]);

        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetUserStatistics);
    }

    private static void OnGetUserStatisticsError(PlayFabError error)
    {   
        PF_Bridge.PlayFabErrorCallback(error);
    }

    /// <summary>
    /// The values in updates are deltas that are added to the cached totals, and the new totals are
    /// sent. Example: Kills cached at 10 plus an update of 3 sends 13. A statistic not yet cached
    /// starts from 0, because TryGetValue yields default. The cache changes before the server
    /// answers and is not rolled back on error.
    /// </summary>
    public static void UpdateUserStatistics(Dictionary<string, int> updates)
    {
        UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest();

        request.Statistics = new List<StatisticUpdate>();
        foreach (var val in updates)
        {
            int currentVal;
            playerStatistics.TryGetValue(val.Key, out currentVal);

            playerStatistics[val.Key] = (currentVal + val.Value);

            request.Statistics.Add(new StatisticUpdate { StatisticName = val.Key, Value = playerStatistics[val.Key] });
        }

        PlayFabClientAPI.UpdatePlayerStatistics(request, OnUpdateUserStatisticsSuccess, OnUpdateUserStatisticsError);
    }

    private static void OnUpdateUserStatisticsSuccess(UpdatePlayerStatisticsResult result)
    {
        // refresh our entire list to make sure our information matches up with the server's
        // saves a few potentially unnecessary local calculations
        GetUserStatistics();

        // This success is raised right after the re-read is requested, so it arrives before
        // playerStatistics holds the server's values.
        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.UpdateUserStatistics);
    }

    private static void OnUpdateUserStatisticsError(PlayFabError error)
    {
        Debug.LogError(error.ErrorMessage);
    }

    /// <summary>
    /// Counts inventory instances whose ItemId is exactly "chest", one per instance.
    /// </summary>
    public static int GetOwnedChestCount()
    {
        int chestCount = 0;
        for (int i = 0; i < PF_PlayerData.playerInventory.Count; i++)
        {
            if (PF_PlayerData.playerInventory[i].ItemId == "chest")
            {
                chestCount++;
            }
        }
        
        return chestCount;
    }

    /// <summary>
    /// Returns without a request when any instance of the item is already owned. The price is read
    /// from the item's VirtualCurrencyPrices under the same currency key that is sent, and cast to
    /// int.
    /// </summary>
    public static void MakePurchase(CatalogItem Item)
    {
        if (IsInInventory(Item.ItemId))
        {
            return;
        }

        PurchaseItemRequest req = new PurchaseItemRequest();
        req.CatalogVersion = "main";
        req.ItemId = Item.ItemId;
        req.Price = (int)Item.VirtualCurrencyPrices["GO"];
        req.VirtualCurrency = "GO";

        PlayFabClientAPI.PurchaseItem(req, PurchaseSuccess, PurchaseFailure);
    }

    static void PurchaseSuccess(PurchaseItemResult result)
    {
        GetUserInventory(true);
        Debug.Log("Item bought!");
        // Reports the ItemId of the first granted item under the MakePurchase tag.
        PF_Bridge.RaiseCallbackSuccess(result.Items[0].ItemId, PlayFabAPIMethods.MakePurchase);
    }

    static void PurchaseFailure(PlayFabError error)
    {
        Debug.Log(error.ErrorMessage);
    }

    /// <summary>
    /// itemID is sent as a string. On success a sound plays, then inventory and read-only data are
    /// both re-read, so currencies and the owned horn, face and material-set arrays refresh.
    /// </summary>
    public static void PurchaseCustomizableObject(string objectTypeToBuy, int itemID)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "purchaseObject",
            FunctionParameter = new { playFabId = playFabID, objectType = objectTypeToBuy, itemId = itemID.ToString() },
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request,
            (result) => 
            {
                Debug.Log("Item bought!");

                // Play a sound.
                AudioManager.Instance.Play("ItemPurchase", 1f);

                GetUserInventory(true);
                GetUserReadOnlyData();
            }, 
            (error) => 
            {
                Debug.LogError(error.ErrorMessage);
            }
        );
    }

    /// <summary>
    /// Returns true when at least one inventory instance has this ItemId; it reads only the cache.
    /// </summary>
    public static bool IsInInventory(string item)
    {
        var foundItem = playerInventory.Find(o => o.ItemId == item);

        if(foundItem != null)
        {
            return true;
        }
        return false;
    }

    public static void AddCurrency(string symbol, int amount)
    {
        AddUserVirtualCurrencyRequest currReq = new AddUserVirtualCurrencyRequest
        {
            Amount = amount,
            VirtualCurrency = symbol
        };
        // The local balance changes only after the server confirms. A currency not yet cached is
        // added with the granted amount.
        PlayFabClientAPI.AddUserVirtualCurrency(currReq, (result) => {
            if (virtualCurrency.ContainsKey(symbol))
            {
                virtualCurrency[symbol] += amount;
            }
            else
            {
                virtualCurrency[symbol] = amount;
            }

            PF_Bridge.RaiseCallbackSuccess(amount.ToString(), PlayFabAPIMethods.AddUserVirtualCurrency);
        }, PF_Bridge.PlayFabErrorCallback);
	}

    /// <summary>
    /// Shows a loading prompt and asks the getMatchRewards CloudScript for this match's reward. The
    /// handler that receives the result stores it as experience.
    /// </summary>
    public static void CalculateMatchRewards(int position, int numParticipatingPlayers)
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetMatchRewards);

        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "getMatchRewards",
            FunctionParameter = new { inputPosition = position, numberOfPlayers = numParticipatingPlayers },
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request,
            OnGrantExperienceSuccess,
            PF_Bridge.PlayFabErrorCallback
        );
    }

    private static void OnGrantExperienceSuccess(ExecuteCloudScriptResult result)
    {
        // Convert.ToInt32 turns a null FunctionResult into 0. The value then reaches listeners
        // only through this field, because the success call passes an empty string.
        experienceGrantedAtLastMatch = Convert.ToInt32(result.FunctionResult);
        Debug.Log(experienceGrantedAtLastMatch);

        PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetMatchRewards);
    }

    /// <summary>
    /// Progress only moves forward. Example: at 2, finishing lesson 1 does nothing, while finishing
    /// lesson 4 sets 4 locally and writes "4" to user data.
    /// </summary>
    public static void UpdateTutorialProgress(int finishedLessonIndex)
    {
        if (tutorialProgress < finishedLessonIndex)
        {
            tutorialProgress = finishedLessonIndex;

            var data = new Dictionary<string, string>();
            data.Add("tutorialProgress", tutorialProgress.ToString());

            SetUserData(data);
        }
    }

    /// <summary>
    /// -1 means no lesson has been recorded yet; GetUserData overwrites it when the
    /// tutorialProgress record exists.
    /// </summary>
    public static int tutorialProgress = -1;
}
