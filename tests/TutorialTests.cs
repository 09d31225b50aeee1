/*
 * Drives the tutorial scene and the behaviour-tree nodes through the Game and Loop helpers, and
 * checks the results on screen, in printed lines and in saved user data. Most tests start the
 * game, wait for the tutorial map, then send scripted clicks, key holds and waits through Game.Do.
 * Progress is read back from the tutorialProgress user data after each lesson. The behaviour-tree
 * tests build small trees from Root, Repeat, ConditionalBranch, While, Wait and the animator
 * nodes, tick them by hand, and count printed lines to prove how often each child ran.
 */
using System.Collections.Generic;
using System.Linq;
using BTAI;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Host.Build;

namespace Tests
{
    /// <summary>
    /// Resumed lessons are reached by seeding tutorialProgress through ToTutorial instead of
    /// replaying the earlier ones.
    /// </summary>
    public class TutorialTests
    {
        /// <summary>A new player in the tutorial, resumed after the lesson `progress` saved earlier, the hello window closed.</summary>
        static void ToTutorial(int progress = -1)
        {
            Game.Start();
            // A negative progress seeds nothing, so the movement lesson comes first. Progress p
            // resumes at the lesson after index p in the order Movement, Dash, Ram, Pickup,
            // Battle: for example, 2 resumes at Pickup. The seed is written after Start but before
            // the wait for TutorialMap.
            if (progress >= 0) Game.SeedAccount(new Dictionary<string, string> { ["tutorialProgress"] = progress.ToString() });
            Game.Until(() => Game.Scene == "TutorialMap", 20, "tutorial");
            // The waits around the click let the welcome window appear and then close before a
            // test sends its lesson commands.
            Game.Do("wait 1", "click WelcomeOk", "wait 1");
        }

        static string Saved()
        {
            string value = null;
            // value is set only when the request succeeds and the key exists. On an error or a
            // missing key it stays null, which the skip test expects after answering No.
            PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => value = r.Data.TryGetValue("tutorialProgress", out var v) ? v.Value : null, e => { });
            // One step lets the request's callback run before value is read, so this relies on the
            // response arriving within that single step.
            Loop.Step();
            return value;
        }

        /// <summary>
        /// The trailing colon matches an element's whole name, so a name does not also match a
        /// longer one that starts with it.
        /// </summary>
        static bool Shows(string name) => Game.Screen().Contains(name + ":");

        /// <summary>
        /// Each printed line must equal line exactly after trimming, so "r" counts only lines that
        /// are just r, not lines that contain it.
        /// </summary>
        static int Count(string line) => Game.Printed.Split('\n').Count(l => l.Trim() == line);

        /// <summary>Ticks the node once a frame while it continues, for at most the given time.</summary>
        static BTState Tick(BTNode node, float seconds = 0)
        {
            // With the default of zero seconds the node is still ticked once, because the do-while
            // ticks before it tests.
            float end = Time.time + seconds;
            BTState state;
            // Loop.Step after every tick advances one frame, so time-based nodes such as Wait see
            // time move. The loop stops on the first state other than Continue, or once Time.time
            // passes end.
            do { state = node.Tick(); Loop.Step(); } while (state == BTState.Continue && Time.time < end);
            return state;
        }

        static BTState Tick(params BTNode[] nodes)
        {
            // The nodes are ticked once each, in order, within the same frame, and only the last
            // node's state is returned. With no nodes the result is Continue.
            var state = BTState.Continue;
            foreach (var node in nodes) state = node.Tick();
            return state;
        }

        [Fact]
        public void Job45_Tutorial_HelloThenLessonsInOrder_ProgressSaved()
        {
            Game.Start();
            Game.Until(() => Game.Scene == "TutorialMap", 20, "tutorial");
            Game.Do("wait 1");
            Assert.True(Shows("text WelcomeText"));
            // The movement lesson's button stays hidden while the welcome window is open.
            Assert.False(Shows("button MovementOk"));

            Game.Do("click WelcomeOk", "wait 1", "click MovementOk", "hold A 11");
            Assert.True(Shows("button MovementEndOk"));
            Game.Do("click MovementEndOk", "wait 1");
            // Finishing the first lesson stores "0", the index of the movement lesson.
            Assert.Equal("0", Saved());
            Assert.True(Shows("button DashOk"));
        }

        [Theory]
        [InlineData(0, "Dash", "Ram", "hold W 1", "hold W 1", "hold W 1")]
        [InlineData(1, "Ram", "Pickup", "hold W 1", "wait 5")]
        [InlineData(2, "Pickup", "Battle", "wait 5")]
        public void Job46_Lessons_ResumeAfterSavedOne_PassOnTheirCondition(int progress, string lesson, string next, params string[] play)
        {
            ToTutorial(progress);
            Assert.True(Shows("button " + lesson + "Ok"));
            Game.Do("click " + lesson + "Ok", "wait 0.5");
            // The play commands are repeated at most four times and stop early once the end button
            // appears, so a lesson that needs several tries still ends in bounded time.
            for (int i = 0; i < 4 && !Shows("button " + lesson + "EndOk"); i++) Game.Do(play);
            Assert.True(Shows("button " + lesson + "EndOk"));
            // A dash at maximum charge when the lesson ends (and the ram respawns) does not go on as a slide.
            Assert.False(Game.Local.isSliding || Game.Local.dashCommandReceiver.isDashing);
            Game.Do("click " + lesson + "EndOk", "wait 1");
            // Progress moves up by one per lesson: resuming from 1 and finishing Ram saves "2".
            Assert.Equal((progress + 1).ToString(), Saved());
            Assert.True(Shows("button " + next + "Ok"));
        }

        [Fact]
        public void Job47_BehaviourTree_RunsItsNodesInOrder()
        {
            Game.ToMenu();
            var marker = new GameObject("Marker");
            // Root runs its children in sequence. The first log and the deactivation happen at
            // once; then Wait holds the tree for a second before the marker is reactivated and the
            // last log prints.
            var tree = new Root().OpenBranch(new Log("tree started"), new SetActive(marker, false), new Wait(1), new SetActive(marker, true), new Log("tree done"));
            float start = Time.time;

            // Half a second is short of the Wait, so the tree still continues and the marker is
            // still inactive.
            Assert.Equal(BTState.Continue, Tick(tree, 0.5f));
            Assert.Contains("tree started", Game.Printed);
            Assert.False(marker.activeSelf);
            Assert.Equal(BTState.Success, Tick(tree, 2));
            // Success comes between 1 and 1.05 seconds after start, so the Wait's second is
            // counted from its first tick.
            Assert.InRange(Time.time - start, 1f, 1.05f);
            Assert.True(marker.activeSelf);
            Assert.Equal(1, Count("tree done"));
        }

        [Fact]
        public void Job48_BackgroundRam_ChargesThePropThenTheTreeThenWanders()
        {
            Game.ToMenu();
            // At builds a bare marker at ground level, used for the places the ram moves to.
            GameObject At(string name, float x, float z) => Go(name, null, new Vector3(x, 0, z));
            var ram = Go("BackgroundRam");
            // The ram stays inactive while its fields are filled, so BackgroundRam finds the whole
            // setup in place when it is activated.
            ram.SetActive(false);
            Add<Animator>("Model", ram.transform).runtimeAnimatorController = new RuntimeAnimatorController().AddState("idle").AddState("running");
            var background = ram.AddComponent<BackgroundRam>();
            background.hitTarget = Box("Crate", null, new Vector3(0, 0, 5), Vector3.one);
            // The crate starts kinematic, so the later check that it no longer is shows that the
            // charge knocked it loose.
            background.hitTarget.AddComponent<Rigidbody>().isKinematic = true;
            background.hitTarget.AddComponent<DestroyableObject>();
            background.collisionPlace = At("HitPlace", 0, 4);
            background.tree = At("Tree", 6, 4);
            var shaker = Add<TreeController>("Crown", background.tree.transform);
            shaker.Leaves = new[] { Go("Leaf", shaker.transform) };
            shaker.shakeCurve = Curve(0, 0, 0.5f, 1, 1, 0);
            background.treeHitPos = At("TreeHitPlace", 5, 4);
            background.backgroundRamPositions = new List<GameObject> { At("Spot1", -10, 0), At("Spot2", 10, 10) };
            ram.SetActive(true);

            // After 2.1 seconds only the crate has been hit. 1.8 seconds more bring the tree hit,
            // with the ram stopped at TreeHitPlace's x of 5.
            Loop.Run(2.1f);
            Assert.Contains("[sound] RamHit", Game.Printed);
            Assert.False(background.hitTarget.GetComponent<Rigidbody>().isKinematic);
            Assert.DoesNotContain("[sound] TreeHit", Game.Printed);
            Loop.Run(1.8f);
            Assert.Contains("[sound] TreeHit", Game.Printed);
            Assert.Equal(5f, ram.transform.position.x, 1);
            Loop.Run(8f);
            // After wandering, the ram stands within 0.1 in x of one of the two spots.
            Assert.Contains(background.backgroundRamPositions, p => Mathf.Abs(p.transform.position.x - ram.transform.position.x) < 0.1f);
            // Left with one spot it goes there and stays, and the frames go on.
            background.backgroundRamPositions.RemoveAt(0);
            Loop.Run(14f);
            Assert.Equal(10f, ram.transform.position.x, 1);
        }

        [Fact]
        public void Movement_NoDashing_DeathRestartsTheCountdownWithANotice()
        {
            ToTutorial();
            Game.Do("click MovementOk");
            // Holding W for half a second in the movement lesson must not start a dash.
            Input.SetKey(KeyCode.W, true);
            Loop.Run(0.5f);
            Assert.False(Game.Local.dashCommandReceiver.isDashing);
            Input.SetKey(KeyCode.W, false);

            // The ram is left to fall off. The first death brings the restart notice, a respawn
            // near z -6 and a countdown reading 00:09.
            Game.Until(() => Game.Local.deaths == 1, 15, "falling off");
            Game.Do("wait 0.1");
            Assert.True(Shows("text MovementRestartText"));
            Assert.InRange(Game.Local.transform.position.z, -6.5f, -5.5f);
            Assert.Equal("00:09", GameplayCanvasController.Instance.timerText.text);
            // The notice is gone 3.3 seconds later, and the lesson still has not passed.
            Game.Do("wait 3.3");
            Assert.False(Shows("text MovementRestartText"));
            Assert.False(Shows("button MovementEndOk"));
        }

        [Fact]
        public void Dash_CountsOnlyTheTimeSpentDashing()
        {
            ToTutorial(0);
            Game.Do("click DashOk", "wait 3");
            // Three idle seconds leave the timer at 2.00, so only dashing counts down.
            Assert.Equal("2.00", GameplayCanvasController.Instance.timerText.text);
            Game.Do("hold W 1");
            // Holding W for one second brings the timer to about 1. The text uses a dot, so it is
            // parsed with the invariant culture.
            Assert.InRange(float.Parse(GameplayCanvasController.Instance.timerText.text, System.Globalization.CultureInfo.InvariantCulture), 0.8f, 1.2f);
            Assert.False(Shows("button DashEndOk"));
        }

        [Fact]
        public void Pickup_CoinsAppearOneAtATime()
        {
            ToTutorial(2);
            // Only one coin exists before the lesson starts.
            Assert.Single(Game.FindAll<Coin>());
            Game.Do("click PickupOk");
            Game.Until(() => Coin.timesCollected == 1, 5, "first coin");
            Game.Do("wait 0.1");
            // After the first pickup, exactly one coin lies beyond z -2, and it sits at z -1.
            Assert.Equal(-1f, Assert.Single(Game.FindAll<Coin>(), c => c.transform.position.z > -2).transform.position.z);
            Assert.False(Shows("button PickupEndOk"));
        }

        [Fact]
        public void Battle_RetryBringsANewHeavyBot_NoPassesAndEndsTheTutorial()
        {
            ToTutorial(3);
            Game.Do("click BattleOk");
            // Fight pushes forward in bursts, at most ten times, until the retry prompt's
            // ConfirmYes button shows, which bounds the test's running time.
            void Fight() { for (int i = 0; i < 10 && !Shows("button ConfirmYes"); i++) Game.Do("hold W 1", "wait 1"); }
            Fight();
            Assert.Contains("text ConfirmMessage: Do you want to try this battle again?", Game.Screen());
            // Locked under the prompt, the ram stands where it is.
            var at = Game.Local.transform.position;
            Game.Do("wait 2");
            Assert.True(Vector3.Distance(at, Game.Local.transform.position) < 0.5f);
            Assert.DoesNotContain("fell off", Game.Printed);
            Game.Do("click ConfirmYes", "wait 1");
            var bot = Game.FindAll<PlayerManager>().Single(p => p.isBot);
            // The retried bot's Rigidbody mass is 50.
            Assert.Equal(50f, bot.GetComponent<Rigidbody>().mass);
            Assert.False(Shows("button BattleEndOk"));

            Fight();
            // Declining the second retry ends the battle and saves "4", the index of the last
            // lesson.
            Game.Do("click ConfirmNo", "wait 1", "click BattleEndOk", "wait 1");
            Assert.Equal("4", Saved());
            Assert.True(Shows("text EndText"));
            Game.Do("click EndOk", "wait 1", "click End2Ok");
            // The two end windows lead back to the main menu scene.
            Game.Until(() => Game.Scene == "SmallMainMenu_quavitia", 10, "main menu");
        }

        [Theory]
        [InlineData("click SkipTutorialButton", "ConfirmYes", true)]
        [InlineData("click SkipTutorialButton", "ConfirmNo", false)]
        [InlineData("hold Escape 0.1", "ConfirmYes", true)]
        public void SkipAndEscape_AskFirst_YesLeavesWithTheTutorialDone(string open, string answer, bool leaves)
        {
            ToTutorial();
            // The skip button and Escape both open the same confirmation prompt before anything
            // happens.
            Game.Do(open, "wait 0.5", "click " + answer, "wait 1");
            if (leaves) Game.Until(() => Game.Scene == "SmallMainMenu_quavitia", 10, "main menu");
            // Yes saves "4", as if every lesson were done. No saves nothing, and the movement
            // lesson stays on screen.
            Assert.Equal(leaves ? "4" : null, Saved());
            Assert.Equal(!leaves, Shows("button MovementOk"));
        }

        [Fact]
        public void BTAI_Blocks_RootRunsFinishedChildren_FailureAdvances_RepeatCountsPasses_TerminateStops()
        {
            Game.ToMenu();
            // Root runs both logs within one tick and returns Success.
            Assert.Equal(BTState.Success, new Root().OpenBranch(new Log("a1"), new Log("a2")).Tick());
            Assert.Equal(1, Count("a2"));

            // Inside Repeat(1), the failing ConditionalBranch takes one tick that returns
            // Continue. The log then runs, and the block succeeds on the second tick.
            var block = new Repeat(1).OpenBranch(new ConditionalBranch(() => false), new Log("after failure"));
            Assert.Equal(BTState.Continue, block.Tick());
            Assert.Equal(BTState.Success, block.Tick());
            Assert.Equal(1, Count("after failure"));

            var thrice = new Repeat(3).OpenBranch(new Log("r"));
            // Repeat(3) returns Continue after each of the first two passes and Success on the
            // third, printing r once per pass.
            Assert.Equal(new[] { BTState.Continue, BTState.Continue, BTState.Success }, new[] { thrice.Tick(), thrice.Tick(), thrice.Tick() });
            Assert.Equal(3, Count("r"));
            // Repeat(0) succeeds at once without running its child.
            Assert.Equal(BTState.Success, new Repeat(0).OpenBranch(new Log("never")).Tick());

            var stopped = new Root().OpenBranch(new Log("x"), new Terminate(), new Log("y"));
            // Terminate ends the tree with Abort. A second tick in the same frame still does not
            // reach y, and it does not print x again.
            Assert.Equal(BTState.Abort, Tick(stopped, stopped));
            Assert.Equal(1, Count("x"));
            Assert.Equal(0, Count("y") + Count("never"));
        }

        [Fact]
        public void BTAI_Conditions_BranchTestsOncePerRun_WhileEveryTick_WaitFromFirstTick()
        {
            Game.ToMenu();
            int tests = 0;
            bool holds = true;
            var branch = new ConditionalBranch(() => { tests++; return holds; }).OpenBranch(new Log("c1"), new Log("c2"));
            // The condition is tested once, when the run starts. Making it false partway through
            // does not stop the run, which finishes with Success on the next tick.
            Assert.Equal(BTState.Continue, branch.Tick());
            holds = false;
            Assert.Equal(BTState.Success, branch.Tick());
            // The next run tests again and fails at once, so the condition has been called twice
            // and c2 has printed only once.
            Assert.Equal(BTState.Failure, branch.Tick());
            Assert.Equal(2, tests);
            Assert.Equal(1, Count("c2"));

            holds = true;
            var loop = new While(() => holds).OpenBranch(new Log("w1"), new Log("w2"));
            // While keeps returning Continue across three ticks in one frame while its condition
            // holds.
            Assert.Equal(BTState.Continue, Tick(loop, loop, loop));
            holds = false;
            // The condition is tested on every tick, so turning it false fails the very next tick,
            // and turning it back on lets the loop run again.
            Assert.Equal(BTState.Failure, loop.Tick());
            holds = true;
            loop.Tick();
            Assert.Equal(3, Count("w1"));

            var wait = new Wait(1);
            Loop.Run(2);
            // Two seconds pass before the first tick, yet the Wait still continues: its second
            // counts from that first tick, and Success comes about a second later.
            Assert.Equal(BTState.Continue, wait.Tick());
            float start = Time.time;
            Assert.Equal(BTState.Success, Tick(wait, 2));
            Assert.InRange(Time.time - start, 0.95f, 1.05f);
        }

        [Fact]
        public void BTAI_AnimatorNodes_SetParameters_WaitForStatesAndSignals()
        {
            Game.ToMenu();
            var signal = ScriptableObject.CreateInstance<SendSignal>();
            signal.signalName = "struck";
            var animator = new GameObject("Animated").AddComponent<Animator>();
            // The hit state carries the SendSignal asset named struck.
            animator.runtimeAnimatorController = new RuntimeAnimatorController().AddState("idle").AddState("running").AddState("hit", 1f, null, signal);

            Assert.Equal(BTState.Success, new SetBool(animator, "angry", true).Tick());
            Assert.True(animator.GetBool("angry"));

            var running = new WaitForAnimatorState(animator, "running");
            // The animator has not entered running yet, so 0.2 seconds of waiting leaves the node
            // at Continue.
            Assert.Equal(BTState.Continue, Tick(running, 0.2f));
            Tick(new Trigger(animator, "running"), new Trigger(animator, "idle"), new Trigger(animator, "idle", false));
            Assert.Equal(BTState.Success, Tick(running, 0.2f));
            // Once running is reached, a fresh wait on the same node succeeds again.
            Assert.Equal(BTState.Success, Tick(running, 0.2f));

            var hit = new WaitForAnimatorSignal(animator, "struck", "hit");
            Assert.Equal(BTState.Continue, Tick(hit, 0.2f));
            new Trigger(animator, "hit").Tick();
            Assert.Equal(BTState.Success, Tick(hit, 0.2f));
            // After the signal has been reported, the next tick returns Continue.
            Assert.Equal(BTState.Continue, hit.Tick());

            // Asking for a state that the controller lacks prints an error message and does not
            // throw.
            new WaitForAnimatorState(animator, "flying");
            Assert.Contains("The animator does not have state: flying", Game.Printed);
        }
    }
}
