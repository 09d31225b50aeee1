/*
 * Tracks player statistics from backend callbacks and in-match events and turns them into one-time
 * achievement grants. On the first read-only user-data callback, LoadAchievementData marks
 * achievements the player already owns and wires only the unowned ones to shared
 * AchievementProperty objects. After that, HandleCallbackSuccess and UpdateStats push new values
 * into those properties. Each wired achievement checks its own condition when its property
 * updates, and the giver subscribes its GrantAchievement to the asset's OnAchievementAchieved
 * event. Loading the Lobby scene hooks up match statistics and special-event sources, and loading
 * the main-menu scene supplies the ModelSwitcher that gates collection counts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

[ExecuteInEditMode]
public class AchievementGiver : MonoBehaviour
{
    /// <summary>
    /// Display duration passed to RequestSmallAchievementView for each achievement granted through
    /// GrantAchievement.
    /// </summary>
    public float achievementDisplayTime = 4f;
    [Header("1")]
    public BoolAchievement nameChangeAchievement;
    [Header("2")]
    public IntAchievement totalKillerAchievement1;
    [Header("3")]
    public IntAchievement totalKillerAchievement2;
    [Header("4")]
    public IntAchievement totalKillerAchievement3;
    [Header("5")]
    public IntAchievement totalKillerAchievement4;
    [Header("6")]
    public IntAchievement totalKillerAchievement5;
    [Header("7")]
    public IntAchievement totalKillerAchievement6;
    [Header("8")]
    public IntAchievement killerAchievement1;
    [Header("9")]
    public IntAchievement killerAchievement2;
    [Header("10")]
    public IntAchievement looserAchievement1;
    [Header("11")]
    public IntIntAchievement matchKillerAchievement1;
    [Header("12")]
    public IntIntAchievement matchKillerAchievement2;
    [Header("13")]
    public IntIntAchievement matchKillerAchievement3;
    [Header("14")]
    [Space(10)]
    public SpecialAchievement ricochetAchievement;
    [Header("15")]
    public SpecialAchievement shitKillAchievement;
    [Header("16")]
    public SpecialAchievement hidingKillAchievement;
    [Header("17")]
    public DynamicIntAchievement faceCollectionAchievement;
    [Header("18")]
    public DynamicIntAchievement hornCollectionAchievement;
    [Header("19")]
    public DynamicIntAchievement materialCollectionAchievement;
    [Header("20")]
    public DynamicIntAchievement customizableObjectsCollectionAchievement;
    [Header("21")]
    public IntAchievement goldAchievement;
    [Header("22")]
    public SpecialAchievement riverEscapeAchievement;
    [Header("23")]
    public SpecialAchievement bushHidingAchievement;
    [Header("24")]
    public SpecialAchievement doubleOnIceAchievement;
    [Header("25")]
    public SpecialAchievement leverPressingAchievement;
    
    /// <summary>
    /// Shared value holders that several achievements may subscribe to at once.
    /// </summary>
    private AchievementProperty<bool> nameChangedProperty;
    private AchievementProperty<int> totalKillsProperty;
    private AchievementProperty<int> killsProperty;
    private AchievementProperty<int> deathsProperty;
    private AchievementProperty<int> goldProperty;
    private AchievementProperty<int> faceCountProperty;
    private AchievementProperty<int> hornCountProperty;
    private AchievementProperty<int> materialCountProperty;
    private AchievementProperty<int> skinCountProperty;
    private AchievementProperty<int> staminasProperty;
    private AchievementProperty<int> testoProperty;
    /// <summary>
    /// Stays false until LoadAchievementData finishes; until then every callback except the
    /// read-only GetUserData one is ignored.
    /// </summary>
    private bool hasLoadedData;
    private bool initializedRamPartsAchievements;
    /// <summary>
    /// Keyed by achievement asset name, where true means owned; built once in LoadAchievementData
    /// and updated by GrantAchievement.
    /// </summary>
    private Dictionary<string, bool> achievementOwnershipDictionary;
    /// <summary>
    /// Found when the main-menu scene loads; until then, collection counts are not pushed.
    /// </summary>
    private ModelSwitcher modelSwitcher;
    private void OnEnable()
    {
        // Both subscriptions are removed again in OnDisable, so a disabled giver reacts to neither
        // callbacks nor scene loads.
        PF_Bridge.OnPlayfabCallbackSuccess += HandleCallbackSuccess;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        PF_Bridge.OnPlayfabCallbackSuccess -= HandleCallbackSuccess;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        GenerateProperties();
    }

    /// <summary>
    /// Must run before LoadAchievementData wires achievements, because achievements keep the
    /// instance they subscribed to, and a later replacement would leave them listening to the old
    /// objects.
    /// </summary>
    public void GenerateProperties()
    {
        nameChangedProperty = new AchievementProperty<bool>();
        totalKillsProperty = new AchievementProperty<int>();
        killsProperty = new AchievementProperty<int>();
        deathsProperty = new AchievementProperty<int>();
        goldProperty = new AchievementProperty<int>();
        faceCountProperty = new AchievementProperty<int>();
        hornCountProperty = new AchievementProperty<int>();
        materialCountProperty = new AchievementProperty<int>();
        skinCountProperty = new AchievementProperty<int>();
    }

    /// <summary>
    /// Routes backend success callbacks by API method. The first read-only GetUserData call loads
    /// ownership and wiring and only then seeds the lifetime kill total, because achievements
    /// subscribe during wiring and would miss an earlier value. Later calls update the name flag,
    /// kills, collection counts or gold, depending on which method reported success.
    /// </summary>
    private void HandleCallbackSuccess(string details, PlayFabAPIMethods method, MessageDisplayStyle style)
    {

        if (!hasLoadedData)
        {
            if (method == PlayFabAPIMethods.GetUserData && details == "readonly")
            {
                LoadAchievementData();
                // For example, with 120 stored kills, a tier set to greaterThan with
                // comparisonValue 100 passes 120 >= 100 right here, as soon as the data arrives.
                totalKillsProperty.SetValue(PF_PlayerData.playerDisplayData.Kills);
            }
        }
        else
        {
            switch (method)
            {
                case PlayFabAPIMethods.GetAccountInfo:
                    // Any non-null player name counts as a change, so a BoolAchievement whose
                    // conditionValue is true passes.
                    nameChangedProperty.SetValue(PF_PlayerData.PlayerName != null);
                    break;
                case PlayFabAPIMethods.GetUserData:
                    // Other GetUserData detail values skip the kill update but still refresh the
                    // collection counts below.
                    if (details == "readonly")
                    {
                        totalKillsProperty.SetValue(PF_PlayerData.playerDisplayData.Kills);
                    }

                    if (modelSwitcher != null)
                    {
                        // Comparison totals are set before the counts, so the
                        // DynamicIntAchievement checks these updates trigger have a target;
                        // without one those checks do nothing.
                        if (!initializedRamPartsAchievements)
                        {
                            SetRamPartsCounts();
                        }
                        faceCountProperty.SetValue(PF_PlayerData.ownedFaces.Length);
                        hornCountProperty.SetValue(PF_PlayerData.ownedHorns.Length);
                        materialCountProperty.SetValue(PF_PlayerData.ownedMaterialSets.Length);
                        // Total owned parts, matched against the combined total from
                        // SetRamPartsCounts: for example, 3 material sets + 4 faces + 2 horns
                        // gives 9.
                        skinCountProperty.SetValue(PF_PlayerData.ownedMaterialSets.Length +
                                                   PF_PlayerData.ownedFaces.Length + PF_PlayerData.ownedHorns.Length);
                    }
                    break;
                case PlayFabAPIMethods.GetUserInventory:
                    // Gold achievement compares against the balance stored under the GO currency
                    // key.
                    goldProperty.SetValue(PF_PlayerData.virtualCurrency["GO"]);
                    break;
            }
        }
    }

    /// <summary>
    /// Gives each collection achievement the number of available parts as its target, so owning
    /// every face, horn or material set, or all of them together, meets it when greaterThan is set.
    /// </summary>
    private void SetRamPartsCounts()
    {
        int faceCount = ModelData.Faces.Face.modelPartElements.Count;
        int hornCount = ModelData.Horns.modelPartElements.Count;
        int materialSetCount = MaterialData.MaterialSets.Count;
        
        faceCollectionAchievement.SetComparisonValue(faceCount);
        hornCollectionAchievement.SetComparisonValue(hornCount);
        materialCollectionAchievement.SetComparisonValue(materialSetCount);
        customizableObjectsCollectionAchievement.SetComparisonValue(faceCount + hornCount + materialSetCount);
    }

    /// <summary>
    /// Lobby loads connect per-match stats and the special-event listeners, and each listener event
    /// calls its asset's GrantAchievement directly.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Lobby")
        {
            GameplayController.Instance.OnStatsUpdated += UpdateStats;
            PlayerAchievementListener.Instance.RicochetKillAchieved +=
                ricochetAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.ShitKillAchieved +=
                shitKillAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.HidingKillAchieved +=
                hidingKillAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.EscapedRiverWithLittleStaminaAchieved +=
                riverEscapeAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.StayingInBushAchieved +=
                bushHidingAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.DoubleKillOnIceAchieved +=
                doubleOnIceAchievement.GrantAchievement;
            PlayerAchievementListener.Instance.LeverHitCountAchieved +=
                leverPressingAchievement.GrantAchievement;
        }

        // The main-menu load provides the ModelSwitcher that HandleCallbackSuccess needs before it
        // pushes collection counts.
        if (scene.name == "SmallMainMenu_quavitia")
        {
            modelSwitcher = FindObjectOfType<ModelSwitcher>();
        }
    }

    private void UpdateStats(int kills, int deaths)
    {
        // Both values are in place before the first check, so kills are never tested against the
        // previous match's deaths.
        deathsProperty.value = deaths;
        killsProperty.SetValue(kills);
        deathsProperty.SetValue(deaths);
    }

    /// <summary>
    /// Every achievement starts unowned, and each name found in the player's owned list flips to
    /// true; unknown names are ignored. Asset names must be unique, because the collection
    /// initializer throws on a duplicate key.
    /// </summary>
    private void LoadAchievementData()
    {
        achievementOwnershipDictionary = new Dictionary<string, bool>
        {
            {nameChangeAchievement.name, false},
            {totalKillerAchievement1.name, false},
            {totalKillerAchievement2.name, false},
            {totalKillerAchievement3.name, false},
            {totalKillerAchievement4.name, false},
            {totalKillerAchievement5.name, false},
            {totalKillerAchievement6.name, false},
            {killerAchievement1.name, false},
            {killerAchievement2.name, false},
            {looserAchievement1.name, false},
            {matchKillerAchievement1.name, false},
            {matchKillerAchievement2.name, false},
            {matchKillerAchievement3.name, false},
            {ricochetAchievement.name, false},
            {shitKillAchievement.name, false},
            {hidingKillAchievement.name, false},
            {faceCollectionAchievement.name, false},
            {hornCollectionAchievement.name, false},
            {materialCollectionAchievement.name, false},
            {customizableObjectsCollectionAchievement.name, false},
            {goldAchievement.name, false},
            {riverEscapeAchievement.name, false},
            {bushHidingAchievement.name, false},
            {doubleOnIceAchievement.name, false},
            {leverPressingAchievement.name, false},
        };
        
        foreach (string achievementName in PF_PlayerData.ownedAchievements)
        {
            if (achievementOwnershipDictionary.ContainsKey(achievementName))
            {
                achievementOwnershipDictionary[achievementName] = true;
            }
        }

        AddPropertiesToAchievements();
        
        // Set last, so HandleCallbackSuccess switches to its update branch only after all wiring
        // has finished.
        hasLoadedData = true;
    }

    /// <summary>
    /// Wires only unowned achievements. Owned ones get no property and no handler here, so they are
    /// never checked or granted again. Special achievements have no property and only get the
    /// handler.
    /// </summary>
    public void AddPropertiesToAchievements()
    {
        if (!achievementOwnershipDictionary[nameChangeAchievement.name])
        {
            nameChangeAchievement.SetProperty(nameChangedProperty);
            nameChangeAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement1.name])
        {
            totalKillerAchievement1.SetProperty(totalKillsProperty);
            totalKillerAchievement1.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement2.name])
        {
            totalKillerAchievement2.SetProperty(totalKillsProperty);
            totalKillerAchievement2.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement3.name])
        {
            totalKillerAchievement3.SetProperty(totalKillsProperty);
            totalKillerAchievement3.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement4.name])
        {
            totalKillerAchievement4.SetProperty(totalKillsProperty);
            totalKillerAchievement4.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement5.name])
        {
            totalKillerAchievement5.SetProperty(totalKillsProperty);
            totalKillerAchievement5.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[totalKillerAchievement6.name])
        {
            totalKillerAchievement6.SetProperty(totalKillsProperty);
            totalKillerAchievement6.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[killerAchievement1.name])
        {
            killerAchievement1.SetProperty(killsProperty);
            killerAchievement1.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[killerAchievement2.name])
        {
            killerAchievement2.SetProperty(killsProperty);
            killerAchievement2.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[looserAchievement1.name])
        {
            looserAchievement1.SetProperty(deathsProperty);
            looserAchievement1.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[matchKillerAchievement1.name])
        {
            // List order decides which condition reads which value: index 0 gets kills and index 1
            // gets deaths.
            matchKillerAchievement1.SetProperties(new List<AchievementProperty<int>>{killsProperty, deathsProperty});
            matchKillerAchievement1.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[matchKillerAchievement2.name])
        {
            matchKillerAchievement2.SetProperties(new List<AchievementProperty<int>>{killsProperty, deathsProperty});
            matchKillerAchievement2.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[matchKillerAchievement3.name])
        {
            matchKillerAchievement3.SetProperties(new List<AchievementProperty<int>>{killsProperty, deathsProperty});
            matchKillerAchievement3.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[ricochetAchievement.name])
        {
            ricochetAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[shitKillAchievement.name])
        {
            shitKillAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[hidingKillAchievement.name])
        {
            hidingKillAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[faceCollectionAchievement.name])
        {
            faceCollectionAchievement.SetProperty(faceCountProperty);
            faceCollectionAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[hornCollectionAchievement.name])
        {
            hornCollectionAchievement.SetProperty(hornCountProperty);
            hornCollectionAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[materialCollectionAchievement.name])
        {
            materialCollectionAchievement.SetProperty(materialCountProperty);
            materialCollectionAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[customizableObjectsCollectionAchievement.name])
        {
            // The combined skin count is compared with the total of faces, horns and material
            // sets.
            customizableObjectsCollectionAchievement.SetProperty(skinCountProperty);
            customizableObjectsCollectionAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[goldAchievement.name])
        {
            goldAchievement.SetProperty(goldProperty);
            goldAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[riverEscapeAchievement.name])
        {
            riverEscapeAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[bushHidingAchievement.name])
        {
            bushHidingAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[doubleOnIceAchievement.name])
        {
            doubleOnIceAchievement.OnAchievementAchieved += GrantAchievement;
        }
        if (!achievementOwnershipDictionary[leverPressingAchievement.name])
        {
            leverPressingAchievement.OnAchievementAchieved += GrantAchievement;
        }
    }

    /// <summary>
    /// Grants each name once: the ownership check, plus the flag set after the grant, stop repeated
    /// events from granting or showing the popup twice. Needs LoadAchievementData to have run and a
    /// name that is in the map, because the dictionary is indexed directly.
    /// </summary>
    public void GrantAchievement(string name, Sprite sprite, string description)
    {
        if (!achievementOwnershipDictionary[name])
        {
            PF_PlayerData.GrantAchievement(name);
            DialogCanvasController.Instance.RequestSmallAchievementView(name, sprite, description, achievementDisplayTime);
            AudioManager.Instance.Play("AchievementGranted", 1f);
            achievementOwnershipDictionary[name] = true;
        }
    }
}
