using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game started in this process as the host starts it (its scene and prefab builders, the engine loop and
    /// the console commands), with an in-memory backend and its printout captured.
    /// </summary>
    public static class Game
    {
        static StringWriter output = new StringWriter();
        public static string Printed => output.ToString();

        /// <summary>A fresh engine and backend; the Launcher is loaded. A returning player has done the tutorial.</summary>
        public static void Start(bool returning = false, MatchMaker.GameMode mode = MatchMaker.GameMode.BotsOpen, bool devMode = false)
        {
            Environment.SetEnvironmentVariable("RAM_DEV_MODE", devMode ? "1" : null);
            Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", null);
            Environment.SetEnvironmentVariable("RAM_DEVICE_ID", "test-device");
            Environment.SetEnvironmentVariable("RAM_GAME_MODE", mode.ToString());
            Statics.Reset();
            output = new StringWriter();
            Loop.Output = output;
            Loop.Reset();
            UnityEngine.Random.InitState(1);
            Scenes.Register();
            Prefabs.Register();
            if (returning) SeedAccount(new Dictionary<string, string> { ["tutorialProgress"] = "4" });
            Loop.LoadSceneNow("Launcher");
        }

        /// <summary>Creates the device's account and writes user data, as an earlier run would have left them.</summary>
        public static void SeedAccount(Dictionary<string, string> data)
        {
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "test-device", CreateAccount = true }, r => { }, e => { });
            Loop.Step();
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, r => { }, e => { });
            Loop.Step();
        }

        /// <summary>Runs console commands, as a player types them.</summary>
        public static void Do(params string[] commands)
        {
            foreach (var c in commands) Program.Execute(c);
        }

        public static string Screen() => Program.Screen();
        public static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>Runs frames until the condition holds; fails the test when it does not within the time.</summary>
        public static void Until(Func<bool> condition, float seconds = 30f, string what = "condition")
        {
            if (!Loop.RunUntil(condition, seconds))
                throw new Xunit.Sdk.XunitException($"{what} not reached within {seconds} s; last output:\n" + Tail());
        }

        public static string Tail(int chars = 3000) => Printed.Length > chars ? Printed.Substring(Printed.Length - chars) : Printed;

        /// <summary>A returning player in the main menu.</summary>
        public static void ToMenu(MatchMaker.GameMode mode = MatchMaker.GameMode.BotsOpen, bool devMode = false)
        {
            Start(true, mode, devMode);
            Until(() => Scene == "SmallMainMenu_quavitia", 20, "main menu");
            Loop.Run(1f);
        }

        /// <summary>A returning player on a map, in the lobby or (running) with the match started; dev mode gives C its coin.</summary>
        public static GameplayController ToMatch(MatchMaker.GameMode mode = MatchMaker.GameMode.BotsOpen, bool running = true, bool devMode = false)
        {
            ToMenu(mode, devMode);
            Do("click PlayButton");
            Until(() => GameplayController.Instance != null && GameplayController.Instance.gameState == GameplayController.GameState.InLobby, 20, "lobby");
            if (running)
            {
                if (mode == MatchMaker.GameMode.BotsClosed || mode == MatchMaker.GameMode.RamRoyale) Do("click ReadyButton");
                Until(() => GameplayController.Instance.gameState == GameplayController.GameState.GameRunning, 30, "running match");
            }
            return GameplayController.Instance;
        }

        public static PlayerManager Local => PlayerManager.LocalPlayerManagerInstance;
        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
        public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    }

    /// <summary>
    /// Puts the game's static state back as it was when the program started, so that each test starts like a
    /// new run of the program: events lose their handlers, collections are emptied, values return.
    /// </summary>
    static class Statics
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void TakeSnapshot() => Reset();

        static readonly Assembly game = typeof(GameplayController).Assembly;
        static List<(FieldInfo field, object value, bool empty)> snapshot;

        public static void Reset()
        {
            var fields = game.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral).ToList();
            snapshot ??= fields.Select(f => (f, Copy(f.GetValue(null)), (f.GetValue(null) as ICollection)?.Count == 0)).ToList();
            foreach (var (f, v, empty) in snapshot)
            {
                object cur = f.GetValue(null);
                if (empty && cur is IList list && !f.FieldType.IsArray) list.Clear();
                else if (empty && cur is IDictionary dict) dict.Clear();
                else if (cur is UnityEventBase ev) ev.RemoveAllListeners();
                else if (!f.IsInitOnly && (v == null || v.GetType().IsValueType || v is string || v is Delegate)) f.SetValue(null, v);
                else if (!f.IsInitOnly && v != null && v.GetType().GetConstructor(Type.EmptyTypes) != null && v.GetType().Assembly == game)
                    f.SetValue(null, Activator.CreateInstance(v.GetType()));
            }
        }

        static object Copy(object v) => v is Delegate ? null : v;
    }
}
