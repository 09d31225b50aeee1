/*
 * Tests that play the game and check its world: the floor gathering and edge tiles breaking off,
 * blocks and props shattering, the lever that sends the cart, the rock cannon, the cameras, the
 * ram's model, sinking and cracking tiles, the elevator and the bushes. Most tests enter a match
 * with Match or Game.ToMatch, while a few build a small scene from the menu. Each one then
 * advances time with Loop or Game.Do and checks positions, flags and the "[sound]" lines collected
 * in Game.Printed. The GameplayController and GameController singletons are read and set directly.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Host.Build;
using static Tests.PlayerTests;
using Mode = MatchMaker.GameMode;
using Map = SceneController.GameScenes;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// True only while the gameplay state is GameRunning, so waiting on it means waiting for
        /// the round to start.
        /// </summary>
        static bool Running => GameplayController.Instance.gameState == GameplayController.GameState.GameRunning;

        [Fact]
        public void Job24_Floor_GathersAtRoundStartThenAnEdgeTileBreaksOffEvery6s()
        {
            // running: false enters the match before the round starts, so the floor can be checked
            // before and while it gathers.
            Game.ToMatch(Mode.BotsOpen, running: false);
            var tiles = Game.Find<TerrainManager>().terrainTiles.ToList();
            // Every tile but the first starts more than 25 units from the origin.
            Assert.All(tiles.Skip(1), t => Assert.True(t.transform.position.magnitude > 25));
            float y = tiles[1].transform.position.y;
            Loop.Run(0.3f);
            // After 0.3 s tile 1 has already moved, before the round is running.
            Assert.NotEqual(y, tiles[1].transform.position.y);
            Game.Until(() => Running, 30, "running match");
            // Every ram is locked so that nothing but the timer changes the floor from here on.
            foreach (var ram in Game.FindAll<PlayerManager>()) ram.LockMovement();
            // Once the round runs, every tile sits within 0.01 of the origin.
            Assert.All(tiles, t => Assert.True(t.transform.position.magnitude < 0.01f));
            Assert.Contains("[sound] ExplosionFX", Game.Printed);
            Loop.Run(9f);
            // One tile every 6 s means 9 s covers one break. Only the last tile in the list is
            // off, and it is already beyond 100 units.
            Assert.Equal(new[] { tiles[^1] }, tiles.Where(t => t.GetComponent<DetachedTerrainTileController>().isDetached));
            Assert.True(tiles[^1].transform.position.magnitude > 100);
            Loop.Run(6f);
            // At 15 s a second break has happened, so tiles break off from the end of the list
            // backward.
            Assert.Equal(new[] { tiles[^2], tiles[^1] }, tiles.Where(t => t.GetComponent<DetachedTerrainTileController>().isDetached));
        }

        [Fact]
        public void Job25_FallingBlockShattersIntoCubes_PropExplodesWhenItsGroundSinks()
        {
            Match(map: Map.BlockMap1);
            var pool = Game.Find<CubeExplosionPool>().transform;
            // After the block falls, 27 pieces of the pool are active.
            Assert.Equal(27, pool.Cast<Transform>().Count(p => p.gameObject.activeSelf));
            // With every piece out, E (a dev-mode key) shatters the block again into new pieces of the same size.
            GameController.Instance.devModeEnabled = true;
            Game.Do("press E", "wait 0.6");
            // Pieces already out are reused, so the pool grows by at most another 27, to between
            // 28 and 54.
            Assert.InRange(pool.childCount, 28, 54);
            Assert.All(pool.Cast<Transform>().Skip(27), p => Assert.Equal(0.5f, p.localScale.x));
            var crate = Game.Find<FracturedObject>();
            Loop.Run(1f);
            Assert.Equal(4, crate.GetComponentsInChildren<FracturedChunk>().Length);
            Game.Local.LockMovement();
            // This spot is the one that makes Tile8 sink in SinkingTile_…, taking the crate's
            // ground with it.
            Place(Game.Local, new Vector3(-5, 0, 3), Vector3.forward);
            Loop.Run(1f);
            // Once the ground sinks, no chunk of the crate is left.
            Assert.Empty(crate.GetComponentsInChildren<FracturedChunk>());
        }

        [Fact]
        public void Job26_DashingIntoTheLever_OpensTheTunnelSendsTheCartAndLightsTheLamp()
        {
            Match(map: Map.WinterMap);
            // The ram starts at x = 2.2 facing +x, and holding W for 1.5 s drives it into the
            // lever.
            Place(Game.Local, new Vector3(2.2f, 0, 5), Vector3.right);
            Game.Do("hold W 1.5");
            Assert.Contains("[sound] LeverPull", Game.Printed);
            Assert.True(Game.Find<Lamp>().lightObject.activeSelf);
            // The door counts as open once its local y passes 520.
            Game.Until(() => Game.Find<TunnelDoor>().transform.localPosition.y > 520, 2, "tunnel door open");
            Game.Until(() => Game.Find<CartController>() != null, 2, "cart");
            // With no ram in its way the cart rolls off the floor, and the death trigger removes it.
            foreach (var ram in Game.FindAll<PlayerManager>().Where(r => r.isBot)) Place(ram, new Vector3(-5, 0, ram.transform.position.z), Vector3.back);
            Game.Until(() => Game.Find<CartController>() == null, 10, "the fallen cart removed");
            // Only the part of the log after the lever pull is searched, so an earlier explosion
            // doesn't count.
            Assert.DoesNotContain("[sound] ExplosionFX", Game.Printed.Substring(Game.Printed.IndexOf("LeverPull")));
        }

        [Fact]
        public void RockCannon_ItsFourRocksEachLandOnTheFloor_AndThrowANearbyRam()
        {
            Match(map: Map.BlockMap1);
            Game.Local.LockMovement();
            Place(Game.Local, new Vector3(5, 0, -5), Vector3.right);
            // A set keeps each explosion object once, however many polls see it.
            var explosions = new System.Collections.Generic.HashSet<Transform>();
            bool held = false;
            Game.Until(() =>
            {
                explosions.UnionWith(Game.FindAll<Transform>().Where(t => t.name.StartsWith("RockExplosion")));
                // Gliding over its target a rock is held kinematic, out of the physics' reach.
                held |= Game.FindAll<RockController>().Any(r => r.transform.position.y > r.heightThreshold && r.GetComponent<Rigidbody>().isKinematic);
                // The wait ends when four distinct explosions have been seen, or fails after 15 s.
                return explosions.Count == 4;
            }, 15, "four rocks landed");
            // At least one poll must have caught a rock above its heightThreshold with a kinematic
            // body.
            Assert.True(held);
            // Each explodes a unit above where it hit: the top of a tile.
            Assert.All(explosions, e => Assert.Equal(1.4f, e.position.y, 1));
            // A rock landing 1.5 units from a ram throws it a few units away.
            Place(Game.Local, new Vector3(0, 0, 0), Vector3.right);
            // A rock is spawned 1.5 units on the −x side of the ram and 3 units up.
            PhotonNetwork.Instantiate("Rock", new Vector3(-1.5f, 3, 0), Quaternion.identity, 1);
            Game.Do("wait 2");
            // The landing pushes the ram along +x to between 2 and 6.
            Assert.InRange(Game.Local.transform.position.x, 2f, 6f);
        }

        [Fact]
        public void Job27_OrthoCamera_TurnsOnAtTheStart_FollowsTheLocalRam_WidensWhenItFalls()
        {
            Match(map: Map.DesertMap);
            var cam = Game.Find<OrthoCamCenterController>();
            Assert.True(cam.enabled);
            // The camera has three targets in this match.
            Assert.Equal(3, cam.targets.Count);
            Game.Local.LockMovement();
            Place(Game.Local, new Vector3(-7, 0, -7), Vector3.forward);
            Loop.Run(1f);
            // With the local ram at (−7, 0, −7), the camera centre moves below −3 on both x and z.
            Assert.True(cam.transform.position.x < -3 && cam.transform.position.z < -3);
            Assert.InRange(Camera.main.orthographicSize, 6.5f, 10f);
            // At z = −30 the ram is off the floor and falls.
            Place(Game.Local, new Vector3(-7, 0, -30), Vector3.forward);
            Loop.Run(2.5f);
            // The orthographic size widens to 13 once the ram has fallen.
            Assert.Equal(13, Camera.main.orthographicSize, 1);
        }

        [Fact]
        public void Job28_RamWearsThePlayersModelAndHidesWhenDead()
        {
            Match(Mode.BotsOpen);
            var me = Game.Local;
            var model = me.GetComponent<ModelSwitcher>();
            // Of the first three faces, only the one at PF_PlayerData.currentFaceID is active.
            Assert.Equal(new[] { PF_PlayerData.currentFaceID }, Enumerable.Range(0, 3).Where(i => model.faces[i].activeSelf));
            Assert.Equal(new[] { PF_PlayerData.currentHornsID }, Enumerable.Range(0, 3).Where(i => model.horns[i].activeSelf));
            Assert.True(me.GetComponentInChildren<Renderer>().enabled);
            Place(me, new Vector3(0, 0, 30), Vector3.forward);
            Game.Until(() => me.playerState == PlayerManager.PlayerState.isDead, 5, "death");
            // includeInactive is true, so renderers on hidden children are checked too.
            Assert.All(me.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
        }

        [Fact]
        public void EdgeTiles_StayInDeathmatch()
        {
            Match();
            Loop.Run(10f);
            // In the default match, 10 s pass without any edge tile detaching.
            Assert.DoesNotContain(Game.FindAll<DetachedTerrainTileController>(), t => t.isDetached);
        }

        [Fact]
        public void SinkingTile_StaysUntilARamStepsOnIt_ThenSinksAndDissolvesInTheDeathTrigger()
        {
            Match(map: Map.BlockMap1);
            var tile = GameObject.Find("Tile8").transform;
            Loop.Run(1f);
            // With no ram on it, the tile stays at the origin.
            Assert.Equal(Vector3.zero, tile.position);
            Game.Local.LockMovement();
            Place(Game.Local, new Vector3(-5, 0, 3), Vector3.forward);
            Loop.Run(0.5f);
            // Half a second after the ram steps on it, the tile has sunk to y between −10.5 and
            // −8.5.
            Assert.InRange(tile.position.y, -10.5f, -8.5f);
            Game.Until(() => Game.Find<DissolveObject>() != null, 2, "dissolving");
            Game.Until(() => GameObject.Find("SinkingTop8") == null, 3, "ice gone");
        }

        [Fact]
        public void FracturedTile_CracksThenCountsDownFasterUnderWeight_ThenCollapses()
        {
            Game.ToMenu();
            // A whole box is built here with two child chunk boxes at x = −1 and +1, which stand
            // for the fractured pieces.
            var whole = Box("FracturedTile", null, Vector3.zero, new Vector3(4, 1, 2), new Vector3(0, -0.5f, 0));
            var fractured = whole.AddComponent<FracturedObject>();
            fractured.SingleMeshObject = whole;
            var chunks = new[] { -1, 1 }.Select(x => Box("Chunk", whole.transform, new Vector3(x, 0, 0), new Vector3(2, 1, 2), new Vector3(0, -0.5f, 0))).ToArray();
            foreach (var c in chunks) c.AddComponent<FracturedChunk>();
            // The whole box's collider is turned off, so only the chunks' colliders remain.
            whole.GetComponent<BoxCollider>().enabled = false;
            var tile = whole.AddComponent<Tile>();
            tile.crackMaterial = Material("Crack");
            Loop.Step();
            tile.StartCracking();
            Loop.Run(1f);
            // One second after cracking starts, timeToFall reads 9.
            Assert.Equal(9, tile.timeToFall, 1);
            var ram = Box("Ram", null, new Vector3(1, 0.2f, 0), Vector3.one, new Vector3(0, 0.5f, 0));
            ram.tag = "Player";
            ram.AddComponent<Rigidbody>().mass = 100;
            Loop.Run(0.5f);
            float before = tile.timeToFall;
            Loop.Run(1f);
            // With a 100-mass ram on it, one second takes 2 off timeToFall, twice the normal rate.
            Assert.Equal(before - 2, tile.timeToFall, 1);
            Object.Destroy(ram);
            // At most about 6.5 s remain here (≤ 8.5 at the ram's landing, minus 2), so the normal
            // countdown finishes within the 8 s wait.
            Game.Until(() => tile.timeToFall <= 0, 8, "countdown");
            Loop.Step();
            // On collapse, every chunk is detached from the tile.
            Assert.All(chunks, c => Assert.Null(c.transform.parent));
        }

        [Fact]
        public void Props_PiecesFlyApartThenShrinkAway_ASinglePieceFliesWhole()
        {
            Match(map: Map.DesertMap);
            var palm = GameObject.Find("Palm");
            var pieces = palm.GetComponentsInChildren<Rigidbody>();
            // The RPC passes a force of 300 and the palm's own position to every client.
            palm.GetPhotonView().RPC("Destroy", RpcTarget.All, 300f, palm.transform.position);
            Loop.Run(0.2f);
            Assert.All(pieces, p => Assert.True(p.velocity.magnitude > 1));
            var stone = Box("Stone", null, new Vector3(0, 0, -3), Vector3.one, new Vector3(0, 0.5f, 0));
            stone.AddComponent<Rigidbody>().isKinematic = true;
            // The force comes from z = −4, one unit behind the stone at z = −3, so the single
            // piece should fly whole along +z.
            stone.AddComponent<DestroyableObject>().Destroy(300f, new Vector3(0, 0, -4));
            Loop.Run(0.2f);
            Assert.True(stone.GetComponent<Rigidbody>().velocity.z > 1);
            Assert.Equal(13, stone.layer);
            Loop.Run(7f);
            // After 7 s every piece and the stone have been destroyed, which Unity's == null
            // reports.
            Assert.All(pieces, p => Assert.True(p == null));
            Assert.True(stone == null);
        }

        [Fact]
        public void OrthoCamera_WeighsTheLocalRamThreeTimes_LeavesOutTheFallen()
        {
            Match(map: Map.DesertMap);
            var (me, a, b) = (Game.Local, Bots[0], Bots[1]);
            me.LockMovement();
            Place(me, new Vector3(-6, 0, -1), Vector3.forward);
            Place(a, new Vector3(6, 0, -1), Vector3.forward);
            Place(b, new Vector3(0, 0, 6), Vector3.forward);
            Loop.Run(2f);
            var cam = Game.Find<OrthoCamCenterController>().transform;
            // The expected point counts the local ram three times and each other ram once, then
            // moves 0.4 of the way from the local ram toward that average. With me at (−6,0,−1), a
            // at (6,0,−1) and b at (0,0,6), the average is (−12,0,2)/5 = (−2.4,0,0.4), and the
            // lerp gives (−4.56,0,−0.44).
            Vector3 At(params PlayerManager[] others) => Vector3.Lerp(me.transform.position,
                (me.transform.position * 3 + others.Aggregate(Vector3.zero, (sum, o) => sum + o.transform.position)) / (3 + others.Length), 0.4f);
            Assert.True(Vector3.Distance(At(a, b), cam.position) < 0.05f);
            // Moving a to z = 30 makes it fall, after which only b is weighed with the local ram.
            Place(a, new Vector3(0, 0, 30), Vector3.forward);
            Loop.Run(2f);
            Assert.True(Vector3.Distance(At(b), cam.position) < 0.05f);
        }

        [Fact]
        public void GroupCamera_FramesThePlayersAndTheFieldCentre_BillboardFacesTheCamera()
        {
            Match(map: Map.DesertMap);
            foreach (var ram in Game.FindAll<PlayerManager>()) ram.LockMovement();
            var group = new GameObject("GroupCamera").AddComponent<CameraController>();
            group.minOffset = group.maxOffset = new Vector3(0, 10, -10);
            group.SetTerrain(Game.Find<TerrainManager>());
            Loop.Run(15f);
            var rams = Game.FindAll<PlayerManager>();
            // Dividing by one more than the number of rams adds the field centre at the origin as
            // one more point. With three rams, the centre is their sum divided by 4.
            var centre = rams.Aggregate(Vector3.zero, (sum, r) => sum + r.transform.position) / (rams.Length + 1);
            // With min and max offset both (0, 10, −10), the camera sits exactly at centre plus
            // that offset.
            Assert.True(Vector3.Distance(centre + group.minOffset, group.transform.position) < 0.1f);
            var tag = new GameObject("NameTag").AddComponent<CameraFacer>();
            tag.parent = Game.Local.transform;
            Loop.Step();
            var toCamera = (Camera.main.transform.position - Game.Local.transform.position).normalized;
            // The name tag sits one unit from its ram, toward the main camera.
            Assert.True(Vector3.Distance(Game.Local.transform.position + toCamera, tag.transform.position) < 0.01f);
        }

        [Fact]
        public void RamModelChoice_WrapsBothWays_AndIsRemembered()
        {
            Game.ToMenu();
            GameController.Instance.currentRamIndex = 1;
            var rams = Enumerable.Range(0, 3).Select(i => Add<Animator>("Ram" + i).gameObject).ToList();
            var holder = Go("Rams");
            // The holder stays inactive until ramObjects is set, because Unity defers Awake and
            // OnEnable of a component added to an inactive object until it is activated.
            holder.SetActive(false);
            var choice = holder.AddComponent<LocalMeshController>();
            choice.ramObjects = rams;
            holder.SetActive(true);
            int[] Shown() => Enumerable.Range(0, 3).Where(i => rams[i].activeSelf).ToArray();
            Assert.Equal(new[] { 1 }, Shown());
            choice.ChangeModelToNext();
            choice.ChangeModelToNext();
            // Starting from 1, two steps forward go to 2 and then wrap around to 0.
            Assert.Equal(new[] { 0 }, Shown());
            choice.ChangeModelToPrevious();
            // One step back from 0 wraps around to 2, and the choice is written back to
            // currentRamIndex.
            Assert.Equal(new[] { 2 }, Shown());
            Assert.Equal(2, GameController.Instance.currentRamIndex);
        }

        [Fact]
        public void Elevator_CarriesARamOnItsPadUpAndComesBack_BushHidesTheRam()
        {
            Match(map: Map.BlockMap1);
            var me = Game.Local;
            var lift = GameObject.Find("Elevator").transform;
            me.LockMovement();
            Place(me, new Vector3(-5, 0, -5), Vector3.forward);
            Loop.Run(2f);
            // Two seconds after the ram steps on the pad, the lift is partway up, between 3.5 and
            // 4.5.
            Assert.InRange(lift.position.y, 3.5f, 4.5f);
            // The exact comparison expects the lift to stop at exactly 8.84.
            Game.Until(() => lift.position.y == 8.84f, 3, "elevator at the top");
            // Moving the ram off the pad lets the lift return to exactly 0.
            Place(me, new Vector3(0, 0, -5), Vector3.forward);
            Game.Until(() => lift.position.y == 0, 8, "elevator back down");
            // The desert map is loaded for the bush check.
            Match(map: Map.DesertMap);
            Game.Local.LockMovement();
            Place(Game.Local, new Vector3(-5, 0, 5), Vector3.forward);
            Loop.Run(0.1f);
            // At (−5, 0, 5) the ram is in a bush, and at (−1, 0, 5) it is not.
            Assert.True(Game.Local.InBush);
            Place(Game.Local, new Vector3(-1, 0, 5), Vector3.forward);
            Loop.Run(0.1f);
            Assert.False(Game.Local.InBush);
        }
    }
}
