/*
 * Gameplay tests for one ram and its contact with bots, pickups and map features, run on the same
 * UnityEngine.StandIn game loop as the flow tests. Match brings up a running match, optionally on
 * one map with the bots held still, and Place teleports a ram at rest, so a test can stage an
 * exact situation and then drive it with Input.SetKey, Game.Do or Loop.Run. Turned measures the
 * yaw a command produces, Ram and Fall stage a hit and a death, and Collect lays a network pickup
 * under a ram. Results are read from component fields, rigidbody velocity, the screen text and the
 * printed sound log.
 */
using System.Linq;
using CommandPattern;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Mode = MatchMaker.GameMode;
using Map = SceneController.GameScenes;

namespace Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Scans every PlayerManager and sorts bots by name, so Bots[0] is Rambot 1 (string order
        /// would put "Rambot 10" before "Rambot 2"). Unlike the flow tests' list, this order does
        /// not follow the players list.
        /// </summary>
        public static PlayerManager[] Bots => Game.FindAll<PlayerManager>().Where(p => p.isBot).OrderBy(p => p.name).ToArray();

        /// <summary>A running match of the mode (deathmatch: nobody's death ends it) on the map, its bots standing still.</summary>
        public static GameplayController Match(Mode mode = Mode.DeathMatch, Map? map = null, bool still = true)
        {
            Game.ToMenu(mode);
            // Pinning SceneController.maps to a single entry makes the Play click load that map.
            if (map != null) SceneController.Instance.maps = new[] { map.Value };
            Game.Do("click PlayButton");
            // Up to 30 s for matchmaking, the lobby and the terrain closing.
            Game.Until(() => GameplayController.Instance != null && GameplayController.Instance.gameState == GameplayController.GameState.GameRunning, 30, "running match");
            // Bots are locked only once the match runs, so they stay wherever they spawned.
            if (still) foreach (var b in Bots) b.LockMovement();
            return GameplayController.Instance;
        }

        /// <summary>Puts the ram at the point, facing the way, at rest.</summary>
        internal static void Place(PlayerManager ram, Vector3 at, Vector3 facing)
        {
            ram.transform.position = at;
            ram.transform.rotation = Quaternion.LookRotation(facing);
            // Zeroing velocity keeps the ram from carrying its old motion to the new spot.
            ram.m_Rigidbody.velocity = Vector3.zero;
        }

        static float Turned(string command)
        {
            float before = Game.Local.transform.eulerAngles.y;
            Game.Do(command);
            // Signed yaw change wrapped into [-180, 180): e.g. from 350° to 10°, (10 - 350 + 540)
            // % 360 - 180 = 20, a right turn; negative means left.
            return (Game.Local.transform.eulerAngles.y - before + 540) % 360 - 180;
        }

        [Fact]
        public void Job15_Turning_KeysSideButtonsAndStick_TurnTheRam()
        {
            Match();
            // Every input must turn the ram more than 20° the expected way: A, the left button and
            // negative values left; D, the right button and the stick command right.
            Assert.True(Turned("hold A 0.5") < -20);
            Assert.True(Turned("hold D 0.5") > 20);
            Assert.True(Turned("touch LeftSideButton 0.5") < -20);
            Assert.True(Turned("touch RightSideButton 0.5") > 20);
            Assert.True(Turned("stick 1 0 0.3") > 20);
        }

        [Fact]
        public void Job16_ChargedDash_DrainsStaminaBuildsChargeAndSpeedThenRegenerates()
        {
            Match();
            var me = Game.Local;
            var dash = me.dashCommandReceiver;
            Input.SetKey(KeyCode.W, true);
            // One second of holding W: dashing, stamina down to 62-72 of 100, speed ratio at the
            // 0.8 charge level and real speed above 2.5.
            Loop.Run(1f);
            Assert.True(dash.isDashing);
            Assert.InRange(dash.currentStamina, 62f, 72f);
            Assert.Equal(0.8f, dash.GetCurrentToMaxSpeedRatio());
            Assert.True(me.m_Rigidbody.velocity.magnitude > 2.5f);
            Assert.True(dash.dustParticle.isPlaying);
            // The radial indicator's fill is stamina divided by 100, to three decimals.
            Assert.Equal(dash.currentStamina / 100, me.GetComponentInChildren<RadialStaminaIndicator>(true).GetComponent<Image>().fillAmount, 3);
            Assert.Equal(3.2f / 2.4f, me.animator.GetFloat("runSpeed"), 3);
            Input.SetKey(KeyCode.W, false);
            Loop.Run(1f);
            Assert.False(dash.isDashing);
            float left = dash.currentStamina;
            Loop.Run(1f);
            // After the dash ends, stamina regenerates by 5 in one second.
            Assert.Equal(left + 5, dash.currentStamina, 1);
        }

        [Fact]
        public void Job17_RammingAPlayer_KnocksItBackAndCreditsTheRammer()
        {
            Match();
            var me = Game.Local;
            var bot = Bots[0];
            // The bot is placed 2.5 units ahead, facing the same way, so holding W drives straight
            // into its back.
            Place(bot, me.transform.position + me.transform.forward * 2.5f, me.transform.forward);
            var start = bot.transform.position;
            Game.Do("hold W 1");
            Assert.Contains("[sound] PvpHit", Game.Printed);
            // The hit records the rammer as the bot's last contact, locks the bot's dash and
            // pushes it more than 2 units.
            Assert.Same(me, bot.playerCollisionHandler.LastPlayerContact);
            Assert.True(bot.isDashLocked);
            Assert.True(Vector3.Distance(start, bot.transform.position) > 2);
        }

        [Fact]
        public void Job18_RammingTheWorld_BreaksPropsAndShakesTrees()
        {
            Match(map: Map.DesertMap);
            var me = Game.Local;
            // Running into the cactus without a dash throws the ram back a few units, onto the floor.
            Place(me, new Vector3(3.5f, 0, 5), Vector3.right);
            Loop.Run(1f);
            // Thrown back from x 3.5 to somewhere in -2 to 3, and at floor height.
            Assert.InRange(me.transform.position.x, -2f, 3f);
            Assert.Equal(0f, me.transform.position.y, 1);
            // From x 2.2 with W held 1.5 s the dash breaks the cactus: every piece turns
            // non-kinematic and moves to layer 13.
            Place(me, new Vector3(2.2f, 0, 5), Vector3.right);
            Game.Do("hold W 1.5");
            var cactus = GameObject.Find("Cactus").GetComponentsInChildren<Rigidbody>();
            Assert.All(cactus, piece => Assert.False(piece.isKinematic));
            Assert.All(cactus, piece => Assert.Equal(13, piece.gameObject.layer));
            Loop.Run(1f);
            // Leaf positions are recorded before the tree hit, so each leaf's displacement is
            // compared index by index.
            var leaves = Game.Find<TreeController>().Leaves.Select(l => l.transform.localPosition).ToArray();
            Place(me, new Vector3(2.2f, 0, -5), Vector3.right);
            Game.Do("hold W 1.5");
            Assert.Contains("[sound] TreeHit", Game.Printed);
            var moved = Game.Find<TreeController>().Leaves.Select((l, i) => l.transform.localPosition - leaves[i]).ToArray();
            // The leaves swing the way the ram pushed (+x), wherever the tree stands.
            Assert.All(moved, d => Assert.True(d.x > 2 * Mathf.Abs(d.z)));
        }

        [Fact]
        public void Job19_FallingOff_KillsCountsTheDeathAndShowsItInTheKillFeed()
        {
            var gc = Match(Mode.BotsOpen);
            var me = Game.Local;
            // Placed at z 30, where the ram falls and must die within 5 s.
            Place(me, new Vector3(0, 0, 30), Vector3.forward);
            Game.Until(() => me.playerState == PlayerManager.PlayerState.isDead, 5, "death");
            // One more frame for the death to be counted; of the three players two remain alive.
            Loop.Step();
            Assert.Equal(1, me.deaths);
            Assert.Equal(2, gc.gameModel.alivePlayers);
            // A fall with no rammer shows the ram itself as killer in the feed.
            Assert.Contains("KillFeedKiller: " + me.name, Game.Screen());
        }

        [Fact]
        public void Job20_PickupSpawnsDuringTheMatch_CoinGivesGold()
        {
            Match();
            Game.Local.LockMovement();
            // Up to 20 s for a coin to spawn; standing on it counts one collection, plays GoldPick
            // and shows 1 on the money panel.
            Game.Until(() => Game.Find<Coin>() != null, 20, "a coin");
            Place(Game.Local, Game.Find<Coin>().transform.position, Vector3.forward);
            Loop.Run(0.5f);
            Assert.Equal(1, Coin.timesCollected);
            Assert.Contains("[sound] GoldPick", Game.Printed);
            Assert.Contains("MoneyPanelText: 1", Game.Screen());
        }

        [Fact]
        public void PickupPoint_WaitsForPlayersToLeave_AfterAMasterSwitch_NotForOneRemoved()
        {
            var gc = Match();
            var me = Game.Local;
            me.LockMovement();
            var points = Game.FindAll<CollectibleSpawnPoint>();
            // The spawn points are used only once they have all initialised.
            Game.Until(() => points.All(p => p.IsInitialized), 5, "points landed");
            // The point with the largest x is the one watched.
            var point = points.OrderBy(p => p.transform.position.x).Last();
            Place(me, new Vector3(5.3f, 0, -6.3f), Vector3.forward);
            Place(Bots[0], new Vector3(6.7f, 0, -5.1f), Vector3.forward);
            // The second bot stands 2.5 units off the point on both x and z, inside its area.
            Place(Bots[1], point.transform.position + new Vector3(2.5f, 0, 2.5f), Vector3.forward);
            Loop.Run(0.5f);
            // Pickups that already exist are kept aside, so spawned() counts only new ones within
            // 1.5 units of the point.
            var seen = Collectible.Collectibles.ToList();
            System.Func<bool> spawned = () => Collectible.Collectibles.Except(seen).Any(c => Vector3.Distance(c.transform.position, point.transform.position) < 1.5f);
            // This client becomes the master: the point frees itself but still waits for the bot standing in it.
            foreach (var p in points) p.OnMasterClientSwitched(PhotonNetwork.LocalPlayer);
            // 25 s pass with nothing new at the point while the bot stands there.
            Loop.Run(25f);
            Assert.False(spawned());
            // The bot is removed from the room without leaving the area: the point spawns again.
            gc.KickPlayer(Bots[1].name);
            Game.Until(spawned, 2, "a pickup after the bot is gone");
        }

        [Fact]
        public void Job21_Mud_MakesTheRamSlide()
        {
            Match(map: Map.DesertMap);
            var me = Game.Local;
            // Placed at x 2.5 facing +x, at the mud: a slide must start within 2 s, and when it
            // ends within 8 s the ram must be past x 5.7.
            Place(me, new Vector3(2.5f, 0, 1.6f), Vector3.right);
            Game.Until(() => me.isSliding, 2, "a slide in the mud");
            // Without its grip the ram glides on through the mud, slowing, and runs again once out of it.
            Game.Until(() => !me.isSliding, 8, "out of the mud");
            Assert.True(me.transform.position.x > 5.7f);
        }

        [Fact]
        public void Job22_Bots_SteerAtPlayersAndDash()
        {
            // With still: false the bots steer freely; at least one must be dashing within 10 s.
            Match(Mode.BotsOpen, still: false);
            Game.Until(() => Bots.Any(b => b.dashCommandReceiver.isDashing), 10, "a bot dashing");
        }

        [Fact]
        public void Bots_TakeTheLinkDownAStepToAPlayerBelow()
        {
            Match(map: Map.BlockMap1);
            var (me, bot) = (Game.Local, Bots[0]);
            me.LockMovement();
            Place(me, new Vector3(-3, 0, 2.3f), Vector3.forward);
            Place(Bots[1], new Vector3(0, 0, -5), Vector3.forward);
            // The tested bot starts on the upper level at y 1, facing the locked player along -x;
            // the other bot is moved out of the way.
            Place(bot, new Vector3(5.5f, 1, 2.3f), Vector3.left);
            bot.UnlockMovement();
            // Heading straight for the player the bot would pass 2.2 units from the link's end; the link steers it there.
            var end = GameObject.Find("StepLinkEnd").transform.position;
            float nearest = float.MaxValue;
            // nearest tracks the bot's closest approach to the link's end every frame until the
            // bot passes x 1; within 1.5 units means it took the link, and it must end at floor
            // height.
            Game.Until(() => { nearest = Mathf.Min(nearest, Vector3.Distance(bot.transform.position, end)); return bot.transform.position.x < 1; }, 6, "the bot down the step");
            Assert.InRange(nearest, 0f, 1.5f);
            Assert.Equal(0f, bot.transform.position.y, 1);
        }

        [Fact]
        public void Job23_FootprintsBlobShadowAndBulletTime()
        {
            Match();
            var me = Game.Local;
            Place(me, new Vector3(4, 0, 0), Vector3.left);
            Game.Do("hold W 1.5");
            // A dash leaves footprint sprites parented to a terrain tile.
            Assert.Contains(Game.FindAll<SpriteRenderer>(), s => s.name.StartsWith("Footprint") && s.transform.parent?.tag == "TerrainTile");
            var shadow = me.GetComponentInChildren<BlobShadow>().transform;
            // The blob shadow is full size (above 0.9) on the floor and shrinks below 0.1 after
            // the ram is placed at z 30 and falls.
            Assert.True(shadow.localScale.x > 0.9f);
            Place(me, new Vector3(0, 0, 12), Vector3.forward);
            Loop.Run(1f);
            Assert.True(shadow.localScale.x < 0.1f);
            me.StartCoroutine(BulletTime.BulletTimeCR());
            // Bullet time sets the time scale to 1/8 at once; when it ends the scale is 1 again
            // and the fixed step 0.02.
            Assert.Equal(1 / 8f, Time.timeScale);
            Game.Until(() => !BulletTime.isRunning, 5, "bullet time ends");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0.02f, Time.fixedDeltaTime);
        }

        static void Ram(PlayerManager bot)
        {
            // Stages a hit: the local player 2.5 units behind the bot, both facing +z, then W held
            // for 1 s.
            var me = Game.Local;
            Place(me, new Vector3(-1.5f, 0, -1), Vector3.forward);
            Place(bot, new Vector3(-1.5f, 0, 1.5f), Vector3.forward);
            Game.Do("hold W 1");
        }

        static void Fall(PlayerManager ram)
        {
            // Sends the ram to z 30 and waits up to 5 s for its death.
            Place(ram, new Vector3(0, 0, 30), Vector3.forward);
            Game.Until(() => ram.playerState == PlayerManager.PlayerState.isDead, 5, ram.name + " dead");
        }

        /// <summary>The ram runs over a pickup laid at the point.</summary>
        static GameObject Collect(string pickup, PlayerManager ram, Vector3 at)
        {
            // Spawned half a unit above the point as a Photon scene object, given one frame to
            // register; the ram is then placed on the point for 0.1 s.
            var item = PhotonNetwork.InstantiateSceneObject(pickup, at + Vector3.up / 2, Quaternion.identity, 0);
            Loop.Step();
            Place(ram, at, Vector3.forward);
            Loop.Run(0.1f);
            return item;
        }

        [Fact]
        public void Dash_ChargeLevelsRiseWithStaminaSpent_SpeedCapped_SlideAtMaximum_NoSlideWhenTrapped()
        {
            Match();
            var me = Game.Local;
            var dash = me.dashCommandReceiver;
            Place(me, new Vector3(-1.5f, 0, -7), Vector3.forward);
            Input.SetKey(KeyCode.W, true);
            // The levels are cumulative: after 0.5, 1.2 and 2.0 s of holding, the speed ratio
            // reads 0.6, 0.8 and 1, and speed stays under level * 4 + 0.7, e.g. 3.1 at 0.6 and 4.7
            // at 1.
            foreach (var (time, level) in new[] { (0.5f, 0.6f), (0.7f, 0.8f), (0.8f, 1f) })
            {
                Loop.Run(time);
                Assert.Equal(level, dash.GetCurrentToMaxSpeedRatio());
                Assert.True(me.m_Rigidbody.velocity.magnitude < level * 4 + 0.7f);
            }
            Input.SetKey(KeyCode.W, false);
            Loop.Run(0.2f);
            // Released at maximum, the ram slides while still dashing, with a charge ratio of 0.3
            // after 0.2 s; 1.5 s later both have ended.
            Assert.True(me.isSliding && dash.isDashing);
            Assert.Equal(0.3f, dash.GetChargeRatio(), 3);
            Loop.Run(1.5f);
            Assert.False(me.isSliding || dash.isDashing);

            // Caught in a trap at maximum charge: the dash ends and no slide starts.
            Place(me, new Vector3(-1.5f, 0, -7), Vector3.forward);
            // Stamina is refilled so the second charge can reach the maximum.
            dash.currentStamina = 100;
            Input.SetKey(KeyCode.W, true);
            Game.Until(() => dash.GetCurrentToMaxSpeedRatio() == 1f, 3, "maximum charge");
            // The trap is laid 3 units ahead of the ram, in its path.
            PhotonNetwork.InstantiateSceneObject("TrapCollectible", me.transform.position + me.transform.forward * 3 + Vector3.up / 2, Quaternion.identity, 0);
            Game.Until(() => !me.canMove, 2, "trapped");
            Assert.False(me.isSliding || dash.isDashing);
            Input.SetKey(KeyCode.W, false);
        }

        [Fact]
        public void Stamina_TooLowCannotStartADash_RunningOutEndsIt_InfiniteKeepsIt()
        {
            Match();
            var me = Game.Local;
            var dash = me.dashCommandReceiver;
            me.LockMovement();
            // At 15 stamina a dash cannot start.
            dash.currentStamina = 15;
            Game.Do("hold W 0.5");
            Assert.False(dash.isDashing);
            // At 25 it starts but drains to 0-5 within a second and ends itself.
            dash.currentStamina = 25;
            Input.SetKey(KeyCode.W, true);
            Loop.Run(1f);
            Assert.False(dash.isDashing);
            Assert.InRange(dash.currentStamina, 0f, 5f);
            Input.SetKey(KeyCode.W, false);
            // With InfiniteStamina the stamina stays at 50 through a one-second hold while the
            // charge still builds past 0.25.
            me.powerUpManager.Activate("InfiniteStamina");
            dash.currentStamina = 50;
            Game.Do("hold W 1");
            Assert.Equal(50, dash.currentStamina, 0);
            Assert.True(dash.GetChargeRatio() > 0.25f);
        }

        [Fact]
        public void KillCredit_GoesToTheRammerForAFallWithin6s_ThenExpires()
        {
            Match(map: Map.WinterMap);
            var me = Game.Local;
            var (a, b) = (Bots[0], Bots[1]);
            me.LockMovement();
            // The ram followed by the fall credits the local player, and the feed shows killer
            // then victim.
            Ram(a);
            Fall(a);
            Assert.Equal(1, me.kills);
            Assert.Contains($"KillFeedKiller: {me.name}\ntext KillFeedVictim: {a.name}", Game.Screen());
            Ram(b);
            // After 6.2 s the bot's last contact is cleared, so its fall counts only as its own
            // death.
            Loop.Run(6.2f);
            Assert.Null(b.playerCollisionHandler.LastPlayerContact);
            Fall(b);
            Assert.Equal(1, me.kills);
            Assert.Equal(1, b.deaths);
        }

        [Fact]
        public void Knockback_LocksTheVictimsDash_InvulnerabilityAbsorbsALowCharge_ARamFreesFromATrap()
        {
            Match();
            var me = Game.Local;
            var (a, b) = (Bots[0], Bots[1]);
            me.LockMovement();
            // Bot a is invulnerable and bot b trapped before each is placed 1.1 units ahead of the
            // local player.
            a.powerUpManager.Activate("Invulnerable");
            b.powerUpManager.Activate("TrapDebuff");
            foreach (var bot in new[] { a, b })
            {
                Place(me, new Vector3(bot == a ? -1.5f : 1.5f, 0, -1), Vector3.forward);
                Place(bot, me.transform.position + Vector3.forward * 1.1f, Vector3.forward);
                Loop.Run(0.2f);
            }
            // Only horizontal speed counts: y is zeroed before the magnitude, which must be 11 to
            // 13.
            var push = Vector3.Scale(b.m_Rigidbody.velocity, new Vector3(1, 0, 1)).magnitude;
            Assert.InRange(push, 11f, 13f);
            // The invulnerable bot records the contact but its dash is not locked; the trapped bot
            // is locked and loses its trap.
            Assert.Same(me, a.playerCollisionHandler.LastPlayerContact);
            Assert.False(a.isDashLocked);
            Assert.True(b.isDashLocked);
            Assert.Null(b.powerUpManager.ActivePowerUp);
            // The dash lock is over within 1.2 s.
            Loop.Run(1.2f);
            Assert.False(b.isDashLocked);
            float free = Turned("hold A 0.3");
            me.DashLock(1f);
            // A dash lock halves turning: the same 0.3 s hold turns half as far, equal when
            // rounded to whole degrees.
            Assert.Equal(free / 2, Turned("hold A 0.3"), 0);
        }

        [Fact]
        public void Respawn_InDeathmatchAfterTheCountdown_OnROnlyInDevMode()
        {
            Match();
            var me = Game.Local;
            Fall(me);
            Loop.Step();
            // In deathmatch a countdown from 3 follows the death, and within 3.5 s the ram is idle
            // again, visible and on a spawn point.
            Assert.Contains("Respawning in 3", Game.Screen());
            Game.Until(() => me.playerState == PlayerManager.PlayerState.isIdle, 3.5f, "respawn");
            Assert.True(me.GetComponentInChildren<Renderer>().enabled);
            Assert.Contains(GameplayController.Instance.gameModel.spawnPoints, p => p.transform.position == me.transform.position);
            // In BotsOpen the ram stays dead; R respawns it at once only with dev mode on.
            Match(Mode.BotsOpen);
            Fall(me = Game.Local);
            Game.Do("press R");
            Assert.Equal(PlayerManager.PlayerState.isDead, me.playerState);
            GameController.Instance.devModeEnabled = true;
            Game.Do("press R");
            Assert.Equal(PlayerManager.PlayerState.isIdle, me.playerState);
        }

        [Theory]
        [InlineData("InvulnerableCollectible", 10)]
        [InlineData("InfiniteStaminaCollectible", 10)]
        [InlineData("QuickTurningCollectible", 10)]
        [InlineData("ControlSwapCollectible", 7)]
        [InlineData("BlindCollectible", 7)]
        [InlineData("TrapCollectible", 3)]
        public void PowerUp_PickedUpTakesEffectWithItsTimer_ThenEndsAndUndoesItself(string pickup, float seconds)
        {
            Match();
            var me = Game.Local;
            me.LockMovement();
            // Each pickup gets its own check for its effect; the default arm is the trap, which
            // locks input and movement, and ControlSwap counts as active when holding A turns
            // right.
            System.Func<bool> on = pickup switch
            {
                "InvulnerableCollectible" => () => me.powerUpManager.ActivePowerUp is InvulnerablePowerUp,
                "InfiniteStaminaCollectible" => () => me.dashCommandReceiver.isStaminaInfinite,
                "QuickTurningCollectible" => () => me.rotationSpeed == 300,
                "ControlSwapCollectible" => () => Turned("hold A 0.2") > 0,
                "BlindCollectible" => () => me.powerUpManager.blindMask.gameObject.activeSelf,
                _ => () => !me.GetComponent<InputHandler>().isUnlocked && !me.canMove,
            };
            Assert.False(on());
            Collect(pickup, me, Vector3.zero);
            Assert.True(on());
            Assert.NotNull(Game.Find<PowerUpTimer>());
            // After the pickup's seconds plus 0.5 the effect is undone, no power-up is active and
            // the timer is gone.
            Loop.Run(seconds + 0.5f);
            Assert.False(on());
            Assert.Null(me.powerUpManager.ActivePowerUp);
            Assert.Null(Game.Find<PowerUpTimer>());
        }

        [Fact]
        public void Pickups_FoodRestores50StaminaUpToTheMax_ABotsCoinIsNotTheLocalPlayers()
        {
            Match();
            var me = Game.Local;
            me.LockMovement();
            me.dashCommandReceiver.currentStamina = 20;
            Collect("Food", me, Vector3.zero);
            // Food adds 50: 20 becomes 70, up to 71 with a little regeneration meanwhile.
            Assert.InRange(me.dashCommandReceiver.currentStamina, 70, 71);
            Collect("Food", me, Vector3.right);
            // A second food from about 70 would give about 120 and is capped at 100.
            Assert.Equal(100, me.dashCommandReceiver.currentStamina);
            Assert.Contains("[sound] StaminaCollected", Game.Printed);
            // A coin taken by a bot is destroyed but counts nothing for the local player and plays
            // no GoldPick.
            var coin = Collect("Coin", Bots[0], Vector3.left);
            Loop.Run(0.5f);
            Assert.True(coin == null);
            Assert.Equal(0, Coin.timesCollected);
            Assert.DoesNotContain("[sound] GoldPick", Game.Printed);
        }

        [Fact]
        public void BirdDroppings_MakeTheRamSlideForSlideTime_AndVanish_SlidingHalvesTurning()
        {
            Match();
            var me = Game.Local;
            me.LockMovement();
            float free = Turned("hold A 0.3");
            // Dropped 2 units above the ram, the droppings must start a slide within 2 s and be
            // gone a frame later.
            var poo = PhotonNetwork.Instantiate("BirdPoo", me.transform.position + Vector3.up * 2, Quaternion.identity, 0);
            Game.Until(() => me.isSliding, 2, "slide");
            Loop.Step();
            Assert.True(poo == null);
            // Sliding halves turning, compared with the free turn measured before.
            Assert.Equal(free / 2, Turned("hold A 0.3"), 0);
            // The slide is over within 1.2 s.
            Loop.Run(1.2f);
            Assert.False(me.isSliding);
        }
    }
}
