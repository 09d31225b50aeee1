/*
 * Runs the game from text commands: Start resets the loop, registers scenes and prefabs and loads
 * the launcher, and each input line then presses keys, clicks or touches buttons, moves the
 * joystick, advances the clock or prints the screen. Every command that acts ends with at least
 * one Loop.Step, so the game reacts before the next line; quit or the end of input stops the read
 * loop.
 */
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Does the Unity player's part: registers the scenes and prefabs, loads "Launcher", runs the frame loop on the
    /// simulated clock and feeds the player's input from commands, one a line.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Start();
            string line;
            // The quit request is checked before each read, so no further line is read after it.
            while (!Loop.QuitRequested && (line = Console.ReadLine()) != null)
                if (!Execute(line)) break;
        }

        /// <summary>Registers every scene and prefab and loads the first scene.</summary>
        public static void Start()
        {
            // Scenes and prefabs are registered before the launcher loads, so its builder and the
            // assets it asks for by name are available.
            Loop.Reset();
            Scenes.Register();
            Prefabs.Register();
            Loop.LoadSceneNow("Launcher");
        }

        /// <summary>Runs one command; false for quit.</summary>
        public static bool Execute(string line)
        {
            // Empty parts are dropped, so extra spaces do not matter; a blank line, or one
            // starting with #, does nothing and is not echoed.
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return true;
            Loop.Output?.WriteLine("> " + line.Trim());
            // Numbers are read in the invariant culture, so 0.5 parses the same under any locale;
            // a missing argument throws IndexOutOfRangeException.
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            switch (a[0])
            {
                case "quit": return false;
                case "wait": Loop.Run(F(1)); break;
                case "hold":
                case "press":
                    // Key names ignore case, so w gives KeyCode.W.
                    var key = Key(a[1]);
                    Input.SetKey(key, true);
                    // hold keeps the key down for the given seconds and press for one frame;
                    // either way one more frame runs after the release, so the release is seen.
                    if (a[0] == "hold") Loop.Run(F(2)); else Loop.Step();
                    Input.SetKey(key, false);
                    Loop.Step();
                    break;
                case "click":
                    var button = Find<Button>(a[1]);
                    // FindObjectsOfType skips inactive objects, so a hidden button is reported and
                    // not clicked; when several share a name, the first found wins.
                    if (button == null) Loop.Output?.WriteLine($"no active button {a[1]}");
                    else ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                    Loop.Step();
                    break;
                case "touch":
                    // touch sends pointer down, runs the given seconds and then sends pointer up,
                    // for controls that act while pressed.
                    var side = Find<Button>(a[1]);
                    if (side == null) { Loop.Output?.WriteLine($"no active button {a[1]}"); break; }
                    ExecuteEvents.Execute(side.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    Loop.Run(F(2));
                    ExecuteEvents.Execute(side.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    Loop.Step();
                    break;
                case "stick":
                    Stick(F(1), F(2), F(3));
                    break;
                // focus and pause broadcast Unity's application messages with the parsed true or
                // false.
                case "focus": Loop.Broadcast("OnApplicationFocus", bool.Parse(a[1])); Loop.Step(); break;
                case "pause": Loop.Broadcast("OnApplicationPause", bool.Parse(a[1])); Loop.Step(); break;
                // Hands the name to PhotonNetwork's remote join or leave, then runs a frame.
                case "join": PhotonNetwork.StandInRemoteJoin(a[1]); Loop.Step(); break;
                case "leave": PhotonNetwork.StandInRemoteLeave(a[1]); Loop.Step(); break;
                // screen prints without stepping, so the clock does not move.
                case "screen": Loop.Output?.Write(Screen()); break;
                default: Loop.Output?.WriteLine($"unknown command: {a[0]}"); break;
            }
            return true;
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        static T Find<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

        /// <summary>Pushes the left joystick toward (x, z) for the given seconds, then lets go.</summary>
        static void Stick(float x, float z, float seconds)
        {
            // The touch point is the joystick's position plus (x, z) times 100, so stick 1 0 2
            // holds it 100 units to the right for 2 seconds; down, drag and up all share the same
            // data.
            var joy = Find<CommandPattern.VJoy>("LeftJoystickContainer");
            if (joy == null) { Loop.Output?.WriteLine("no joystick"); return; }
            var data = new PointerEventData(EventSystem.current)
            {
                position = (Vector2)joy.transform.position + new Vector2(x, z) * 100f
            };
            ExecuteEvents.Execute(joy.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(joy.gameObject, data, ExecuteEvents.dragHandler);
            Loop.Run(seconds);
            ExecuteEvents.Execute(joy.gameObject, data, ExecuteEvents.pointerUpHandler);
            Loop.Step();
        }

        /// <summary>What a player sees: the scene, the visible texts and buttons, and each player.</summary>
        public static string Screen()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"scene: {SceneManager.GetActiveScene().name}  time: {Time.time:F2}");
            void Texts<T>(Func<T, string> text) where T : Graphic
            {
                // A graphic counts as seen when it is active and enabled, not scaled to zero on x
                // and not blank; texts inside a button are left to the button line, which prints
                // its label.
                foreach (var t in UnityEngine.Object.FindObjectsOfType<T>())
                    if (t.isActiveAndEnabled && t.transform.lossyScale.x != 0 && !string.IsNullOrWhiteSpace(text(t)) && t.GetComponentInParent<Button>() == null)
                        sb.AppendLine($"text {t.name}: {text(t)}");
            }
            Texts<TMP_Text>(t => t.text);
            Texts<Text>(t => t.text);
            // Images show their sprite, and a bar how far it is filled.
            foreach (var i in UnityEngine.Object.FindObjectsOfType<Image>())
                if (i.isActiveAndEnabled && i.transform.lossyScale.x != 0 && (i.sprite != null || i.fillAmount < 1))
                    sb.AppendLine($"image {i.name}:{(i.sprite != null ? " " + i.sprite.name : "")}{(i.fillAmount < 1 ? $" filled {i.fillAmount:F2}" : "")}");
            foreach (var b in UnityEngine.Object.FindObjectsOfType<Button>())
            {
                // A window shrunk to nothing (a popup before it pops in) is not seen.
                if (!b.isActiveAndEnabled || b.transform.lossyScale.x == 0) continue;
                // The label is the first TextMeshPro text under the button, else the first uGUI
                // Text, else empty.
                string label = b.GetComponentInChildren<TMP_Text>()?.text ?? b.GetComponentInChildren<Text>()?.text ?? "";
                sb.AppendLine($"button {b.name}: {label}{(b.interactable ? "" : " (disabled)")}");
            }
            var gc = GameplayController.Instance;
            // Game and player lines appear only while a gameplay controller with a model exists,
            // and null players are skipped.
            if (gc != null && gc.gameModel != null)
            {
                sb.AppendLine($"game: {gc.gameState}, connected players: {gc.connectedPlayers}");
                foreach (var p in gc.gameModel.playersList.Where(p => p != null))
                    sb.AppendLine($"player {p.name}: at {p.transform.position}, {p.playerState}, kills {p.kills}, deaths {p.deaths}{(p.readyToPlay ? ", ready" : "")}");
            }
            return sb.ToString();
        }
    }
}
