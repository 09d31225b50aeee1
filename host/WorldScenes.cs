using System.Collections.Generic;
using System.Linq;
using EZCameraShake;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Build;
using static Host.Prefabs;

namespace Host
{
    /// <summary>
    /// The world's scenes: the three match maps and the tutorial's island. A match map is a floor of nine tiles
    /// (5 x 5, their pivots at the map's centre) under the "Terrain" root that gathers them, four spawn points on the
    /// side tiles, two pickup spawn points over the centre, the death trigger below and the orthographic camera;
    /// each map adds its own props.
    /// </summary>
    static partial class Scenes
    {
        const float TileSize = 5f;
        // Tile 0 is the centre, 1-4 the sides (north, east, south, west), 5-8 the corners; the highest index breaks off first.
        static readonly Vector3[] Cells =
        {
            new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 0), new Vector3(0, 0, -1), new Vector3(-1, 0, 0),
            new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1), new Vector3(-1, 0, 1)
        };

        static void RegisterWorld()
        {
            Loop.RegisterScene("DesertMap", DesertMap);
            Loop.RegisterScene("WinterMap", WinterMap);
            Loop.RegisterScene("BlockMap1", BlockMap1);
            Loop.RegisterScene("TutorialMap", TutorialMap);
        }

        /// <summary>Sand: the bird, a cactus and a palm that break, a tree, a bush to hide in and a mud pool.</summary>
        static void DesertMap()
        {
            var tiles = Map();
            var bird = Go("Bird", null, new Vector3(0, 12, 0)).AddComponent<BirdController>();
            bird.WinnerPosition = Object.FindObjectOfType<TerrainManager>().winnerTransform;
            bird.birdAnimator = Add<Animator>("BirdModel", bird.transform);
            bird.birdAnimator.runtimeAnimatorController = new RuntimeAnimatorController().AddState("fly");

            Breakable("Cactus", tiles[5], new Vector3(5, 0, 5), ("CactusBody", new Vector3(0.6f, 1.6f, 0.6f)), ("CactusTop", new Vector3(0.4f, 0.6f, 0.4f)));
            var palm = Breakable("Palm", tiles[7], new Vector3(-5, 0, -5), ("Trunk", new Vector3(0.4f, 1.5f, 0.4f)), ("Crown", new Vector3(1.4f, 0.5f, 1.4f)));
            foreach (Transform piece in palm.transform)
            {
                piece.gameObject.AddComponent<LeafController>();
                var burst = Add<ParticleSystem>("Burst", piece);
                burst.gameObject.AddComponent<ParticleSystemRenderer>();
                burst.gameObject.SetActive(false);
            }
            var tree = Plant<TreeController>("Tree", tiles[6], new Vector3(5, 0, -5), false);
            tree.tag = "Tree";
            tree.gameObject.AddComponent<PhotonView>();
            tree.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            Plant<Bush>("Bush", tiles[8], new Vector3(-5, 0, 5), true);
            var mud = Box("Mud", tiles[2], new Vector3(5, 0, 1.6f), new Vector3(1.5f, 0.2f, 1.5f), trigger: true);
            mud.layer = Prefabs.Mud;
            mud.AddComponent<Mud>();
        }

        /// <summary>
        /// Snow: the lever opens the tunnel door, sends the mine cart across the floor, lights the lamp and calls Santa;
        /// one corner is thin ice that sinks under a ram and dissolves; the camera has the post effect; the other pickups.
        /// </summary>
        static void WinterMap()
        {
            var tiles = Map(7, false, "Coin", "Food", "QuickTurningCollectible", "ControlSwapCollectible", "TrapCollectible");
            var lever = Lever(tiles[5], new Vector3(5, 0, 5));

            // The tunnel north of the floor: its own ground, the door (in its frame's units, as the door's code moves it)
            // and the cart spawner inside.
            var tunnel = Box("TunnelFloor", null, new Vector3(0, 0, 10.25f), new Vector3(3, 1, 4.5f), new Vector3(0, -0.5f, 0));
            tunnel.layer = Terrain;
            var frame = Go("TunnelDoorFrame", null, new Vector3(0, -2, 8.25f));
            frame.transform.localScale = Vector3.one * 0.01f;
            var door = Box("TunnelDoor", frame.transform, new Vector3(0, 200, 0), new Vector3(300, 400, 50), new Vector3(0, 200, 0));
            var doorway = door.AddComponent<BoxCollider>();
            doorway.isTrigger = true;
            doorway.center = new Vector3(0, -100, 0);
            doorway.size = new Vector3(300, 600, 100);
            var tunnelDoor = door.AddComponent<TunnelDoor>();
            var spawner = Go("CartSpawner", null, new Vector3(0, 0.05f, 11));
            spawner.transform.rotation = Quaternion.LookRotation(Vector3.back);
            spawner.AddComponent<PhotonView>();
            var carts = spawner.AddComponent<CartSpawner>();

            var lamp = Go("Lamp", tiles[6], new Vector3(5.5f, 2, -5.5f)).AddComponent<Lamp>();
            lamp.leftDeviation = -20;
            lamp.rightDeviation = 20;
            lamp.lightOnMaterial = Material("LampOn");
            lamp.lightOffMaterial = Material("LampOff");
            lamp.lightSource = Go("LampBulb", lamp.transform);
            lamp.lightSource.AddComponent<MeshRenderer>().sharedMaterial = lamp.lightOffMaterial;
            lamp.lightObject = Go("LampLight", lamp.transform);
            lamp.lightObject.SetActive(false);

            var santa = Go("Santa", null, new Vector3(-30, 12, 20)).AddComponent<SantaIncoming>();
            santa.SantaPlace = Go("SantaPlace", null, new Vector3(-9, 4, 9)).transform;

            lever.onActivated.AddListener(carts.SpawnCart);
            lever.onActivated.AddListener(tunnelDoor.Open);
            lever.onActivated.AddListener(lamp.LightOn);
            lever.onActivated.AddListener(santa.SantaIsComing);
            lever.onReady.AddListener(lamp.LightOff);

            var post = Camera.main.gameObject.AddComponent<PostEffect>();
            post.shader = Shader.Find("PostEffect");
            post.EdgeDetectionMaterial = Material("EdgeDetection");
        }

        /// <summary>
        /// Blocks: a corner block stays put but sinks once a ram steps on it (the fractured crate on it bursts when its
        /// ground is gone), the elevator, the rock cannon, a block that shatters into cubes where it lands, and a step on the
        /// east side whose spawn point is on top, with a link that takes bots down its inner edge.
        /// </summary>
        static void BlockMap1()
        {
            var tiles = Map(sinking: 8);

            Box("Step", tiles[2], new Vector3(5, 0, 0), new Vector3(3, 1, 5), new Vector3(0, 0.5f, 0)).layer = Terrain;
            tiles[2].Find("SpawnPoint1").localPosition += Vector3.up;
            var link = Go("StepLink", tiles[2], new Vector3(3.75f, 1, 0));
            var linkTrigger = link.AddComponent<BoxCollider>();
            (linkTrigger.center, linkTrigger.size, linkTrigger.isTrigger) = (new Vector3(0, 0.5f, 0), new Vector3(0.5f, 1, 5), true);
            link.AddComponent<UnityEngine.AI.OffMeshLink>().endTransform = Go("StepLinkEnd", tiles[2], new Vector3(2, 0, 0)).transform;
            link.AddComponent<OffMeshLinkTrigger>();

            var crates = Go("Crates").AddComponent<DestroyableObjectsManager>();
            var crate = Go("Crate", crates.transform, new Vector3(-4.5f, 0.25f, 4.5f)).AddComponent<FracturedObject>();
            crate.SingleMeshObject = Go("CrateMesh", crate.transform);
            crate.SingleMeshObject.AddComponent<MeshRenderer>();
            for (int i = 0; i < 4; i++)
            {
                var chunk = Box("CrateChunk" + i, crate.transform, new Vector3(i % 2 - 0.5f, 0, i / 2 - 0.5f) * 0.5f, Vector3.one * 0.5f);
                chunk.tag = "DetachedTerrainTile";
                chunk.AddComponent<FracturedChunk>();
            }

            var elevator = Go("Elevator", tiles[7], new Vector3(-5, 0, -5));
            elevator.AddComponent<Rigidbody>().isKinematic = true;
            var platform = elevator.AddComponent<BoxCollider>();
            platform.center = new Vector3(0, -0.1f, 0);
            platform.size = new Vector3(1.8f, 0.2f, 1.8f);
            var lift = elevator.AddComponent<ElevatorController>();
            lift.elevatorActivator = Box("ElevatorPad", elevator.transform, Vector3.zero, new Vector3(1.6f, 0.5f, 1.6f), new Vector3(0, 0.25f, 0), true).AddComponent<ElevatorActivator>();
            lift.rightDoor = Go("ElevatorRightDoor", elevator.transform, new Vector3(0.9f, 1, 0));
            lift.leftDoor = Go("ElevatorLeftDoor", elevator.transform, new Vector3(-0.9f, 1, 0));
            lift.elevatorBase = Box("ElevatorBase", tiles[7], new Vector3(-5, 0, -5), new Vector3(1.8f, 0.2f, 1.8f), new Vector3(0, -0.1f, 0)).GetComponent<BoxCollider>();

            var cannon = Box("RockCannon", tiles[6], new Vector3(5, 0, -5), Vector3.one, new Vector3(0, 0.5f, 0), true);
            cannon.AddComponent<PhotonView>();
            cannon.AddComponent<RockCannon>().SpawnPoint = Go("RockSpawnPoint", cannon.transform, new Vector3(0, 1.5f, 0));

            Go("CubeExplosionPool").AddComponent<CubeExplosionPool>().primitivesCount = 27;
            var block = Box("FallingBlock", tiles[5], new Vector3(5, 4, 5), Vector3.one, new Vector3(0, 0.5f, 0));
            block.AddComponent<Rigidbody>().mass = 5f;
            block.AddComponent<CubeExplosion>().cubesInRow = 3;
        }

        /// <summary>
        /// The tutorial's island: a solid floor (no tiles to break), spawn points for the player (0) and the two bots
        /// (1 in front of the player, 2 facing it), three coin points in the player's way, and the lesson windows.
        /// </summary>
        static void TutorialMap()
        {
            // Long behind the player's spawn (a rammed ram flies far back), short ahead of it (running on for 10 s without
            // turning leaves it).
            var terrain = Arena(new Bounds(new Vector3(0, 0, -6), new Vector3(32, 10, 22)));
            var island = Box("Island", terrain, Vector3.zero, new Vector3(32, 1, 22), new Vector3(0, -0.5f, -6));
            island.tag = "Terrain";
            island.layer = Terrain;
            Spawn(0, terrain, new Vector3(0, 0, -6), Vector3.forward);
            Spawn(1, terrain, new Vector3(0, 0, -2), Vector3.forward);
            Spawn(2, terrain, new Vector3(0, 0, 1.5f), Vector3.back);
            Spawn(3, terrain, new Vector3(6, 0, -4), Vector3.left);
            var coins = new[] { -3.5f, -1f, 1.5f }.Select(z => PickupPoint(terrain, new Vector3(0, 0.5f, z), false)).ToList();

            var canvas = Add<Canvas>("TutorialCanvas").transform;
            var tutorial = canvas.gameObject.AddComponent<TutorialController>();
            tutorial.topCameraTarget = Go("TopCameraTarget", null, new Vector3(0, 0, 4)).transform;
            tutorial.timerTextPosition = (RectTransform)Ui("TimerPosition", canvas).transform;
            tutorial.helloWindow = Window("Welcome", canvas, "Welcome to the arena! Rams run on their own: learn to steer, dash and push.", true, false);
            tutorial.endWindow = Window("End", canvas, "You finished the tutorial!", true, false);
            tutorial.endWindow2 = Window("End2", canvas, "Now push other rams off the floor in a real match.", true, false);
            foreach (var window in new[] { tutorial.helloWindow, tutorial.endWindow, tutorial.endWindow2 })
                window.GetComponentInChildren<Button>(true).onClick.AddListener(window.Hide);
            Button("SkipTutorialButton", canvas, "Skip tutorial", tutorial.SkipTutorial);

            var controls = Ui("TutorialControls", canvas, false).AddComponent<Tutorial>();
            Text("TurnControls", controls.transform, "Hold A or D to turn");
            controls.dashHint = Text("DashControls", controls.transform, "Hold W to dash").gameObject;
            var movement = Lesson<MovementLesson>("Movement", canvas, "Your ram runs forward by itself. Hold A or D to turn and stay on the island for 10 seconds.");
            movement.controls = controls;
            var dash = Lesson<DashLesson>("Dash", canvas, "Hold W to charge a dash. Dash for 2 seconds in all.");
            dash.controls = controls;
            var ram = Lesson<RamLesson>("Ram", canvas, "A ram stands in front of you. Hold W to dash into it and push it off the island.");
            var pickup = Lesson<PickupTutorial>("Pickup", canvas, "Coins appear one after another. Run over them to pick them up.");
            pickup.collectibleSpawnPoints = coins;
            var battle = Lesson<RamBattleTutorial>("Battle", canvas, "A heavy ram comes for you. Dash into it with W and push it off the island!");
            tutorial.lessons = new Lesson[] { movement, dash, ram, pickup, battle };
        }

        /// <summary>
        /// A match map's floor, spawn points and pickup points; returns the tiles. The sinking tile (if any) sinks once a
        /// ram touches it; a fixed one points its way at its own centre, so it is neither scattered nor pushed off, does
        /// not bob, and is the last the crumbling picks.
        /// </summary>
        static Transform[] Map(int sinking = -1, bool fixedInPlace = true, params string[] pickups)
        {
            var terrain = Arena(new Bounds(Vector3.zero, new Vector3(20, 10, 20)));
            var tiles = Cells.Select((cell, i) => Tile(terrain, i, cell * TileSize, i == sinking)).ToArray();
            // The centre tile's pivot is its own centre, so it is scattered and pushed off toward a point of its own.
            tiles[0].GetComponent<DetachedTerrainTileController>().customDirection = Go("CentreTileWay", terrain, new Vector3(0, 0, -30)).transform;
            if (sinking >= 0 && fixedInPlace)
            {
                var block = tiles[sinking].GetComponent<DetachedTerrainTileController>();
                block.customDirection = Go("FixedTileCentre", terrain, Cells[sinking] * TileSize).transform;
                block.verticalVariationAmplitude = 0;
                block.index = -1;
            }
            for (int i = 0; i < 4; i++) Spawn(i, tiles[i + 1], Cells[i + 1] * TileSize, -Cells[i + 1]);
            PickupPoint(null, new Vector3(1.5f, 1, 1.5f), true, pickups).SpawnDelay = 5;
            PickupPoint(null, new Vector3(-1.5f, 1, -1.5f), true, "Coin").SpawnDelay = 5;
            return tiles;
        }

        /// <summary>What the tutorial and the maps share: the "Terrain" root with its TerrainManager and winner spot, the
        /// death trigger under the floor and the orthographic camera looking down at 45 degrees.</summary>
        static Transform Arena(Bounds field)
        {
            var terrain = Go("Terrain");
            terrain.tag = "Terrain";
            var manager = terrain.AddComponent<TerrainManager>();
            manager.playingFieldBounds = field;
            manager.winnerTransform = Go("WinnerSpot", terrain.transform).transform;
            var death = Add<BoxCollider>("DeathTrigger", null, new Vector3(0, -10, 0));
            death.isTrigger = true;
            death.size = new Vector3(400, 8, 400);
            death.gameObject.AddComponent<DeathTrigger>().DissolveMat = Material("Dissolve");
            var rig = Go("CameraRig");
            rig.transform.rotation = Quaternion.Euler(45, 0, 0);
            rig.AddComponent<OrthoCamCenterController>();
            var camera = Add<Camera>("MainCamera", rig.transform, new Vector3(0, 0, -20));
            camera.tag = "MainCamera";
            camera.orthographic = true;
            camera.gameObject.AddComponent<CameraShaker>();
            return terrain.transform;
        }

        /// <summary>
        /// A floor tile: its pivot at the map's centre and its box at the cell, tagged and on the Terrain layer, kinematic,
        /// bobbing in the lobby, with the dust played when it lands or cracks. Thin ice keeps its box on a child tagged
        /// "DetachedTerrainTile", which the death trigger dissolves when the tile sinks into it.
        /// </summary>
        static Transform Tile(Transform terrain, int index, Vector3 cell, bool sinks)
        {
            var size = new Vector3(TileSize, 1, TileSize);
            var centre = cell + Vector3.down * 0.5f;
            var tile = sinks ? Go("Tile" + index, terrain) : Box("Tile" + index, terrain, Vector3.zero, size, centre);
            if (sinks)
            {
                tile.AddComponent<MeshFilter>().mesh = new Mesh { name = tile.name, bounds = new Bounds(centre, size) };
                tile.AddComponent<MeshRenderer>();
                var ice = Box("SinkingTop" + index, tile.transform, Vector3.zero, size, centre);
                ice.tag = "DetachedTerrainTile";
                ice.layer = Terrain;
            }
            tile.tag = "TerrainTile";
            tile.layer = Terrain;
            tile.AddComponent<PhotonView>();
            tile.AddComponent<Rigidbody>().isKinematic = true;
            var controller = tile.AddComponent<DetachedTerrainTileController>();
            controller.index = index;
            controller.appliedVerticalVelocity = Curve(0, 0, 0.25f, 0.25f, 0.75f, -0.25f, 1, 0);
            controller.isDisconnectedFromMain = sinks;
            var dust = Add<ParticleSystem>("Dust", Go("Particles", tile.transform, cell).transform);
            dust.gameObject.AddComponent<TileParticleController>();
            return tile.transform;
        }

        static void Spawn(int id, Transform parent, Vector3 position, Vector3 facing)
        {
            var point = Go("SpawnPoint" + id, parent, position);
            point.tag = "SpawnPoint";
            point.transform.rotation = Quaternion.LookRotation(facing);
            point.AddComponent<SpawnPoint>().id = id;
        }

        /// <summary>A pickup spawn point; in a match it drops onto the floor when the game starts (kinematic until then).</summary>
        static CollectibleSpawnPoint PickupPoint(Transform parent, Vector3 position, bool drops, params string[] kinds)
        {
            var point = Go("CollectibleSpawnPoint", parent, position);
            if (drops) point.AddComponent<Rigidbody>().isKinematic = true;
            point.AddComponent<SphereCollider>().isTrigger = true;
            var spawner = point.AddComponent<CollectibleSpawnPoint>();
            if (kinds.Length > 0) spawner.AvailableCollectibles = kinds.ToList();
            return spawner;
        }

        /// <summary>A prop that breaks when a dashing ram hits it: its pieces (kinematic until then) fly apart.</summary>
        static DestroyableObject Breakable(string name, Transform tile, Vector3 position, params (string name, Vector3 size)[] pieces)
        {
            var prop = Go(name, tile, position);
            prop.AddComponent<PhotonView>();
            float height = 0;
            foreach (var (piece, size) in pieces)
            {
                var part = Box(piece, prop.transform, new Vector3(0, height, 0), size, new Vector3(0, size.y / 2, 0));
                part.tag = "DestroyableObject";
                var body = part.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.mass = 0.4f;
                height += size.y;
            }
            return prop.AddComponent<DestroyableObject>();
        }

        /// <summary>A tree (solid) or a bush (a trigger to hide in) with three leaves that shake.</summary>
        static T Plant<T>(string name, Transform tile, Vector3 position, bool trigger) where T : PlantController
        {
            var plant = Box(name, tile, position, new Vector3(1.2f, 2, 1.2f), Vector3.up, trigger);
            var controller = plant.AddComponent<T>();
            controller.shakeCurve = Curve(0, 0, 0.3f, 1, 1, 0);
            controller.Leaves = Enumerable.Range(0, 3).Select(i => Go(name + "Leaf" + i, plant.transform, new Vector3(i - 1, 2, 0))).ToArray();
            return controller;
        }

        static LeverController Lever(Transform tile, Vector3 position)
        {
            var lever = Box("Lever", tile, position, new Vector3(0.4f, 1.2f, 0.4f), new Vector3(0, 0.6f, 0));
            lever.AddComponent<PhotonView>();
            var controller = lever.AddComponent<LeverController>();
            controller.activatedXRotation = 60;
            return controller;
        }

        /// <summary>A tutorial window: its text and an OK button (named after the window); hidden ones start inactive,
        /// an end window starts active but shrunk to nothing (its lesson wires the button when it wakes).</summary>
        static PopupWindow Window(string name, Transform parent, string text, bool withButton, bool shrunk)
        {
            var window = Ui(name + "Window", parent, shrunk).AddComponent<PopupWindow>();
            Text(name + "Text", window.transform, text);
            if (withButton) Button(name + "Ok", window.transform, "OK");
            if (shrunk) window.transform.localScale = Vector3.zero;
            return window;
        }

        /// <summary>A lesson, inactive until the tutorial sets it up: its setup window (OK starts it), end window and
        /// restart notice.</summary>
        static T Lesson<T>(string name, Transform canvas, string text) where T : Lesson
        {
            var go = Ui(name + "Lesson", canvas, false);
            var lesson = go.AddComponent<T>();
            lesson.setupWindow = Window(name, go.transform, text, true, true);
            lesson.endWindow = Window(name + "End", go.transform, "Well done!", true, true);
            lesson.restartWindow = Window(name + "Restart", go.transform, "You fell off! The lesson starts again.", false, false);
            return lesson;
        }
    }
}
