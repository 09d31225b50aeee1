using System.Collections.Generic;
using System.Linq;
using CommandPattern;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>The prefab builders, one for each prefab the game instantiates or loads by name.</summary>
    public static class Prefabs
    {
        // The project's layers: floor colliders, rams, mud, feet, broken pieces (13, by number in the code) and the cannon's
        // rocks.
        public const int Terrain = 8, Player = 9, Mud = 10, Foot = 11, Pieces = 13, Rocks = 14;

        public static void Register()
        {
            Loop.RegisterLayer("Terrain", Terrain);
            Loop.RegisterLayer("Player", Player);
            Loop.RegisterLayer("Mud", Mud);
            Loop.RegisterLayer("Foot", Foot);
            Loop.RegisterLayer("Pieces", Pieces);
            // The collision matrix: mud only feels rams, feet only the floor, broken pieces do not push rams, rocks fired
            // together do not hit each other.
            for (int layer = 0; layer < 32; layer++)
            {
                if (layer != Player) Physics.IgnoreLayerCollision(Mud, layer);
                if (layer != Terrain) Physics.IgnoreLayerCollision(Foot, layer);
            }
            Physics.IgnoreLayerCollision(Pieces, Player);
            Physics.IgnoreLayerCollision(Rocks, Rocks);

            Loop.RegisterPrefab("Player", () => Ram(false));
            Loop.RegisterPrefab("Bot", () => Ram(true));
            Loop.RegisterPrefab("RamHitParticleSystem", () => Effect("RamHitParticleSystem", false));
            Loop.RegisterPrefab("SmallExplosion", () => Effect("SmallExplosion", true));
            Loop.RegisterPrefab("RockExplosion", () => Effect("RockExplosion", true));
            Loop.RegisterPrefab("Coin", Pickup<Coin>);
            Loop.RegisterPrefab("Food", Pickup<Food>);
            Loop.RegisterPrefab("InvulnerableCollectible", Pickup<Invulnerable>);
            Loop.RegisterPrefab("InfiniteStaminaCollectible", Pickup<InfiniteStaminaCollectible>);
            Loop.RegisterPrefab("BlindCollectible", Pickup<BlindCollectible>);
            Loop.RegisterPrefab("QuickTurningCollectible", Pickup<QuickTurningCollectible>);
            Loop.RegisterPrefab("ControlSwapCollectible", Pickup<ControlSwapCollectible>);
            Loop.RegisterPrefab("TrapCollectible", () =>
            {
                var trap = Pickup<TrapCollectible>().GetComponent<TrapCollectible>();
                trap.LeftWing = Go("LeftWing", trap.transform);
                trap.RightWing = Go("RightWing", trap.transform);
                return trap.gameObject;
            });
            Loop.RegisterPrefab("Cart", Cart);
            Loop.RegisterPrefab("Rock", () =>
            {
                var rock = Go("Rock");
                rock.layer = Rocks;
                rock.AddComponent<PhotonView>();
                rock.AddComponent<Rigidbody>();
                rock.AddComponent<SphereCollider>().radius = 0.4f;
                rock.AddComponent<RockController>();
                return rock;
            });
            Loop.RegisterPrefab("BirdPoo", () =>
            {
                var poo = Box("BirdPoo", null, Vector3.zero, new Vector3(0.3f, 0.1f, 0.3f), new Vector3(0, 0.05f, 0));
                poo.AddComponent<PhotonView>();
                poo.AddComponent<Rigidbody>().mass = 0.1f;
                poo.AddComponent<BirdPoo>();
                return poo;
            });
        }

        /// <summary>
        /// A ram: its pivot at the bottom of its solid box, a slightly larger trigger for ram contacts, the dash with its
        /// stamina cost, the model with its animator states, the arrow indicator with the stamina ring, the showcase
        /// camera and the blind mask. Bots steer with MoveTo and BotManager instead of the player's input.
        /// </summary>
        static GameObject Ram(bool bot)
        {
            var ram = Go(bot ? "Bot" : "Player");
            ram.tag = "Player";
            ram.layer = Player;
            ram.AddComponent<PhotonView>();
            ram.AddComponent<PhotonRigidbodyView>();
            var body = ram.AddComponent<Rigidbody>();
            body.drag = 0.5f;
            body.constraints = RigidbodyConstraints.FreezeRotation;
            var solid = ram.AddComponent<BoxCollider>();
            solid.center = new Vector3(0, 0.4f, 0);
            solid.size = new Vector3(0.8f, 0.8f, 1.2f);
            // No grip of its own: the ram's run holds it on course, and in a slide it glides on.
            solid.sharedMaterial = new PhysicMaterial { dynamicFriction = 0f, frictionCombine = PhysicMaterialCombine.Minimum };
            var contact = ram.AddComponent<BoxCollider>();
            contact.isTrigger = true;
            contact.center = new Vector3(0, 0.45f, 0);
            contact.size = new Vector3(1f, 0.9f, 1.4f);

            var model = Go("Model", ram.transform);
            model.AddComponent<MeshFilter>().mesh = new Mesh { name = "Ram", bounds = new Bounds(solid.center, solid.size) };
            var look = model.AddComponent<MeshRenderer>();
            var animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController().AddState("idle").AddState("ram_run", 0.6f, "running",
                ScriptableObject.CreateInstance<RamAnimatorEvents>()).AddState("Dash", 0.5f, "dash").AddState("slide", 0.5f);
            animator.SetFloat("runSpeed", 1f);
            model.AddComponent<RamAnimatorController>();
            var switcher = ram.AddComponent<ModelSwitcher>();
            switcher.faces = Enumerable.Range(0, 3).Select(i => Go("Face" + i, model.transform)).ToList();
            switcher.horns = Enumerable.Range(0, 3).Select(i => Go("Horns" + i, model.transform)).ToList();
            switcher.materialSets = Enumerable.Range(0, 3).Select(i => Material()).ToList();
            switcher.bodyRenderers = new List<Renderer> { look };
            var foot = Go("Foot", model.transform);
            foot.layer = Foot;
            var footCollider = foot.AddComponent<SphereCollider>();
            footCollider.isTrigger = true;
            footCollider.radius = 0.1f;
            var footprint = foot.AddComponent<Footprint>();
            footprint.footprintPrefab = Loop.BuildAsset(() => Go("Footprint").AddComponent<SpriteRenderer>().gameObject);
            footprint.layersToSpawnOn = LayerMask.GetMask("Terrain");

            var dust = Add<ParticleSystem>("Dust", ram.transform);
            dust.gameObject.AddComponent<RamSmokeController>();
            var arrow = Add<ArrowIndicator>("ArrowIndicator", ram.transform);
            arrow.blobShadow = Add<BlobShadow>("BlobShadow", ram.transform);
            arrow.blobShadow.gameObject.AddComponent<SpriteRenderer>();
            arrow.blobShadow._layerMask = LayerMask.GetMask("Terrain");
            arrow.playerUIObjectPrefab = Loop.BuildAsset(() =>
            {
                var ui = Go("PlayerUI");
                Image("StaminaRing", ui.transform).gameObject.AddComponent<RadialStaminaIndicator>();
                return ui;
            });
            Add<Camera>("ShowcaseCamera", ram.transform);
            var mask = Go("BlindMask", ram.transform);
            mask.AddComponent<MeshRenderer>().sharedMaterial = Material("Mask");
            var blind = mask.AddComponent<MaskController>();
            mask.SetActive(false);

            var manager = ram.AddComponent<PlayerManager>();
            manager.isBot = bot;
            manager.arrowIndicator = arrow;
            manager.HitParticleSystem = Loop.LoadAsset("RamHitParticleSystem");
            var dash = ram.AddComponent<DashCommandReceiver>();
            dash.dustParticle = dust;
            dash.bubbleParticle = Add<ParticleSystem>("Bubbles", ram.transform);
            dash.targetAnimator = animator;
            Set(dash, "_manaCostPerSec", 33f);
            dash.minManaToDash = 20f;
            if (!bot) ram.AddComponent<InputHandler>().dashCommandReceiver = dash;
            ram.AddComponent<PlayerCollisionHandler>();
            var bounce = ram.AddComponent<CollisionHandler>();
            Set(bounce, "HitParticleSystem", manager.HitParticleSystem);
            // A bounce (half of it, two thirds while dashing) throws the 1 kg ram back a few units, as a rock's blast does;
            // a rammed prop breaks with a quarter of it.
            bounce.fullBounceForce = 24f;
            ram.AddComponent<PowerUpManager>().blindMask = blind;
            if (bot)
            {
                ram.AddComponent<MoveTo>();
                ram.AddComponent<BotManager>();
            }
            return ram;
        }

        /// <summary>A particle effect that removes itself; networked ones (Photon-instantiated) through the network.</summary>
        static GameObject Effect(string name, bool networked)
        {
            var effect = Go(name);
            effect.AddComponent<ParticleSystem>();
            if (networked) effect.AddComponent<PhotonView>().gameObject.AddComponent<DestroyMePhoton>();
            else effect.AddComponent<DestroyMe>();
            return effect;
        }

        /// <summary>A pickup: a trigger sphere resting on the floor, with its payload (the PhotonView comes with it).</summary>
        static GameObject Pickup<T>() where T : Collectible
        {
            var pickup = Go(typeof(T).Name);
            var sphere = pickup.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.5f;
            pickup.AddComponent<T>();
            return pickup;
        }

        /// <summary>The mine cart: pushed along -z by the master, four wheels that fly off when it blows up next to a ram.</summary>
        static GameObject Cart()
        {
            var cart = Go("Cart");
            cart.tag = "Cart";
            cart.AddComponent<PhotonView>();
            var body = cart.AddComponent<Rigidbody>();
            body.mass = 20f;
            body.drag = 4f;
            body.constraints = RigidbodyConstraints.FreezeRotation;
            var controller = cart.AddComponent<CartController>();
            // Its colliders are tagged too: the tunnel door closes on the collider that enters it.
            controller.body = Box("Body", cart.transform, new Vector3(0, 0.3f, 0), new Vector3(1.2f, 0.8f, 1.8f), new Vector3(0, 0.4f, 0));
            controller.body.tag = "Cart";
            // The cart's bounds on its root: the death trigger removes the object whose collider enters it.
            var bounds = cart.AddComponent<BoxCollider>();
            (bounds.center, bounds.size, bounds.isTrigger) = (new Vector3(0, 0.7f, 0), new Vector3(1.2f, 0.8f, 1.8f), true);
            controller.explosionForce = 6f;
            controller.explosionParticle = Add<ParticleSystem>("Explosion", cart.transform);
            var corners = new[] { new Vector3(-0.6f, 0.3f, 0.6f), new Vector3(0.6f, 0.3f, 0.6f), new Vector3(-0.6f, 0.3f, -0.6f), new Vector3(0.6f, 0.3f, -0.6f) };
            controller.wheelColliders = corners.Select((p, i) =>
            {
                var wheel = Add<WheelCollider>("WheelCollider" + i, cart.transform, p);
                wheel.radius = 0.3f;
                wheel.tag = "Cart";
                return wheel;
            }).ToArray();
            controller.wheelModels = corners.Select((p, i) =>
            {
                var model = Box("Wheel" + i, cart.transform, p, new Vector3(0.2f, 0.6f, 0.6f));
                model.GetComponent<BoxCollider>().enabled = false;
                model.AddComponent<Rigidbody>().isKinematic = true;
                model.layer = Pieces;
                return model.transform;
            }).ToArray();
            return cart;
        }
    }
}
