/*
 * End-to-end tests that drive the whole game through UnityEngine.StandIn. Each test enters at
 * launch, the main menu or a match (Game.Start, Game.ToMenu, Game.ToMatch), then gives input as
 * Game.Do commands and advances simulated time with Loop.Run, Loop.Step or Game.Until. Results are
 * read from the screen text (Game.Screen), the log of printed lines such as "[sound] ..."
 * (Game.Printed), singletons like GameplayController.Instance, the Photon room and PlayFab. The
 * helpers at the top and bottom wrap PlayFab's callback API so a test can read or set account data
 * in a straight line. Because the singletons are static and shared, every test begins with one of
 * the entry calls rather than relying on state left by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using State = GameplayController.GameState;
using Mode = MatchMaker.GameMode;

namespace Tests
{
    public class FlowTests
    {
        /// <summary>
        /// Read afresh on every use, so tests can check that the controller is gone after leaving
        /// (Gc == null).
        /// </summary>
        static GameplayController Gc => GameplayController.Instance;
        /// <summary>
        /// Null entries are filtered out before isBot is read; the list is rebuilt on every read,
        /// in players-list order, so Bots[0] is whichever bot is first at that moment.
        /// </summary>
        static List<PlayerManager> Bots => Gc.gameModel.playersList.Where(p => p != null && p.isBot).ToList();
        static string Timer => GameplayCanvasController.Instance.timerText.text;
        /// <summary>
        /// The main menu is recognised only by its scene name.
        /// </summary>
        static bool Menu => Game.Scene == "SmallMainMenu_quavitia";

        /// <summary>
        /// Sends the inventory request and waits up to 1 s of simulated time for its callback to
        /// store the "GO" balance. -1 marks "no answer yet", so a real balance of 0 still ends the
        /// wait; with a null error callback a failure leaves -1 and the wait runs out under the
        /// label "inventory".
        /// </summary>
        static int Gold()
        {
            int gold = -1;
            PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => gold = r.VirtualCurrency["GO"], null);
            Game.Until(() => gold >= 0, 1, "inventory");
            return gold;
        }

        /// <summary>
        /// Same pattern as Gold, but a nullable marker lets any value, negative included, end the
        /// wait. First throws inside the callback when the player has no statistic of that name.
        /// </summary>
        static int Stat(string name)
        {
            int? value = null;
            PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(), r => value = r.Statistics.First(s => s.StatisticName == name).Value, null);
            Game.Until(() => value != null, 1, name);
            return value.Value;
        }

        /// <summary>
        /// Gathers every screen shown while waiting, not just the last, so a text that is replaced
        /// before the condition holds (such as a loading message) can still be asserted. The screen
        /// is appended before the condition is checked, so the frame that satisfies it is included.
        /// </summary>
        static string Seen(Func<bool> until, float seconds, string what)
        {
            string seen = "";
            Game.Until(() => { seen += Game.Screen(); return until(); }, seconds, what);
            return seen;
        }

        /// <summary>
        /// The first start creates an account and lands in the tutorial; the second, as a returning
        /// player, only loads data and goes to the menu with the tutorial flag off.
        /// </summary>
        [Fact]
        public void Job1_Launch_NewAccountToTutorial_ReturningPlayerToMenu()
        {
            Game.Start();
            string seen = Seen(() => Game.Scene == "TutorialMap", 20, "tutorial");
            Assert.Contains("Creating Account", seen);
            Assert.True(GameController.Instance.runTutorial);

            Game.Start(returning: true);
            seen = Seen(() => Menu, 20, "main menu");
            Assert.Contains("Getting Data", seen);
            Assert.DoesNotContain("Creating Account", seen);
            Assert.False(GameController.Instance.runTutorial);
        }

        [Fact]
        public void Job2_IntroSequence_RamHitsCracksScreenThenLogoDropsIn_ThenTheGameMovesOn()
        {
            Game.Start(returning: true);
            var intro = Game.Find<IntroPanel>();
            var (logo, copyright, crack) = (intro.RampageLogo.GetComponent<Image>(), intro.Copyright.GetComponent<Image>(), intro.ScreenCrack);
            // The crack turns on at the moment of impact, which must fall 1.7 to 1.9 s after start
            // with the ram at local z -8.24 (two decimals).
            Game.Until(() => crack.activeSelf, 3, "impact");
            Assert.InRange(Time.time, 1.7f, 1.9f);
            Assert.Equal(-8.24f, intro.IntroRam.transform.localPosition.z, 2);
            // The logo still waits out of sight above, the copyright to one side.
            Assert.True(intro.RampageLogo.pivot.y < -5f && intro.Copyright.anchoredPosition.x < -1000f);
            // The three sounds must be consecutive lines in exactly this order.
            Assert.Contains("[sound] RamDash\n[sound] IntroHit\n[sound] BrokenGlass", Game.Printed);
            // While the intro plays the loading text must not be on screen yet.
            Assert.DoesNotContain("Getting Data", Game.Screen());

            Game.Until(() => Game.Screen().Contains("Getting Data"), 6, "the game after the intro");
            Assert.InRange(Time.time, 6.1f, 6.4f);
            Assert.Equal(-3f, intro.IntroRam.transform.position.y, 2);
            Assert.Equal(0.5f, intro.RampageLogo.pivot.y, 2);
            Assert.Equal(0f, intro.Copyright.anchoredPosition.x, 1);
            Assert.Equal(0f, crack.GetComponent<Image>().color.a, 2);
            // Only 0.1 s is allowed here, so both logos must start fading right after the
            // handover.
            Game.Until(() => logo.color.a < 1 && copyright.color.a < 1, 0.1f, "the logos fading out");
            Game.Until(() => Menu, 5, "main menu");
        }

        [Fact]
        public void Job3_MainMenu_ShowsGold_RamWanders_PlayScalesOutToMatch()
        {
            Game.ToMenu();
            // A new account starts with 100 gold, the base the later gold checks count from (101,
            // 102, 103).
            Assert.Contains("text GoldText: 100", Game.Screen());
            var panel = GameObject.Find("MenuPanel").transform;
            Assert.Equal(1f, panel.localScale.x);
            var ram = GameObject.Find("MenuRam").transform;
            var from = ram.position;
            // Five simulated seconds must move the menu ram away from where it stood.
            Loop.Run(5);
            Assert.NotEqual(from, ram.position);

            // Half a second after the click the panel is mid-way through scaling out, strictly
            // between 0.01 and 0.99.
            Game.Do("click PlayButton", "wait 0.5");
            Assert.InRange(panel.localScale.x, 0.01f, 0.99f);
            Game.Until(() => Gc != null && Gc.gameState == State.InLobby, 10, "match lobby");
        }

        [Fact]
        public void Job4_Matchmaking_JoinsRoomOfTheModeWithItsProperties()
        {
            // With running: false the test stops in the match lobby, so the room is inspected as
            // matchmaking left it.
            var gc = Game.ToMatch(Mode.DeathMatch, running: false);
            var room = PhotonNetwork.CurrentRoom;
            // A deathmatch room takes four players, marks "dm" and "b" true, asks for two bots and
            // stores "mt" as a float; Assert.Equal on object values compares with Equals, so an
            // int 120 would not match 120f.
            Assert.Equal(4, room.MaxPlayers);
            Assert.Equal(true, room.CustomProperties["dm"]);
            Assert.Equal(true, room.CustomProperties["b"]);
            Assert.Equal(2, room.CustomProperties["numBots"]);
            Assert.Equal(120f, room.CustomProperties["mt"]);
            Assert.True(gc.isDeathmatch);
            Assert.Contains("button StatsButton", Game.Screen());
            // Bots arrive after the join, so their count is awaited rather than asserted at once.
            Game.Until(() => Bots.Count == 2, 5, "the mode's bots");
        }

        [Fact]
        public void Job5_MapAndLobby_LocalPlayerOnSpawnPoint_IntroSound_LobbyShown_TilesApart()
        {
            Game.ToMatch(Mode.BotsClosed, running: false);
            // The intro sound is named after the loaded scene, e.g. "[sound] DesertMapIntro".
            Assert.Contains(Game.Scene, new[] { "DesertMap", "WinterMap", "BlockMap1" });
            Assert.Contains($"[sound] {Game.Scene}Intro", Game.Printed);
            // The local player must be parented under a SpawnPoint and sit exactly on its
            // position.
            Game.Until(() => Game.Local.transform.parent?.GetComponent<SpawnPoint>() != null, 2, "local player on a spawn point");
            Assert.Equal(Game.Local.transform.parent.position, Game.Local.transform.position);
            string screen = Game.Screen();
            Assert.Contains("button ReadyButton", screen);
            Assert.Contains("text LobbyTitle", screen);
            var tiles = GameObject.FindGameObjectsWithTag("TerrainTile");
            // All terrain tiles but at most one start more than 20 units from the origin, spread
            // apart before they close in (Job 7).
            Assert.True(tiles.Count(t => t.transform.position.magnitude > 20) >= tiles.Length - 1);
        }

        [Fact]
        public void Job6_Bots_FillTheRoomToNumBots_NamedReadyOnSpawnPoints()
        {
            Game.ToMatch(Mode.BotsClosed, running: false);
            // BotsClosed fills the four-player room with three bots; after one more second they
            // are named from 1 in order, all ready and all on spawn points.
            Game.Until(() => Bots.Count == 3, 5, "three bots");
            Loop.Run(1);
            Assert.Equal(new[] { "Rambot 1", "Rambot 2", "Rambot 3" }, Bots.Select(b => b.name));
            Assert.All(Bots, b => Assert.True(b.readyToPlay));
            Assert.All(Bots, b => Assert.NotNull(b.transform.parent?.GetComponent<SpawnPoint>()));
        }

        [Fact]
        public void Job7_ReadyAndStart_AllReadyGongTilesCloseThenMatchRuns()
        {
            var gc = Game.ToMatch(Mode.BotsClosed, running: false);
            Game.Until(() => Bots.Count == 3, 5, "three bots");
            Loop.Run(2);
            Assert.Equal(State.InLobby, gc.gameState);
            // mark is the log length before the click, so later checks read only what was printed
            // after it.
            int mark = Game.Printed.Length;

            Game.Do("click ReadyButton");
            // With every bot already ready, the click alone moves the state to TerrainMovingClose
            // inside the same Do call, with no frame in between.
            Assert.Equal(State.TerrainMovingClose, gc.gameState);
            Assert.Contains("[sound] Gong", Game.Printed.Substring(mark));
            Game.Until(() => gc.gameState == State.GameRunning, 10, "match running");
            // By the time the match runs every tile has closed to within 0.01 of the origin.
            Assert.All(GameObject.FindGameObjectsWithTag("TerrainTile"), t => Assert.True(t.transform.position.magnitude < 0.01f));
            // The map's own music line, e.g. "[sound] DesertMap" followed by a newline; the
            // newline keeps the earlier "...Intro" line from matching.
            Assert.Contains($"[sound] {Game.Scene}" + Environment.NewLine, Game.Printed.Substring(mark));
            Loop.Run(0.5f);
            string screen = Game.Screen();
            // Half a second in, the timer still reads 00:00, the turn button shows and the ready
            // button is gone.
            Assert.Contains("text Timer: 00:00", screen);
            Assert.Contains("button LeftSideButton", screen);
            Assert.DoesNotContain("button ReadyButton", screen);
        }

        [Fact]
        public void Job8_RunningMatch_TimerCountsUp_CKeyGivesCoinInDevMode_HKeyEnds()
        {
            // No arguments: a running match with dev mode off.
            var gc = Game.ToMatch();
            Loop.Run(3);
            // The match timer counts up, three seconds reading 00:03.
            Assert.Equal("00:03", Timer);
            // Without dev mode C gives nothing; with it each press adds one coin to both the money
            // panel and the unsynced counter.
            Game.Do("press C");
            Assert.Contains("text MoneyPanelText: 0", Game.Screen());
            Assert.Equal(0, Coin.notSynchronizedAmount);
            GameController.Instance.devModeEnabled = true;
            Game.Do("press C");
            Assert.Contains("text MoneyPanelText: 1", Game.Screen());
            Assert.Equal(1, Coin.notSynchronizedAmount);
            // H ends the match inside the same Do call.
            Game.Do("press H");
            Assert.Equal(State.GameEnded, gc.gameState);
        }

        [Fact]
        public void Job9_MatchEnd_WinnerSpot_EndScreenCountdown_StatsUploaded_NextMap()
        {
            var gc = Game.ToMatch(devMode: true);
            // Kills set by hand must reach the PlayFab Kills statistic when the match ends.
            Game.Local.kills = 2;
            Game.Do("press H", "wait 1");
            Assert.Contains("[sound] MatchEnded", Game.Printed);
            // The local player is moved onto the TerrainManager's winner spot.
            Assert.Equal(Game.Find<TerrainManager>().winnerTransform.position, Game.Local.transform.position);
            string screen = Game.Screen();
            Assert.Contains("text EndRoundTitle: Round over", screen);
            // The next map is 10 s away, and with 0 round gold no watch-ad button is offered (Job
            // 10 shows it after a coin).
            Assert.Contains("text NextMapTimer: 10", screen);
            Assert.Contains("text RoundGoldText: 0", screen);
            Assert.DoesNotContain("WatchAdButton", screen);
            // All bots are removed within a second of the match ending.
            Game.Until(() => Bots.Count == 0, 1, "bots cleaned up");
            Assert.Equal(2, Stat("Kills"));

            string map = Game.Scene;
            // TickGo ends the countdown; 11 s covers the 10 shown plus slack.
            Game.Until(() => Game.Printed.Contains("[sound] TickGo"), 11, "countdown end");
            Game.Until(() => gc.gameState == State.InLobby, 5, "next map's lobby");
            // Kills start again from 0 on the next map.
            Assert.Equal(0, Game.Local.kills);
            // The next end screen counts this round's gold.
            Game.Until(() => gc.gameState == State.GameRunning, 30, "next match");
            // "wait 1" lets the end screen appear before it is read; two C presses show as 2, not
            // 2 plus anything from the previous round.
            Game.Do("press C", "press C", "press H", "wait 1");
            Assert.Contains("text RoundGoldText: 2", Game.Screen());
        }

        [Fact]
        public void Job10_WatchAd_DoublesTheRoundsCoins_ThenRejoins()
        {
            var gc = Game.ToMatch(devMode: true);
            // With no ad to show, the player rejoins with the round's coins as they were.
            UnityEngine.Advertisements.Advertisement.NoAdReady = true;
            Game.Do("press C", "press H");
            Game.Until(() => Game.Screen().Contains("button WatchAdButton"), 5, "watch-ad button");
            // The room name is kept to prove the rejoin lands in a different room.
            string room = PhotonNetwork.CurrentRoom.Name;
            Game.Do("click WatchAdButton");
            Game.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name != room && gc.gameState == State.InLobby, 10, "rejoined");
            Assert.DoesNotContain("You gained", Game.Screen());
            // Without an ad the coin is not doubled and stays in the unsynced counter.
            Assert.Equal(1, Coin.notSynchronizedAmount);

            UnityEngine.Advertisements.Advertisement.NoAdReady = false;
            Game.Until(() => gc.gameState == State.GameRunning, 30, "next match");
            Game.Do("press C", "press H");
            Game.Until(() => Game.Screen().Contains("button WatchAdButton"), 5, "watch-ad button");
            room = PhotonNetwork.CurrentRoom.Name;

            Game.Do("click WatchAdButton");
            // With an ad the round's one coin is doubled into two; the balance is then 100 + 1
            // (the first round's coin, synced meanwhile) + 2 = 103, with nothing left unsynced.
            Game.Until(() => Game.Screen().Contains("You gained 2 coins!"), 2, "coins dialog");
            Game.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name != room && gc.gameState == State.InLobby, 10, "rejoined");
            Assert.Equal(103, Gold());
            Assert.Equal(0, Coin.notSynchronizedAmount);
        }

        [Fact]
        public void Job11_GoldSync_UnsyncedCoinsReachPlayFabWithin30s()
        {
            Game.ToMatch(devMode: true);
            Game.Do("press C", "press C");
            Assert.Equal(2, Coin.notSynchronizedAmount);
            // Up to 30 s for the two coins to be sent, giving 100 + 2 = 102.
            Game.Until(() => Coin.notSynchronizedAmount == 0, 30, "gold sync");
            Assert.Equal(102, Gold());
        }

        [Fact]
        public void Job12_Leaving_EscapeAsks_YesLeavesToMenuWithGoldSynced()
        {
            Game.ToMatch(devMode: true);
            Game.Do("press C", "press Escape");
            string screen = Game.Screen();
            Assert.Contains("text ConfirmTitle: Leaving the game", screen);
            Assert.Contains("Are you sure you want to quit the current game?", screen);

            // Yes leaves to the menu and syncs the one coin on the way, so the balance reads 101
            // once the menu shows.
            Game.Do("click ConfirmYes");
            Game.Until(() => Menu, 5, "main menu");
            Assert.True(Gc == null);
            Assert.Equal(101, Gold());
            Loop.Run(1);
            // Leaving on purpose must not later bring up the dialog for everyone having left.
            Assert.DoesNotContain("Everyone left!", Game.Screen());
        }

        [Fact]
        public void Job13_OtherPlayer_EntersAndLeaves_PlayerCountFollows()
        {
            var gc = Game.ToMatch();
            // Another client joining and leaving moves connectedPlayers 1 → 2 → 1 and does not end
            // a non-deathmatch match.
            Game.Do("join Bob");
            Assert.Equal(2, gc.connectedPlayers);
            Game.Do("leave Bob");
            Assert.Equal(1, gc.connectedPlayers);
            Assert.Equal(State.GameRunning, gc.gameState);
        }

        [Fact]
        public void Job14_DeathmatchToggle_SwitchesTimer_LobbyLogged()
        {
            var gc = Game.ToMatch();
            // The lobby messages are logged at error level, so they print as "[error]" lines.
            Assert.Contains("[error] Joined global lobby.", Game.Printed);
            Assert.Contains("[error] RoomList: ", Game.Printed);
            Loop.Run(2);
            Assert.False(gc.isDeathmatch);
            // Outside deathmatch the timer counts up (00:0x); after DeathmatchStateChanged(true)
            // it switches to a countdown that shows 04:5x.
            Assert.StartsWith("00:0", Timer);
            gc.DeathmatchStateChanged(true);
            Loop.Run(0.1f);
            Assert.True(gc.isDeathmatch);
            Assert.StartsWith("04:5", Timer);
        }

        [Fact]
        public void MainMenu_DevInfoPanel_OnlyInDevMode_DigitKeysPickARegion()
        {
            Game.ToMenu();
            // No dev panel in the menu without dev mode; with it the panel shows the current
            // region.
            Assert.True(Game.Find<MainMenuDevInfoPanel>() == null);
            Game.ToMenu(devMode: true);
            Loop.Run(0.5f);
            var panel = Game.Find<MainMenuDevInfoPanel>();
            Assert.Contains("Region: eu", panel.info.text);
            // Alpha0 lists the regions (asia as #3) and leaves Photon disconnected; Alpha3 then
            // picks asia.
            Game.Do("press Alpha0", "wait 1");
            Assert.Contains("#3 asia", panel.info.text);
            Assert.False(PhotonNetwork.IsConnected);
            Game.Do("press Alpha3");
            Assert.Equal("asia", GameController.Instance.RegionToConnect);
        }

        [Fact]
        public void Lobby_StartsOnlyWhenEveryPlayerIsReady()
        {
            var gc = Game.ToMatch(Mode.BotsClosed, running: false);
            Game.Until(() => Bots.Count == 3, 5, "three bots");
            Loop.Run(3);
            Assert.Equal(State.InLobby, gc.gameState);
            // One bot is made unready through its RPC, so the local player's click alone must not
            // start the match.
            Bots[0].photonView.RPC("PropagateReadiness", RpcTarget.All, false);
            Game.Do("click ReadyButton", "wait 1");
            Assert.True(Game.Local.readyToPlay);
            Assert.Equal(State.InLobby, gc.gameState);
            Bots[0].photonView.RPC("PropagateReadiness", RpcTarget.All, true);
            // Once that bot is ready again a single frame is enough to start.
            Loop.Step();
            Assert.Equal(State.TerrainMovingClose, gc.gameState);
        }

        [Fact]
        public void Lobby_RamRoyale_ReadiesThePlayer15sAfterASecondJoins_NotAloneOrAfterItLeft()
        {
            var gc = Game.ToMatch(Mode.RamRoyale, running: false);
            // Alone for 20 s the player is never readied; a bot present for 10 s and then removed,
            // followed by 10 s more, does not ready it either.
            Loop.Run(20);
            gc.AddBot(true);
            Loop.Run(10);
            gc.RemoveBot();
            Loop.Run(10);
            Assert.Equal(State.InLobby, gc.gameState);
            Assert.False(Game.Local.readyToPlay);

            // The 15 s restarts rather than accumulating: had the earlier 10 s counted, the match
            // would have started before these 14.5 s ran out.
            gc.AddBot(true);
            Loop.Run(14.5f);
            Assert.Equal(State.InLobby, gc.gameState);
            // Between 14.5 and 15.5 s after the second join the player is readied and the terrain
            // starts closing.
            Game.Until(() => gc.gameState == State.TerrainMovingClose, 1, "ready after 15 s");
            Assert.True(Game.Local.readyToPlay);
        }

        [Fact]
        public void Bots_SurplusKicked_OnlyTheMissingAdded_NoneBeyondFourPlayers()
        {
            var gc = Game.ToMatch(Mode.BotsClosed, running: false);
            Game.Until(() => Bots.Count == 3, 5, "three bots");
            // The room already holds four players, so AddBot returns null.
            Assert.Null(gc.AddBot(true, -1));
            var props = PhotonNetwork.CurrentRoom.CustomProperties;
            // Lowering numBots to 1 and calling ResetConfig kicks the surplus, keeping Rambot 1.
            props["numBots"] = 1;
            MatchMaker.Instance.ResetConfig();
            Game.Until(() => Bots.Count == 1, 2, "surplus kicked");
            Assert.Equal("Rambot 1", Bots[0].name);
            // Raising it to 2 adds only the one missing bot, named Rambot 2.
            props["numBots"] = 2;
            MatchMaker.Instance.ResetConfig();
            Loop.Run(2);
            Assert.Equal(new[] { "Rambot 1", "Rambot 2" }, Bots.Select(b => b.name));
        }

        [Fact]
        public void MatchEnd_DeathmatchWhenTimeRunsOut_KillsOnlyRespawn()
        {
            var gc = Game.ToMatch(Mode.DeathMatch);
            float start = Time.time;
            // In deathmatch a killed bot respawns instead of ending the match: 60 s later it is
            // idle again and the match still runs.
            Bots[0].Kill();
            Loop.Run(60);
            Assert.Equal(State.GameRunning, gc.gameState);
            Assert.Equal(PlayerManager.PlayerState.isIdle, Bots[0].playerState);
            // With 120 s on the clock, about 60 s in it shows 00:59.
            Assert.StartsWith("00:59", Timer);
            Game.Until(() => gc.gameState == State.GameEnded, 61, "time up");
            // The match ends 120 s (±0.5) after start, the "mt" value seen in Job 4.
            Assert.InRange(Time.time - start, 119.5f, 120.5f);
        }

        [Fact]
        public void MatchEnd_OtherwiseWhenOneIsLeftStanding()
        {
            var gc = Game.ToMatch();
            // Local player plus two bots: one kill leaves 2 alive and the match runs; the second
            // leaves only the local player and ends the match within the Kill call.
            Bots[0].Kill();
            Loop.Run(1);
            Assert.Equal(State.GameRunning, gc.gameState);
            Assert.Equal(2, gc.gameModel.alivePlayers);
            Bots[1].Kill();
            Assert.Equal(State.GameEnded, gc.gameState);
            Loop.Run(1);
            // A second after the end the survivor stands on the winner spot.
            Assert.Equal(Game.Find<TerrainManager>().winnerTransform.position, Game.Local.transform.position);
        }

        [Fact]
        public void Ranking_DeathmatchByKillsMinusDeaths_OtherwiseByDeathTime_BotsOnlyWhenAsked()
        {
            var gc = Game.ToMatch(Mode.DeathMatch, running: false);
            Game.Until(() => Bots.Count == 2, 5, "bots");
            var (me, a, b) = (Game.Local, Bots[0], Bots[1]);
            (me.kills, me.deaths, a.kills, a.deaths, b.kills, b.deaths) = (3, 2, 4, 1, 0, 0);
            Assert.Equal(new[] { a, me, b }, gc.GetSortedPlayers(true));
            // Without true only the local, non-bot player is ranked, and position 0 is that
            // player.
            Assert.Equal(new[] { me }, gc.GetSortedPlayers());
            Assert.Same(me, gc.GetPlayerInPosition(0));

            gc.isDeathmatch = false;
            (me.DeathTime, a.DeathTime, b.DeathTime) = (20f, 10f, float.MaxValue);
            Assert.Equal(new[] { b, me, a }, gc.GetSortedPlayers(true));
            Assert.Same(b, gc.GetLastAlivePlayer());
        }

        [Fact]
        public void SpawnPoints_OneEachInTheLobby_FreedAtStart_RespawnOnAFreeOne()
        {
            var gc = Game.ToMatch(Mode.BotsClosed, running: false);
            var model = gc.gameModel;
            Game.Until(() => Bots.Count == 3 && model.playersList.All(p => p.transform.parent != null), 5, "players placed");
            // The map has four spawn points with ids 0 to 3, and in the lobby each of the four
            // players takes a different one, so all are occupied.
            Assert.Equal(new[] { 0, 1, 2, 3 }, model.spawnPoints.Select(s => s.GetComponent<SpawnPoint>().id));
            Assert.Equal(4, model.playersList.Select(p => p.transform.parent).Distinct().Count());
            Assert.All(model.spawnPoints, s => Assert.True(s.GetComponent<SpawnPoint>().isOccupied));
            // With every point occupied GetRandomSpawnPoint gives 0.
            Assert.Equal(0, gc.GetRandomSpawnPoint());

            Game.Do("click ReadyButton");
            Game.Until(() => gc.gameState == State.GameRunning, 10, "running");
            // At the start every player is unparented and every point freed.
            Assert.All(model.playersList, p => Assert.Null(p.transform.parent));
            Assert.All(model.spawnPoints, s => Assert.False(s.GetComponent<SpawnPoint>().isOccupied));
            // A respawn puts the player on one of the points without parenting it there.
            Game.Local.RespawnPlayer();
            Assert.Null(Game.Local.transform.parent);
            Assert.Contains(model.spawnPoints, s => s.transform.position == Game.Local.transform.position);

            // With the local player listed inside point 0 and point 3 removed, the pick is one of
            // indexes 0 to 2, and point 0 still reports not occupied.
            model.spawnPoints[0].GetComponent<SpawnPoint>().playersInside.Add(Game.Local.gameObject);
            model.spawnPoints.RemoveAt(3);
            Assert.InRange(gc.GetRandomSpawnPoint(), 0, 2);
            Assert.False(model.spawnPoints[0].GetComponent<SpawnPoint>().isOccupied);
            // With no points at all the method returns -1 and logs the message.
            model.spawnPoints.Clear();
            Assert.Equal(-1, gc.GetRandomSpawnPoint());
            Assert.Contains("There are no SpawnPoints on map!!", Game.Printed);
        }

        [Fact]
        public void GoldSync_SuccessSubtractsWhatWasSent_ErrorSendsAgain()
        {
            Game.ToMatch();
            // 3 coins go out, the add-currency error makes the client send again, then 1 more coin
            // arrives; one frame later PlayFab holds 100 + 3 = 103 and only the later 1 is
            // unsynced, so a success subtracts what it sent rather than zeroing the counter.
            Coin.GiveCoin(3);
            PF_Bridge.PlayFabErrorCallback(new PlayFabError { ApiEndpoint = "/Client/AddUserVirtualCurrency", ErrorMessage = "timed out" });
            Coin.GiveCoin(1);
            Loop.Step();
            Assert.Equal(1, Coin.notSynchronizedAmount);
            Assert.Equal(103, Gold());
        }

        [Fact]
        public void Leaving_EscapeNoStays_FocusLostSixSecondsLeaves_RegainedInTimeStays()
        {
            var gc = Game.ToMatch();
            Game.Do("press Escape", "wait 0.5", "click ConfirmNo", "wait 1");
            Assert.Equal(State.GameRunning, gc.gameState);
            // Focus lost for 3 s and regained keeps the game; lost again, it is still in the room
            // at 5.5 s and gone within one more second, putting the limit near 6 s.
            Game.Do("focus false", "wait 3", "focus true", "wait 5");
            Assert.True(PhotonNetwork.InRoom);
            Game.Do("focus false", "wait 5.5");
            Assert.True(PhotonNetwork.InRoom);
            Game.Until(() => !PhotonNetwork.InRoom, 1, "left after 6 s");
            Game.Until(() => Menu, 5, "main menu");
        }

        [Fact]
        public void Leaving_PauseTearsTheGameDown()
        {
            Game.ToMatch();
            // Pausing destroys the controller and the local player at once; the menu loads
            // afterwards.
            Game.Do("pause true");
            Assert.True(Gc == null);
            Assert.True(PlayerManager.LocalPlayerInstance == null);
            Game.Until(() => Menu, 5, "main menu");
        }

        [Fact]
        public void DeathMatch_LastOtherPlayerLeaves_YesSearchesAnotherGame_NoGoesToMenu()
        {
            var gc = Game.ToMatch(Mode.DeathMatch);
            // When the only other player leaves a deathmatch, within 2 s the room is closed, the
            // match ended and a dialog asks what to do.
            Game.Do("join Bob", "leave Bob", "wait 2");
            Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
            Assert.Equal(State.GameEnded, gc.gameState);
            Assert.Contains("text ConfirmTitle: All players left!", Game.Screen());
            string room = PhotonNetwork.CurrentRoom.Name;
            Game.Do("click ConfirmYes");
            // Yes searches and joins a different room, ending in its lobby.
            Game.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name != room && gc.gameState == State.InLobby, 10, "another game");

            // A fresh deathmatch for the other answer: No goes to the menu with the controller
            // gone.
            Game.ToMatch(Mode.DeathMatch);
            Game.Do("join Bob", "leave Bob", "wait 2", "click ConfirmNo");
            Game.Until(() => Menu, 5, "main menu");
            Assert.True(Gc == null);
        }

        [Fact]
        public void PostMatch_RamRoyale_CoinsByPlace_RankPointsAndRankChange_ThenWatchAd()
        {
            Game.ToMenu(Mode.RamRoyale);
            // Another custom id is given 50 rank points, then the test logs back in under its own
            // id.
            Login("rival");
            SetStat("RankPoints", 50);
            Login("test-device");
            Game.Do("click PlayButton");
            Game.Until(() => Gc != null && Gc.gameState == State.InLobby, 20, "lobby");
            Gc.AddBot(true);
            Game.Do("click ReadyButton");
            Game.Until(() => Gc.gameState == State.GameRunning, 10, "running");
            // The local player's points are set to 60 during the match, so the end screen shows
            // 60.
            SetStat("RankPoints", 60);

            Game.Do("press H");
            Game.Until(() => Game.Screen().Contains("button WatchAdButton"), 8, "watch-ad button");
            string screen = Game.Screen();
            // The end screen shows 5 round gold without any coin being picked up, then a rank
            // change of +1 within 3 s.
            Assert.Contains("text RoundGoldText: 5", screen);
            Assert.Contains("text RankPoints: 60", screen);
            Game.Until(() => Game.Screen().Contains("text RankChangeText: +1"), 3, "rank change");
        }

        /// <summary>
        /// Logs in, creating the account if needed, and waits up to 1 s; with a null error callback
        /// a failure leaves done false and the wait runs out.
        /// </summary>
        static void Login(string id)
        {
            bool done = false;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = id, CreateAccount = true }, r => done = true, null);
            Game.Until(() => done, 1, "login");
        }

        /// <summary>
        /// Writes one statistic and waits up to 1 s for success, labelled with the statistic's
        /// name.
        /// </summary>
        static void SetStat(string name, int value)
        {
            bool done = false;
            var update = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = name, Value = value } };
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = update }, r => done = true, null);
            Game.Until(() => done, 1, name);
        }
    }
}
