/*
 * Checks the HUD, kill feed, leaderboard, menu chests, experience bar, small UI widgets, audio and
 * dialog canvases. Most checks read Game.Screen lines such as "text Name: value" or count printed
 * "[sound]" lines. Tests either enter a match or the menu through Game helpers, or build bare UI
 * objects with the Host.Build helpers and add the component under test. Time moves only through
 * Loop.Run, Loop.Step and Game.Do waits, so every timed assertion is a bound around those calls.
 * Leaderboard, chest and experience data are written through PlayFab client calls before the
 * screen is read.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Host.Build;

namespace Tests
{
    public class UiTests
    {
        /// <summary>
        /// Counts exact trimmed lines, which lets the audio tests prove how many times a sound
        /// started.
        /// </summary>
        static int Count(string line) => Game.Printed.Split('\n').Count(l => l.Trim() == line);

        /// <summary>
        /// Unlike a name match, this accepts any substring, so callers pass full prefixes such as
        /// "text OwnRank: 7".
        /// </summary>
        static bool Shows(string what) => Game.Screen().Contains(what);

        /// <summary>Other accounts "Ram1".."RamN" with 10, 20, ... rank points; the device's account signed in again.</summary>
        static void Accounts(int n)
        {
            for (int i = 1; i <= n; i++)
            {
                // The step after each login lets the session switch, so the name and the
                // RankPoints statistic are written to that new account.
                PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "other" + i, CreateAccount = true }, r => { }, e => { });
                Loop.Step();
                PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = "Ram" + i }, r => { }, e => { });
                var points = new StatisticUpdate { StatisticName = "RankPoints", Value = 10 * i };
                PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { points } }, r => { }, e => { });
                // This step lets both updates reach the current account before the next login
                // replaces it.
                Loop.Step();
            }
            // Logging back in as test-device restores the local user, who has no RankPoints here,
            // so with six other accounts it ranks 7th.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "test-device" }, r => { }, e => { });
            Loop.Step();
        }

        [Fact]
        public void Job29_Hud_TimerCountsUp_CoinsAddUp_NameTagsAndHelloShown()
        {
            Game.ToMatch(devMode: true);
            var hud = GameplayCanvasController.Instance;
            string screen = Game.Screen();
            Assert.Contains("text HelloText:", screen);
            // The bot's name tag is shown, but the local player's is not.
            Assert.Contains("text PlayerName: Rambot 1", screen);
            Assert.DoesNotContain("text PlayerName: " + Game.Local.name, screen);
            Assert.Contains("button LeftSideButton", screen);
            Assert.DoesNotContain("button ReadyButton", screen);

            string before = hud.timerText.text;
            // After two seconds and a C press, the timer shows a single-digit second and the money
            // panel reads 1.
            Game.Do("wait 2", "press C");
            Assert.Matches("^00:0[1-9]$", hud.timerText.text);
            Assert.NotEqual(before, hud.timerText.text);
            Assert.True(Shows("text MoneyPanelText: 1"));
            Game.Do("wait 5");
            // The hello text has gone five seconds later.
            Assert.False(Shows("text HelloText:"));
        }

        [Fact]
        public void Job30_KillFeed_NamesTheRamThatFell()
        {
            Game.ToMatch();
            // The test waits for the first kill log entry. The ram now marked dead must be named
            // in one of the texts whose object name starts with KillFeed.
            Game.Until(() => Game.Find<KillLogEntry>() != null, 30, "a ram falling");
            var dead = Game.FindAll<PlayerManager>().First(p => p.playerState == PlayerManager.PlayerState.isDead);
            Assert.Contains(dead.name, Game.FindAll<TMP_Text>().Where(t => t.name.StartsWith("KillFeed")).Select(t => t.text));
        }

        [Fact]
        public void Job31_Leaderboard_OpensOnTheUsersRank()
        {
            Game.ToMatch();
            Game.Do("click showStatsButton", "wait 1");
            Assert.True(Shows("text OwnRank: 1"));
            Assert.True(Shows("text RowName: 1. "));
            // The loading text has cleared within a second of opening.
            Assert.False(Shows("text LoadingText"));
            Game.Do("click CloseStatsButton", "wait 1");
            Assert.False(Shows("text OwnRank"));
        }

        [Fact]
        public void Job32_Menu_OwnedChestsOpenOneByOne_ExperienceBarFillsByTheLastMatchAndLevelsUp()
        {
            Game.Start(returning: true);
            // 500 GO buys two chests at 250 each, so the three slots show two chests and one empty
            // slot.
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "GO", Amount = 500 }, null, null);
            for (int i = 0; i < 2; i++)
                PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = "chest", VirtualCurrency = "GO", Price = 250 }, null, null);
            // Read-only data written before the menu loads starts the bar at 25 experience, with
            // 100 gained in the last match.
            ProgressTests.SetReadOnly("experienceOfCurrentLevel", "25");
            ProgressTests.SetReadOnly("experienceGainedLastMatch", "100");
            Game.Until(() => Game.Scene == "SmallMainMenu_quavitia", 20, "main menu");
            Loop.Run(1f);
            Assert.Contains("image ChestSlot1: chest\nimage ChestSlot2: chest\nimage ChestSlot3: empty", Game.Screen());
            // Each click opens the chest in the highest filled slot: slot 2 empties first, then
            // slot 1. The button is disabled once no chests remain.
            Game.Do("click OpenChestButton");
            Assert.Contains("image ChestSlot1: chest\nimage ChestSlot2: empty", Game.Screen());
            Game.Do("click OpenChestButton");
            Assert.Contains("image ChestSlot1: empty", Game.Screen());
            Assert.Contains("button OpenChestButton: Open chest (disabled)", Game.Screen());

            // 25 of 100 to start with, 100 more at 10 a second: past the end of the bar into the next level.
            var fill = Game.Find<ExperienceBarController>().displaySlider;
            Assert.InRange(fill.fillAmount, 0.3f, 0.4f);
            Loop.Run(8f);
            // The total of 125 ends 25 into the next level, so after the wrap the bar settles at
            // 0.25 and stays there.
            Assert.InRange(fill.fillAmount, 0.1f, 0.2f);
            Loop.Run(3f);
            Assert.Equal(0.25f, fill.fillAmount, 2);
            Loop.Run(2f);
            Assert.Equal(0.25f, fill.fillAmount, 2);
        }

        [Fact]
        public void Job33_ChargingADash_FadesInTheAngryMask_DrainsTheStaminaRing()
        {
            Game.ToMatch();
            var mask = Game.Find<AngryGUIMaskController>().mask;
            var ring = Game.Local.GetComponentInChildren<RadialStaminaIndicator>().GetComponent<Image>();
            Assert.False(mask.gameObject.activeSelf);
            // While W is held, a dash charges: within 1.2 seconds the mask is shown with alpha of
            // at least 0.2 and the ring is under 0.8 full. A second after release the mask is
            // hidden.
            Input.SetKey(KeyCode.W, true);
            Loop.Run(1.2f);
            Assert.True(mask.gameObject.activeSelf);
            Assert.InRange(mask.color.a, 0.2f, 1f);
            Assert.InRange(ring.fillAmount, 0f, 0.8f);
            Input.SetKey(KeyCode.W, false);
            Loop.Run(1f);
            Assert.False(mask.gameObject.activeSelf);
        }

        [Fact]
        public void Job34_Audio_ClickSound_MapIntro_MapMusic()
        {
            Game.ToMatch();
            string printed = Game.Printed;
            // ToMatch clicks PlayButton, so the click sound must directly follow that command's
            // line. The intro and music sounds are named after the map scene.
            Assert.Contains("> click PlayButton\n[sound] ButtonClick\n", printed);
            Assert.Contains("[sound] " + Game.Scene + "Intro\n", printed);
            Assert.Contains("[sound] " + Game.Scene + "\n", printed);
        }

        [Fact]
        public void Job35_Dialogs_ConfirmationAnswersTheCaller()
        {
            Game.ToMenu();
            var answers = new List<bool>();
            // Each answer is reported through answers.Add, and the Sure and Never labels replace
            // the button texts.
            DialogCanvasController.Instance.RequestConfirmationPrompt("Sell it?", "For 10 gold", answers.Add, true, "Sure", "Never");
            Game.Do("wait 0.5");
            Assert.True(Shows("text ConfirmTitle: Sell it?"));
            Assert.True(Shows("button ConfirmYes: Sure"));
            // The ConfirmYes click after No finds no prompt, so only false is recorded and the
            // title is gone.
            Game.Do("click ConfirmNo", "wait 0.5", "click ConfirmYes");
            Assert.Equal(new[] { false }, answers);
            Assert.False(Shows("ConfirmTitle"));

            DialogCanvasController.Instance.RequestConfirmationPrompt("Sell it?", "For 10 gold", answers.Add, true, "Sure", "Never");
            Game.Do("wait 0.5", "click ConfirmYes");
            // The second prompt's Yes is appended after the first answer.
            Assert.Equal(new[] { false, true }, answers);
        }

        [Theory]
        [InlineData(0.99f, "00:00")]
        [InlineData(75.4f, "01:15")]
        [InlineData(-3f, "00:00")]
        [InlineData(3600f, "60:00")]
        public void TimerString_WholeMinutesAndSeconds(float seconds, string shown)
        {
            Game.Start(true);
            // The time is shown as whole minutes and seconds with the fraction dropped. 75.4 gives
            // 01:15, 0.99 and negatives give 00:00, and an hour gives 60:00 without rolling into
            // hours.
            Assert.Equal(shown, GameController.Instance.FloatToTimeString(seconds));
        }

        [Fact]
        public void KillFeed_NewestOnTop_LocalNameStyled_SelfKillHasNoVictim_EntriesLiveSevenSeconds()
        {
            Game.ToMatch(MatchMaker.GameMode.BotsClosed, false);
            var feed = Game.Find<KillsPanelControler>();
            // Entries are found by their killer label; Single fails if two entries share a killer.
            KillLogEntry Entry(string killer) => Game.FindAll<KillLogEntry>().Single(e => Label(e, "KillFeedKiller").text == killer);
            TMP_Text Label(KillLogEntry e, string name) => e.transform.Find(name).GetComponent<TMP_Text>();
            float Y(KillLogEntry e) => ((RectTransform)e.transform).anchoredPosition.y;

            // When the local player is the victim, the victim label is bold and the killer label
            // is not.
            feed.AddKill(KillLogEntry.KillType.NORMAL, "Rambot 1", Game.Local.name);
            Loop.Run(1f);
            feed.AddKill(KillLogEntry.KillType.SELF, "Rambot 2");
            KillLogEntry first = Entry("Rambot 1"), second = Entry("Rambot 2");
            // The newer entry sits at y 0, and the older one is pushed down by 40.
            Assert.Equal((-40f, 0f), (Y(first), Y(second)));
            Assert.Equal(FontStyles.Bold, Label(first, "KillFeedVictim").fontStyle);
            Assert.NotEqual(FontStyles.Bold, Label(first, "KillFeedKiller").fontStyle);
            // A self kill leaves the victim text empty and uses the self sprite.
            Assert.Equal("", Label(second, "KillFeedVictim").text);
            Assert.Equal(("normal", "self"), (first.transform.Find("KillImage").GetComponent<Image>().sprite.name, second.transform.Find("KillImage").GetComponent<Image>().sprite.name));

            // The first entry is still alive 6.8 seconds after it was added and destroyed by 7.2.
            // Unity's null comparison reports destroyed objects as null.
            Loop.Run(5.8f);
            Assert.True(first != null);
            Loop.Run(0.4f);
            Assert.True(first == null);
            // The second entry, added a second later, has gone too by 8.7 seconds, so the feed is
            // empty.
            Loop.Run(1.5f);
            Assert.Empty(Game.FindAll<KillLogEntry>());
            feed.AddKill(KillLogEntry.KillType.NORMAL, "Rambot 1", "Rambot 2");
            feed.AddKill(KillLogEntry.KillType.NORMAL, "Rambot 2", "Rambot 1");
            // Two kills in the same frame still stack: the newest at 0, the older at -40.
            Assert.Equal((-40f, 0f), (Y(Entry("Rambot 1")), Y(Entry("Rambot 2"))));
        }

        [Fact]
        public void Leaderboard_RowsAroundTheUser_MoreAtEitherScrollEnd_LiveRowsCapped()
        {
            Game.ToMatch(MatchMaker.GameMode.BotsClosed, false);
            Accounts(6);
            var board = (LeaderboardPanelController)GameplayCanvasController.Instance.stats;
            // Capping live rows at 3 makes the window around rank 7 hold ranks 5 to 7.
            board.recordsInLeaderboardLimit = 3;
            string Rows() => string.Join(",", Game.FindAll<LeaderboardEntry>().Select(e => e.position).OrderBy(p => p));

            Game.Do("click showStatsButton", "wait 1");
            Assert.Equal("5,6,7", Rows());
            Assert.True(Shows("text OwnRank: 7"));
            // Ram1 has the fewest points of the other accounts, so its row reads "6. Ram1"
            // followed by #.
            Assert.True(Shows("text RowName: 6. Ram1 #"));

            // The rows' height, as the content's layout would give it.
            board.contentsTransform.sizeDelta = new Vector2(100, 600);
            // Scrolling to the top (1) loads upward: from 5–7 to 2–4, then to 1–3. Scrolling to
            // the bottom (0) loads 4–6, then 5–7, because 7 is the last rank. The cap drops rows
            // from the far end each time.
            foreach (var (end, rows) in new[] { (1f, "2,3,4"), (1f, "1,2,3"), (0f, "4,5,6"), (0f, "5,6,7") })
            {
                board.scrollRect.verticalNormalizedPosition = end;
                Game.Do("wait 1.2");
                Assert.Equal(rows, Rows());
            }
            // Past the last rank one request comes back empty, and no more are sent from there.
            int asked = 0;
            // Only successful GetPlayerLeaderboard callbacks are counted, starting with the list
            // already at its last rank, and at most one may arrive within four seconds.
            PF_Bridge.OnPlayfabCallbackSuccess += (d, m, s) => asked += m == PlayFabAPIMethods.GetPlayerLeaderboard ? 1 : 0;
            Game.Do("wait 4");
            Assert.InRange(asked, 0, 1);
        }

        [Fact]
        public void GoldPanel_EachCoinParticleAddsOneAndBumpsThePanel()
        {
            Game.ToMenu();
            var panel = Ui("GoldPanel", null);
            var gold = panel.AddComponent<GoldPanel>();
            gold.goldAmountText = Text("GoldAmount", panel.transform, "5");
            var hits = Ui("GoldCollider", panel.transform);
            hits.AddComponent<GoldUICollider>();
            // One step lets the new components start before any particle hits arrive.
            Loop.Step();

            // Each particle collision adds one to the text, taking 5 to 7, and scales the panel
            // above 1. The scale is back to exactly one within a second.
            hits.SendMessage("OnParticleCollision", hits);
            hits.SendMessage("OnParticleCollision", hits);
            Loop.Run(0.05f);
            Assert.Equal("7", gold.goldAmountText.text);
            Assert.True(panel.transform.localScale.x > 1f);
            Loop.Run(1f);
            Assert.Equal(Vector3.one, panel.transform.localScale);
        }

        [Fact]
        public void ExperienceBar_FillsFromTheLevelsProgress_WrapsAtLevelUp_EndsOnce()
        {
            Game.ToMenu();
            // With 80 experience the bar opens at 0.8, so a level holds 100 here.
            PF_PlayerData.playerDisplayData.CurrentLevelExperience = 80;
            var bar = Ui("ExperienceBar", null).AddComponent<ExperienceBarController>();
            bar.displaySlider = Image("Fill", bar.transform);
            var level = Ui("Level", bar.transform).AddComponent<Text>();
            int levelUps = 0, ends = 0;

            // At 10 points a second, the 20 points left in the level take 2 seconds, so the
            // level-up lands between 1.9 and 2.1. The other 10 points leave the bar at 0.1, and
            // the end callback fires once.
            bar.Activate(30, () => levelUps++, () => ends++);
            Assert.Equal(0.8f, bar.displaySlider.fillAmount, 3);
            Assert.Equal("1", level.text);
            Loop.Run(1.9f);
            Assert.Equal(0, levelUps);
            Loop.Run(0.2f);
            Assert.Equal(1, levelUps);
            Loop.Run(1.2f);
            Assert.Equal(0.1f, bar.displaySlider.fillAmount, 1);
            Loop.Run(1f);
            Assert.Equal((1, 1), (levelUps, ends));
        }

        [Fact]
        public void SmallUi_ShakerPulses_FontButtonAndToggle_ArrowsInPhase_BlindMaskGrowsAndShrinks()
        {
            Game.ToMatch(MatchMaker.GameMode.BotsClosed, false);
            var canvas = Ui("TestCanvas", null).transform;
            var shaken = Ui("Shaken", canvas).transform;
            shaken.gameObject.AddComponent<ButtonShaker>();
            // ButtonShaker's scale is 1.08 at about 0.82 seconds and back to 1 by 1.62.
            Loop.Run(0.82f);
            Assert.Equal(1.08f, shaken.localScale.x, 2);
            Loop.Run(0.8f);
            Assert.Equal(1f, shaken.localScale.x, 2);

            TMP_FontAsset regular = ScriptableObject.CreateInstance<TMP_FontAsset>(), other = ScriptableObject.CreateInstance<TMP_FontAsset>();
            var button = Ui("FontButton", canvas).AddComponent<ChangeFontButton>();
            button.text = Text("FontButtonLabel", button.transform);
            (button.activeFont, button.pressedFont) = (regular, other);
            var toggle = Ui("FontToggle", canvas).AddComponent<ChangeFontToggle>();
            toggle.text = Text("FontToggleLabel", toggle.transform);
            (toggle.activeFont, toggle.inactiveFont) = (regular, other);
            Loop.Step();
            // Pointer down switches the label to the pressed font, and pointer up restores the
            // active one.
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            Assert.Same(other, button.text.font);
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
            Assert.Same(regular, button.text.font);
            toggle.isOn = false;
            Assert.Same(regular, toggle.text.font);
            toggle.isOn = true;
            Assert.Same(other, toggle.text.font);

            Animator Arrow(string name)
            {
                var arrow = Ui(name, canvas).AddComponent<Animator>();
                arrow.runtimeAnimatorController = new RuntimeAnimatorController().AddState("Normal", 1f, null, ScriptableObject.CreateInstance<CustomizationArrowsEvents>());
                return arrow;
            }
            var mover = Ui("Arrows", canvas).AddComponent<ButtonMover>();
            (mover.leftButton, mover.rightButton) = (Arrow("LeftArrow"), Arrow("RightArrow"));
            // The left arrow is paused for half a second to put it out of phase. Two frames after
            // it resumes, both arrows are within 0.03 of the same normalized time.
            mover.leftButton.enabled = false;
            Loop.Run(0.5f);
            mover.leftButton.enabled = true;
            Loop.RunFrames(2);
            Assert.InRange(mover.leftButton.GetCurrentAnimatorStateInfo(0).normalizedTime - mover.rightButton.GetCurrentAnimatorStateInfo(0).normalizedTime, -0.03f, 0.03f);

            var blind = Game.Local.transform.Find("BlindMask").gameObject;
            blind.SetActive(true);
            // Twenty frames after activation, the mask's _ScaleX has grown to between 2.7 and 3.
            // After Disable, twenty more frames shrink it and deactivate the object.
            Loop.RunFrames(20);
            Assert.InRange(blind.GetComponent<Renderer>().material.GetFloat("_ScaleX"), 2.7f, 3f);
            blind.GetComponent<MaskController>().Disable();
            Loop.RunFrames(20);
            Assert.False(blind.activeSelf);
        }

        [Fact]
        public void Audio_SoloSoundsDoNotOverlap_ObjectSoundsDo_StoppedOnesPlayAgain_ClearForgets()
        {
            Game.ToMenu();
            var audio = AudioManager.Instance;
            audio.PlaySISO("Tick", 1f);
            // A solo sound that is already playing is not started again, so the second call prints
            // nothing.
            audio.PlaySISO("Tick", 1f);
            Assert.Equal(1, Count("[sound] Tick"));
            Loop.Run(1.1f);
            // Once the first has ended, the sound plays again. Clear forgets the playing one, so
            // an immediate replay also prints.
            audio.PlaySISO("Tick", 1f);
            audio.Clear();
            audio.PlaySISO("Tick", 1f);
            Assert.Equal(3, Count("[sound] Tick"));

            var ram = new GameObject("TestRam");
            // Sounds tied to an object overlap, each on its own AudioSource, with pitch varied
            // between 0.75 and 1.25.
            audio.PlaySISO("RamHit", 1f, ram);
            audio.PlaySISO("RamHit", 1f, ram);
            Assert.Equal(2, Count("[sound] RamHit"));
            Assert.All(ram.GetComponents<AudioSource>(), s => Assert.InRange(s.pitch, 0.75f, 1.25f));
            int dashes = Count("[sound] RamDash");
            audio.PlaySISO("RamDash", 1f, ram, true);
            // StopSISO is keyed by the object's name, and one step later the stopped sound can
            // start again.
            audio.StopSISO("RamDash", ram.name);
            Loop.Step();
            audio.PlaySISO("RamDash", 1f, ram, true);
            Assert.Equal(dashes + 2, Count("[sound] RamDash"));
            // A stoppable sound played again on the same object replaces the one still playing.
            audio.PlaySISO("RamDash", 1f, ram, true);
            Assert.Equal(dashes + 3, Count("[sound] RamDash"));
            // A numbered object sound that ended leaves a gap; the next one takes a free number and plays.
            audio.PlaySISO("RamHit", 1f, ram);
            audio.StopSISO("RamHit", ram.name + "1");
            Loop.Step();
            audio.PlaySISO("RamHit", 1f, ram);
            Assert.Equal(4, Count("[sound] RamHit"));
            Loop.Run(1.4f);
            // Sources are removed from the ram once they finish, and 1.4 seconds covers every one
            // added here.
            Assert.Empty(ram.GetComponents<AudioSource>());
        }

        [Fact]
        public void Audio_MusicOffPlaysSilently_UnknownMusicStopsIt_ClickSoundOnButtonsButSideButtons()
        {
            Game.ToMenu();
            var audio = AudioManager.Instance;
            GameController.Instance.gameSettings.IsMusicOn = false;
            // With music turned off, the track still plays, muted at volume 0.
            audio.PlayMusic("DesertMap", 0.7f);
            var music = audio.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "DesertMap");
            Assert.True(music.isPlaying);
            Assert.Equal(0f, music.volume);
            // An unknown name prints an error and stops the current track.
            audio.PlayMusic("NoSuchSong");
            Assert.Contains("There is no music audio called: NoSuchSong", Game.Printed);
            Assert.False(music.isPlaying);

            var kept = Ui("KeptButtons", null);
            // The buttons survive the scene load, so they can be clicked in the lobby.
            Object.DontDestroyOnLoad(kept);
            Button("TestSideButton", kept.transform, "Side");
            Button("TestButton", kept.transform, "Other");
            Game.Do("click PlayButton");
            Game.Until(() => GameplayController.Instance != null, 10, "lobby");
            int clicks = Count("[sound] ButtonClick");
            Game.Do("click TestSideButton", "click TestButton");
            // Of the two buttons, only TestButton adds a click sound; the side button plays none.
            Assert.Equal(clicks + 1, Count("[sound] ButtonClick"));
        }

        [Fact]
        public void Dialogs_InfoHidesAfterItsDelay_LoadingWaitsForEveryMethod_OverlappingWhileBusy()
        {
            Game.ToMenu();
            var dialogs = DialogCanvasController.Instance;
            dialogs.RequestInfoDialog("Everyone left!", "Leaving soon", false, true);
            // The dialog is hidden three seconds after the call: it is still shown at 2.5 seconds,
            // gone by 3.5, and never shows an InfoOk button.
            dialogs.HideInfoDialog(3);
            Game.Do("wait 2.5");
            Assert.True(Shows("text InfoTitle: Everyone left!"));
            Assert.False(Shows("button InfoOk"));
            Game.Do("wait 1");
            Assert.False(Shows("InfoTitle"));

            dialogs.RequestLoadingPrompt(PlayFabAPIMethods.GetUserData);
            dialogs.RequestLoadingPrompt(PlayFabAPIMethods.GetUserInventory);
            // The loading prompt stays until every requested method has answered. A success for
            // one method and an error for the other, matched by its endpoint, both count.
            PF_Bridge.RaiseCallbackSuccess("", PlayFabAPIMethods.GetUserData);
            Game.Do("wait 0.5");
            Assert.True(Shows("text LoadingText"));
            PF_Bridge.PlayFabErrorCallback(new PlayFabError { ApiEndpoint = "/Client/GetUserInventory", ErrorMessage = "down" });
            Game.Do("wait 0.5");
            Assert.False(Shows("text LoadingText"));

            bool busy = true;
            // The overlapping panel shows while the function returns true and hides within half a
            // second after it turns false.
            dialogs.overlapping.Show("Working", () => busy, true, false);
            Game.Do("wait 2");
            Assert.True(Shows("text OverlappingText: Working"));
            busy = false;
            Game.Do("wait 0.5");
            Assert.False(Shows("OverlappingText"));
        }
    }
}
