/*
 * Builds in code the objects of the launcher, main menu and lobby scenes, each builder handed to
 * Loop.RegisterScene with its scene name. Launcher creates the managers and wires their
 * references: clips for every sound name, the dialog prompts, the achievement assets and the intro
 * panel. Menu builds the menu canvas, the rewards panel with three chest slots, the experience bar
 * and a wandering ram on a floor. Lobby builds the gameplay root with its controller, chat, HUD,
 * kill feed and end-round screen; the HUD's prefabs are made through Loop.BuildAsset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandPattern;
using Photon.Pun;
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The flow's scenes: the launcher with the managers kept across loads, the main menu, and the lobby
    /// with the gameplay root (gameplay controller, HUD, end screen) kept across the maps.</summary>
    static partial class Scenes
    {
        // Every sound name the code plays; AudioManager throws on a missing one. Music is played under the scene's name.
        static readonly string[] Sounds = ("AchievementGranted BirdCrapping BrokenGlass ButtonClick CartRiding DebuffCollected EarthquakeFX " +
            "ExplosionFX GoldPick Gong IntroHit ItemPurchase LeverPull MatchEnded PowerUpCollected RamDash RamHit RamStep_1 RamStep_2 " +
            "StaminaCollected Tick TickGo TileDetachment Trapped TreeHit PvpHit DeathSound1 DeathSound2 DeathSound3 DeathSound4 " +
            "DesertMapIntro WinterMapIntro BlockMap1Intro DesertMap WinterMap BlockMap1 TutorialMap").Split(' ');

        /// <summary>
        /// Each scene name is tied to the builder that fills that scene; Program loads "Launcher"
        /// by name, so that entry's spelling must match.
        /// </summary>
        static void RegisterFlow()
        {
            Loop.RegisterScene("Launcher", Launcher);
            Loop.RegisterScene("SmallMainMenu_quavitia", Menu);
            Loop.RegisterScene("Lobby", Lobby);
        }

        static void Launcher()
        {
            // The achievement giver sits under the game controller; every other launcher object
            // sits at the scene root on its own GameObject.
            var game = Add<GameController>("GameController");
            // The Inspector's dev mode: RAM_DEV_MODE=1 turns it on (the dev info panel, R respawns, no tutorial).
            game.devModeEnabled = Environment.GetEnvironmentVariable("RAM_DEV_MODE") == "1";
            Achievements(Add<AchievementGiver>("AchievementGiver", game.transform));
            Dialogs();
            Add<SceneController>("SceneController");
            Add<AuthControl>("AuthControl");
            var matchMaker = Add<MatchMaker>("MatchMaker");
            // Because it is disabled on creation, the match maker's Start and Update do not run
            // until something enables it, while the mode below can still be set first.
            matchMaker.enabled = false;
            // No menu choice sets the mode: RAM_GAME_MODE (BotsOpen, BotsClosed, DeathMatch, RamRoyale) picks it.
            if (Enum.TryParse(Environment.GetEnvironmentVariable("RAM_GAME_MODE"), true, out MatchMaker.GameMode mode)) matchMaker.CurrentMode = mode;
            Add<AdvertisementController>("AdvertisementController");
            Audio(Add<AudioManager>("AudioManager"));

            // The intro: the ram runs at the camera, hits it and cracks the screen, then the logo drops in.
            Add<Camera>("IntroCamera").tag = "MainCamera";
            // The camera above is tagged MainCamera, the tag Camera.main looks up; it sits at the
            // origin with no rotation, looking down +z.
            var canvas = Add<Canvas>("IntroCanvas").transform;
            var intro = Ui("IntroPanel", canvas).AddComponent<IntroPanel>();
            // The logo waits out of sight above the 1080-high screen, the copyright out of sight to the left.
            intro.RampageLogo = (RectTransform)Image("Logo", intro.transform).transform;
            // A pivot y of -6 puts the pivot six image heights below the image's bottom edge, so
            // the image is drawn six of its own heights above its anchored point.
            intro.RampageLogo.pivot = new Vector2(0.5f, -6f);
            intro.Copyright = (RectTransform)Image("Copyright", intro.transform).transform;
            intro.Copyright.anchoredPosition = new Vector2(-1200f, 0f);
            intro.ScreenCrack = Image("ScreenCrack", intro.transform).gameObject;
            // The crack and the ram both start inactive, so neither is drawn until something
            // activates it.
            intro.ScreenCrack.SetActive(false);
            // The ram stands 2 units along +z from the origin, in front of the intro camera.
            intro.IntroRam = Add<Animator>("IntroRam", null, new Vector3(0, 0, 2)).gameObject;
            intro.IntroRam.SetActive(false);
            // The hit effect is loaded as an asset by name, not built here.
            intro.HitPrefab = Loop.LoadAsset("RamHitParticleSystem");
            // Added last, once the intro panel it is given is complete.
            Add<Launcher>("Launcher").introPanel = intro;
        }

        /// <summary>
        /// Fills the manager's solo, shared and music tables with one clip for every name in
        /// Sounds. The solo part gets the manager's GameObject as its holder; the shared and music
        /// parts each get their own AudioSource added to that GameObject.
        /// </summary>
        static void Audio(AudioManager audio)
        {
            // The clips are made once and reused, so all three tables hold the same clip object
            // for a given name.
            var clips = Sounds.Select(n => Clip(n)).ToList();
            foreach (var field in new[] { "soloSourceAudios", "sharedSourceAudios", "musicAudios" })
            {
                // Each part is reached by its field name through reflection, whether public or
                // not.
                object part = Get(audio, field);
                var sounds = (SerializableDictionaryBase<string, AudioClip>)Get(part, "sounds");
                foreach (var clip in clips) sounds[clip.name] = clip;
                if (field == "soloSourceAudios") Set(part, "audioHolder", audio.gameObject);
                else Set(part, "audioSource", audio.gameObject.AddComponent<AudioSource>());
            }
        }

        /// <summary>
        /// Builds the dialog canvas: an EventSystem, three prompts from Prompt, and the loading,
        /// overlapping and achievement popups, all built inactive and assigned to the
        /// DialogCanvasController's fields.
        /// </summary>
        static void Dialogs()
        {
            var canvas = Add<Canvas>("DialogCanvas");
            var t = canvas.transform;
            // Program builds its pointer events with EventSystem.current, which this object
            // provides.
            Go("EventSystem", t).AddComponent<EventSystem>();
            var d = canvas.gameObject.AddComponent<DialogCanvasController>();
            // Only the confirmation prompt gets a No button; the info and error prompts get a
            // single Ok button and a null noButton.
            d.confirmationPrompt = Prompt("Confirm", t, true);
            d.infoDialog = Prompt("Info", t, false);
            d.errorPrompt = Prompt("Error", t, false);
            d.loadingPrompt = Ui("Loading", t, false).AddComponent<PopupWindow>();
            // The loading popup holds just its text, with no title, buttons or background.
            Text("LoadingText", d.loadingPrompt.transform, "Loading...");
            var over = Ui("Overlapping", t, false).AddComponent<OverlappingPrompt>();
            over.text = Text("OverlappingText", over.transform);
            over.background = Ui("OverlappingBackground", over.transform);
            over.closeButton = Button("OverlappingClose", over.transform, "Close");
            d.overlapping = over;
            d.achievementView = Ui("Achievement", t, false).AddComponent<PopupWindow>();
            d.achievementName = Text("AchievementName", d.achievementView.transform);
            d.achievementDescription = Text("AchievementDescription", d.achievementView.transform);
            d.achievementImage = Image("AchievementImage", d.achievementView.transform);
        }

        /// <summary>
        /// Makes one inactive popup with a title, a message, a background and a yes button labelled
        /// OK. The yes button is named after the prompt plus Yes when there is a No button, and
        /// plus Ok otherwise: ConfirmYes and ConfirmNo, but InfoOk and ErrorOk. These are the names
        /// Program's click command matches.
        /// </summary>
        static DialogCanvasController.Prompt Prompt(string name, Transform parent, bool withNo)
        {
            var window = Ui(name, parent, false).AddComponent<PopupWindow>();
            var t = window.transform;
            return new DialogCanvasController.Prompt
            {
                window = window, title = Text(name + "Title", t), message = Text(name + "Message", t), background = Ui(name + "Background", t),
                yesButton = Button(name + (withNo ? "Yes" : "Ok"), t, "OK"), noButton = withNo ? Button(name + "No", t, "No") : null
            };
        }

        // The achievement assets with their conditions (names are what the account stores).
        static void Achievements(AchievementGiver g)
        {
            // Creates the asset in memory and sets the name and description that every helper
            // below shares.
            T A<T>(string name, string description) where T : Achievement
            {
                var a = ScriptableObject.CreateInstance<T>();
                a.name = name;
                a.description = description;
                return a;
            }
            // Turns on greaterThan and stores the threshold; Killer I, for example, compares
            // against 10.
            IntAchievement AtLeast(string name, string description, int value)
            {
                var a = A<IntAchievement>(name, description);
                a.greaterThan = true;
                a.comparisonValue = value;
                return a;
            }
            // Two conditions in this order: greaterThan with the kill count, then one left at its
            // defaults apart from comparisonValue 0, matching the description's "without dying".
            // The list goes in through Set, by field name.
            IntIntAchievement KillsNoDeaths(string name, int kills)
            {
                var a = A<IntIntAchievement>(name, $"{kills} kills in a match without dying");
                Set(a, "conditions", new List<Condition> { new Condition { greaterThan = true, comparisonValue = kills }, new Condition { comparisonValue = 0 } });
                return a;
            }
            // Only greaterThan is set here.
            DynamicIntAchievement All(string name, string description)
            {
                var a = A<DynamicIntAchievement>(name, description);
                a.greaterThan = true;
                return a;
            }
            // The only bool achievement, with conditionValue true.
            g.nameChangeAchievement = A<BoolAchievement>("Who am I", "Have a name");
            g.nameChangeAchievement.conditionValue = true;
            g.totalKillerAchievement1 = AtLeast("Killer I", "10 kills", 10);
            g.totalKillerAchievement2 = AtLeast("Killer II", "50 kills", 50);
            g.totalKillerAchievement3 = AtLeast("Killer III", "100 kills", 100);
            g.totalKillerAchievement4 = AtLeast("Killer IV", "250 kills", 250);
            g.totalKillerAchievement5 = AtLeast("Killer V", "500 kills", 500);
            g.totalKillerAchievement6 = AtLeast("Killer VI", "1000 kills", 1000);
            g.killerAchievement1 = AtLeast("Hat trick", "3 kills in a match", 3);
            g.killerAchievement2 = AtLeast("Killing spree", "5 kills in a match", 5);
            g.looserAchievement1 = AtLeast("Clumsy", "5 deaths in a match", 5);
            g.matchKillerAchievement1 = KillsNoDeaths("Untouchable I", 3);
            g.matchKillerAchievement2 = KillsNoDeaths("Untouchable II", 5);
            g.matchKillerAchievement3 = KillsNoDeaths("Untouchable III", 10);
            // Special achievements get only a name and a description here; no condition fields are
            // set.
            g.ricochetAchievement = A<SpecialAchievement>("Ricochet", "A kill off a bounce");
            g.shitKillAchievement = A<SpecialAchievement>("Shit buddy", "A kill on bird droppings");
            g.hidingKillAchievement = A<SpecialAchievement>("Camping out", "A kill from a bush");
            g.faceCollectionAchievement = All("Faces", "Own every face");
            g.hornCollectionAchievement = All("Horns", "Own every pair of horns");
            g.materialCollectionAchievement = All("Colours", "Own every material set");
            g.customizableObjectsCollectionAchievement = All("Collector", "Own every part");
            g.goldAchievement = AtLeast("Rich", "Have 1000 gold", 1000);
            g.riverEscapeAchievement = A<SpecialAchievement>("Far from home", "Escape the river with little stamina");
            g.bushHidingAchievement = A<SpecialAchievement>("Getting lost", "Stay 30 s in a bush");
            g.doubleOnIceAchievement = A<SpecialAchievement>("Perfect double!", "Two kills on ice");
            g.leverPressingAchievement = A<SpecialAchievement>("Today at the railroads...", "Pull the lever 6 times");
        }

        /// <summary>
        /// Builds the main menu: the canvas controller with its gold text and play button, the
        /// rewards panel, the experience bar, the controllers that use them, and a ram wandering on
        /// a floor. The menu controller is added after the canvas controller and bar exist, so both
        /// can be handed to it in one step.
        /// </summary>
        static void Menu()
        {
            var canvas = Add<Canvas>("MainCanvas");
            var panel = Ui("MenuPanel", canvas.transform).transform;
            var ui = canvas.gameObject.AddComponent<MainMenuCanvasController>();
            ui.mainCanvas = canvas;
            // The gold label is plain text; only GoldText is kept in a field.
            Text("GoldLabel", panel, "Gold");
            ui.goldText = Text("GoldText", panel);
            ui.playButton = Button("PlayButton", panel, "Play");
            var rewards = ui.rewardsPanel = Ui("RewardsPanel", canvas.transform).AddComponent<RewardsPanelController>();
            (rewards.filledChestSlot, rewards.emptyChestSlot) = (new Sprite { name = "chest" }, new Sprite { name = "empty" });
            // Three slots, ChestSlot1 to ChestSlot3, go into a list in that order, and each starts
            // on the empty sprite.
            rewards.chestSlots = Enumerable.Range(1, 3).Select(i => Image("ChestSlot" + i, rewards.transform)).ToList();
            rewards.chestSlots.ForEach(slot => slot.sprite = rewards.emptyChestSlot);
            // Clicking calls the rewards panel's InitiateChestOpening, but the button starts
            // non-interactable, so the screen listing shows it as (disabled).
            rewards.openChestButton = Button("OpenChestButton", rewards.transform, "Open chest", rewards.InitiateChestOpening);
            rewards.openChestButton.interactable = false;
            var bar = Ui("ExperienceBar", canvas.transform).AddComponent<ExperienceBarController>();
            // The level label is a uGUI Text, not TextMeshPro, and no field holds it.
            Ui("Level", bar.transform).AddComponent<Text>();
            bar.displaySlider = Image("ExperienceFill", bar.transform);
            var menu = Add<MainMenuController>("MainMenuController");
            (menu.canvasController, menu.experienceBar) = (ui, bar);
            // The dev info panel's text is a uGUI Text on the menu canvas.
            Add<MainMenuDevInfoPanel>("DevInfoPanel").info = Ui("DevInfo", canvas.transform).AddComponent<Text>();
            Add<GlobalLobbyController>("GlobalLobbyController");
            Add<PlayfabItemMapper>("PlayfabItemMapper");

            // The wandering ram on a floor (the NavMesh stand-in walks on the tops of static colliders).
            Add<BoxCollider>("MenuFloor", null, new Vector3(0, -0.5f, 0)).size = new Vector3(30, 1, 30);
            // The ram starts at the origin, on the floor's top: the floor above is one unit thick
            // and centred at y -0.5, so it spans y -1 to 0, and x and z from -15 to 15.
            var ram = Go("MenuRam");
            ram.AddComponent<NavMeshAgent>();
            ram.AddComponent<ModelSwitcher>();
            // The animator sits on a child named Model under the ram, with a controller of two
            // states, idle and ram_run.
            Add<Animator>("Model", ram.transform).runtimeAnimatorController =
                new RuntimeAnimatorController().AddState("idle", 1f, "idle").AddState("ram_run", 0.6f, "running");
            // MainMenuAgent goes on last, after the NavMeshAgent, the ModelSwitcher and the Model
            // child it sits beside.
            ram.AddComponent<MainMenuAgent>();
        }

        /// <summary>The gameplay root, kept across the maps until the player leaves.</summary>
        static void Lobby()
        {
            // Everything below hangs under GameplayRoot, so keeping that one object keeps the
            // controller, the chat and the HUD together.
            var root = Go("GameplayRoot").transform;
            var gc = Go("GameplayController", root);
            // Each PhotonView is added before the component beside it, so it already exists when
            // that component's Awake runs during AddComponent.
            gc.AddComponent<PhotonView>();
            var gameplay = gc.AddComponent<GameplayController>();
            // Player and bot prefabs are loaded by name, while the HUD's prefabs below are built
            // in code through Loop.BuildAsset.
            gameplay.playerPrefab = Loop.LoadAsset("Player");
            gameplay.botPrefab = Loop.LoadAsset("Bot");
            var listener = Go("PlayerAchievementListener", root);
            listener.AddComponent<PhotonView>();
            listener.AddComponent<PlayerAchievementListener>();
            var chat = Go("RamChat", root).AddComponent<RamChat>();
            chat.MessageInputField = Ui("MessageInputField", chat.transform).AddComponent<InputField>();

            var canvas = Go("GameplayCanvas", root).AddComponent<Canvas>().transform;
            var hud = canvas.gameObject.AddComponent<GameplayCanvasController>();
            hud.lobby = Ui("Lobby", canvas).AddComponent<LobbyManager>();
            Text("LobbyTitle", hud.lobby.transform, "Players in the room");
            hud.lobby.playerListText = Text("PlayerList", hud.lobby.transform);
            hud.lobby.readyButton = Button("ReadyButton", hud.lobby.transform, "Ready");

            // The control panel holds the side buttons, the joystick and the climb button, so
            // switching it off hides them all.
            var controls = hud.controlPanel = Ui("Controls", canvas);
            // Builds an image with a label and a SideButton under the control panel; the two
            // results are not stored.
            SideButton Side(string name, string label)
            {
                var go = Ui(name, controls.transform);
                go.AddComponent<Image>();
                Text(name + "Label", go.transform, label);
                return go.AddComponent<SideButton>();
            }
            Side("LeftSideButton", "Left");
            Side("RightSideButton", "Right");
            // Program's stick command finds the joystick by the name LeftJoystickContainer, so the
            // name must not change.
            Ui("LeftJoystickContainer", controls.transform).AddComponent<VJoy>();
            Add<GUIManager>("GUIManager", canvas).ClimbButton = Button("ClimbButton", controls.transform, "Climb").gameObject;

            hud.timerText = Text("Timer", canvas);
            // timer and timerText point at the same object, once as a GameObject and once as its
            // text.
            hud.timer = hud.timerText.gameObject;
            hud.moneyPanel = Money("MoneyPanel", canvas);
            hud.manaBar = Ui("ManaBar", canvas).AddComponent<ManaBar>();
            hud.playerCanvasPrefab = Loop.BuildAsset(() =>
            {
                // The name tag is built with no parent, and its name text starts inactive.
                var tag = Ui("PlayerCanvas", null).AddComponent<PlayerCanvas>();
                tag.PlayerName = Text("PlayerName", tag.transform);
                tag.PlayerName.gameObject.SetActive(false);
                return tag.gameObject;
            });
            hud.playerCanvasContainer = Ui("NameTags", canvas);
            // Starts inactive; only the dash hint is kept in a field, and the turn hint is not.
            hud.tutorial = Ui("ControlsHint", canvas, false).AddComponent<Tutorial>();
            Text("TurnHint", hud.tutorial.transform, "Hold A or D to turn");
            hud.tutorial.dashHint = Text("DashHint", hud.tutorial.transform, "Hold W to charge a dash, let go to ram").gameObject;
            // The leaderboard: "StatsButton" in deathmatch rooms only (GameplayController hides it otherwise), "showStatsButton"
            // everywhere but the tutorial (which hides it by name).
            hud.statsButton = Button("StatsButton", canvas, "Scores", hud.ShowStats).gameObject;
            // Not stored in a field, so it is reached only by its name.
            Button("showStatsButton", canvas, "Leaderboard", hud.ShowStats);
            // Built after the HUD controller exists, since its close button calls the HUD's
            // HideStats.
            hud.stats = Leaderboard(canvas, hud);
            hud.bottomUI = Ui("BottomUI", canvas);
            Text("BottomText", hud.bottomUI.transform, "Escape: leave the game");
            hud.helloText = Text("HelloText", canvas, "Knock the other rams off the floor!").gameObject;
            hud.helloText.SetActive(false);
            hud.endRoundUI = EndRound(canvas);

            // The kill feed's prefab and the entry's fields are all set with Set, by field name,
            // whether public or not.
            var feed = Ui("KillsPanel", canvas).AddComponent<KillsPanelControler>();
            Set(feed, "KillLogEntryPrefab", Loop.BuildAsset(() =>
            {
                var entry = Ui("KillLogEntry", null).AddComponent<KillLogEntry>();
                ((RectTransform)entry.transform).sizeDelta = new Vector2(300, 40);
                Set(entry, "KillerName", Text("KillFeedKiller", entry.transform));
                Set(entry, "VictimName", Text("KillFeedVictim", entry.transform));
                Set(entry, "KillImage", Image("KillImage", entry.transform));
                // The entry's own sprite table is read and added to, not replaced, and gains the
                // keys normal and self.
                var images = (SerializableDictionaryBase<string, Sprite>)Get(entry, "KillImages");
                images["normal"] = new Sprite { name = "normal" };
                images["self"] = new Sprite { name = "self" };
                return entry.gameObject;
            }));
            var powerUp = Ui("PowerUpTimer", canvas, false);
            powerUp.AddComponent<Slider>();
            powerUp.AddComponent<PowerUpTimer>();
            var angry = Ui("AngryMask", canvas).AddComponent<AngryGUIMaskController>();
            angry.mask = Image("AngryMaskImage", angry.transform);
            // Red at alpha 0, so the mask is fully transparent; it is also inactive.
            angry.mask.color = new Color(1, 0, 0, 0);
            angry.mask.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds a gold label and a value text; both the HUD's money panel and the end screen's
        /// round gold use it.
        /// </summary>
        static MoneyPanel Money(string name, Transform parent)
        {
            var money = Ui(name, parent).AddComponent<MoneyPanel>();
            Text(name + "Label", money.transform, "Gold");
            money.moneyText = Text(name + "Text", money.transform);
            return money;
        }

        /// <summary>The end-round screen: its window pops in with the top three, the round's gold and the countdown; the
        /// watch-ad button (tagged "Button") pops in on its own.</summary>
        static EndRoundUI EndRound(Transform canvas)
        {
            var go = Ui("EndRoundUI", canvas);
            go.AddComponent<PopupWindowController>();
            var end = go.AddComponent<EndRoundUI>();
            var window = Ui("EndRoundWindow", go.transform);
            window.AddComponent<PopupWindow>();
            var w = window.transform;
            Text("EndRoundTitle", w, "Round over");
            // Three entries, Place1 to Place3, in array order, each with a name text under it.
            end.leaderboardEntries = Enumerable.Range(1, 3).Select(i =>
            {
                var entry = Ui("Place" + i, w).AddComponent<EndRoundLeaderboardEntry>();
                Text("Place" + i + "Name", entry.transform);
                return entry;
            }).ToArray();
            end.moneyPanel = Money("RoundGold", w);
            end.scorePanel = Ui("ScorePanel", w).AddComponent<EndroundScorePanel>();
            end.scorePanel.scoreText = Text("RankPoints", end.scorePanel.transform);
            end.scorePanel.changeText = Text("RankPointsChange", end.scorePanel.transform);
            // RankChange holds the rank change text, and RanksHolder keeps the holder itself.
            end.RanksHolder = Ui("RankChange", w);
            end.rankChangeText = Text("RankChangeText", end.RanksHolder.transform);
            Text("NextMapLabel", w, "Next map in");
            end.timerText = Text("NextMapTimer", w);
            // Parented to the end-round object rather than the window, with its own PopupWindow;
            // it starts inactive.
            end.watchAdButton = Button("WatchAdButton", go.transform, "Watch an ad: double gold");
            end.watchAdButton.gameObject.AddComponent<PopupWindow>();
            end.watchAdButton.tag = "Button";
            end.watchAdButton.gameObject.SetActive(false);
            return end;
        }

        /// <summary>The leaderboard opened by the stats button (rank points, rows around the player).</summary>
        static LeaderboardPanelController Leaderboard(Transform canvas, GameplayCanvasController hud)
        {
            // The board starts inactive.
            var board = Ui("Stats", canvas, false).AddComponent<LeaderboardPanelController>();
            var t = board.transform;
            Text("StatsTitle", t, "Leaderboard");
            Text("OwnRankLabel", t, "Your rank");
            board.ownRankText = Text("OwnRank", t);
            board.scrollRect = Ui("Scroll", t).AddComponent<ScrollRect>();
            // Rows serves as the scroll content, contentsTransform and leaderboardPanel at once.
            board.contentsTransform = (RectTransform)Ui("Rows", board.scrollRect.transform).transform;
            board.scrollRect.content = board.contentsTransform;
            board.leaderboardPanel = board.contentsTransform.gameObject;
            board.leaderboardEntryImages = new[] { new Sprite { name = "row" } };
            board.leaderboardEntryPrefab = Loop.BuildAsset(() =>
            {
                // Each row is an image carrying a LeaderboardEntry, whose name and points texts
                // are set by field name.
                var row = Image("LeaderboardRow", null).gameObject;
                var entry = row.AddComponent<LeaderboardEntry>();
                Set(entry, "positionAndNameHolder", Text("RowName", row.transform));
                Set(entry, "rankPointsHolder", Text("RowPoints", row.transform));
                return row;
            });
            Button("CloseStatsButton", t, "Close", hud.HideStats);
            return board;
        }
    }
}
