/*
 * Loads title data and the store catalog from PlayFab into static caches that the rest of the game
 * reads. GetTitleData asks only for the "Prices" key, parses its JSON into a helper and flattens
 * it into serverPrices, keyed by item type, which GetPriceOfItem then queries. GetCatalogItems
 * replaces catalogItems with the "main" catalog, keyed by item id. Each load opens a loading
 * prompt before its request, reports success through PF_Bridge and sends errors to
 * PF_Bridge.PlayFabErrorCallback.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using PlayFab;
using UnityEngine;

public static class PF_GameData
{
    public static Dictionary<string, CatalogItem> catalogItems = new Dictionary<string, CatalogItem>();
    public static Dictionary<string, int> levelRamp = new Dictionary<string, int>();

    public static List<ServerColor> serverColors = new List<ServerColor>();
    /// <summary>
    /// Maps an item type to its price list. It is rebuilt on each title data load and stays empty
    /// before the first one, so every price lookup gives 0 until then.
    /// </summary>
    public static Dictionary<string, List<ServerPrice>> serverPrices = new Dictionary<string, List<ServerPrice>>();
    
    public static string roomToJoin = string.Empty;

    public static void GetTitleData()
    {
        var keys = new List<string>()
        {
            "Prices"
        };
        var request = new GetTitleDataRequest()
        {
            Keys = keys
        };

        // The prompt is tagged GetTitleData_General, the same method id that the success handler
        // raises when it finishes.
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetTitleData_General);

        PlayFabClientAPI.GetTitleData(request, OnGetTitleDataSuccess, PF_Bridge.PlayFabErrorCallback);
    }

    /// <summary>
    /// Round-trips two sample colors through JsonUtility and logs the JSON and the parsed object;
    /// as a side effect it appends both samples to the shared serverColors list.
    /// </summary>
    static void SerializeTest()
    {
        serverColors.Add(new ServerColor() { hex = "#000000", name = "test", rarity = Rarity.Common });
        serverColors.Add(new ServerColor() { hex = "#000000", name = "test2", rarity = Rarity.Common });
        ServerColorsHelper helper = new ServerColorsHelper() { colors = serverColors };

        Debug.Log("parsing");
        string json = JsonUtility.ToJson(helper);

        Debug.Log(json);

        Debug.Log(JsonUtility.FromJson<ServerColorsHelper>(json));
    }

    static void OnGetTitleDataSuccess(GetTitleDataResult result)
    {
        ServerPricesHelper pricesHelper = new ServerPricesHelper();
        ExtractJsonTitleData<ServerPricesHelper>(result.Data, "Prices", ref pricesHelper);
        ExtractServerPrices(ref pricesHelper, ref serverPrices);
        PF_Bridge.RaiseCallbackSuccess("Title Data Loaded", PlayFabAPIMethods.GetTitleData_General, MessageDisplayStyle.none); 
    }

    static void ExtractJsonTitleData<T>(Dictionary<string, string> resultData, string titleKey, ref T output)
    {
        string jsonData;
        // A missing key is logged here; the indexer below then throws inside the try, so that case
        // is caught too and output keeps the value passed in.
        if (!resultData.TryGetValue(titleKey, out jsonData))
        {
            Debug.LogError("Failed to load titleData: " + titleKey);
        }

        try
        {
            output = JsonUtility.FromJson<T>(resultData[titleKey]);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load titleData: " + titleKey);
            Debug.LogException(e);
        }
    }

    public static void GetCatalogItems()
    {
        DialogCanvasController.Instance.RequestLoadingPrompt(PlayFabAPIMethods.GetCatalogItems);

        GetCatalogItemsRequest request = new GetCatalogItemsRequest()
        {
            CatalogVersion = "main"
        };

        PlayFabClientAPI.GetCatalogItems(request, result =>
        {
            // Clearing first drops items that are no longer in the catalog; because the indexer
            // assigns, a repeated ItemId keeps its last entry.
            catalogItems.Clear();

            foreach (CatalogItem item in result.Catalog)
            {
                catalogItems[item.ItemId] = item;
            }
            PF_Bridge.RaiseCallbackSuccess(string.Empty, PlayFabAPIMethods.GetCatalogItems, MessageDisplayStyle.none);
        },
        PF_Bridge.PlayFabErrorCallback);
    }

    static void ExtractServerPrices(ref ServerPricesHelper helper, ref Dictionary<string, List<ServerPrice>> prices)
    {
        if (prices.Count>0)
            prices.Clear();

        foreach (ServerPrices sp in helper.data)
        {
            // Add throws if the same type appears twice in the title data.
            prices.Add(sp.type, sp.prices);
        }
    }

    public static int GetPriceOfItem(string itemType, int id)
    {
        if (serverPrices.ContainsKey(itemType))
        {
            // An id with no price, like an unknown item type, gives 0.
            return serverPrices[itemType].Find(x => x.id == id)?.value ?? 0;
        }
        return 0;
    }
}
