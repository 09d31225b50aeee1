// Stand-in for the Unity engine's runtime statics: Time, Input, Debug, Application, SystemInfo, Resources,
// JsonUtility and the script attributes. Input is set by the host; Debug prints through StandIn.Loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        static float frameDelta;
        internal static double frameTime, fixedClock, unscaledClock;
        internal static bool inFixedStep;
        public static float deltaTime { get => inFixedStep ? fixedDeltaTime : frameDelta; internal set => frameDelta = value; }
        public static float time => (float)(inFixedStep ? fixedClock : frameTime);
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float unscaledTime => (float)unscaledClock;
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static void Reset()
        {
            frameDelta = unscaledDeltaTime = 0; frameTime = fixedClock = unscaledClock = 0;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f; timeScale = 1f; frameCount = 0; inFixedStep = false;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), lastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        /// <summary>Stand-in hook for the host and tests: a key is held from now until released.</summary>
        public static void SetKey(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }

        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in held) if (!lastFrame.Contains(k)) down.Add(k);
            foreach (var k in lastFrame) if (!held.Contains(k)) up.Add(k);
            lastFrame.Clear();
            foreach (var k in held) lastFrame.Add(k);
        }
        internal static void Reset() { held.Clear(); lastFrame.Clear(); down.Clear(); up.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(ToKey(name));
        /// <summary>
        /// Names are matched against KeyCode member names, ignoring case, and a single digit maps
        /// to its Alpha key. So "space" and "a" work, but Unity's spaced names such as "left shift"
        /// throw here.
        /// </summary>
        static KeyCode ToKey(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            return Enum.TryParse(name, true, out KeyCode k) ? k : throw new ArgumentException($"Input Key named: {name} is unknown");
        }
        /// <summary>
        /// Values jump straight to -1, 0 or 1 from the held keys, without Unity's smoothing. An
        /// axis name other than these two gives 0 here, where Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxis(string name)
        {
            if (name == "Horizontal") return (held.Contains(KeyCode.D) || held.Contains(KeyCode.RightArrow) ? 1 : 0) - (held.Contains(KeyCode.A) || held.Contains(KeyCode.LeftArrow) ? 1 : 0);
            if (name == "Vertical") return (held.Contains(KeyCode.W) || held.Contains(KeyCode.UpArrow) ? 1 : 0) - (held.Contains(KeyCode.S) || held.Contains(KeyCode.DownArrow) ? 1 : 0);
            return 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Loop.Log(LogType.Log, Str(message));
        public static void LogWarning(object message) => Loop.Log(LogType.Warning, Str(message));
        public static void LogError(object message) => Loop.Log(LogType.Error, Str(message));
        public static void LogException(Exception e) => Loop.Log(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        /// <summary>
        /// The context object is ignored. Unity uses it to highlight that object from the console
        /// entry.
        /// </summary>
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
        static string Str(object o) => o == null ? "Null" : o.ToString();
    }

    public static class Application
    {
        public static void Quit() { Loop.QuitRequested = true; Loop.Report("app", "Quit"); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity derives this from the device's hardware. Here it comes from an environment
        /// variable, or a fixed string when that is unset or empty.
        /// </summary>
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("RAM_DEVICE_ID") is string id && id != "" ? id : "standin-device";
    }

    public static class Resources
    {
        public static Object Load(string path) => Loop.LoadAsset(path);
        /// <summary>Every loaded object of the type, inactive ones and assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Loop.FindObjects(typeof(T), true).Cast<T>().ToArray();
    }

    public static class JsonUtility
    {
        // Like the engine's serializer: public and [SerializeField] fields, no properties.
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        if (ti.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = ti.Properties.Count - 1; i >= 0; i--)
                            if (!(ti.Properties[i].AttributeProvider is FieldInfo f) || f.IsStatic) ti.Properties.RemoveAt(i);
                        // This lookup misses private fields declared in base classes. A base
                        // class's private [SerializeField] field is therefore left out here,
                        // though Unity's JsonUtility writes it.
                        foreach (var f in ti.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                            if (f.GetCustomAttribute<SerializeField>() != null)
                            {
                                var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                                p.Get = o => f.GetValue(o);
                                p.Set = (o, v) => f.SetValue(o, v);
                                ti.Properties.Add(p);
                            }
                    }
                }
            }
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool pretty) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = pretty });
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}

namespace UnityEngine.Serialization
{
    // A game file imports this namespace and uses nothing of it.
    internal static class SerializationNamespace { }
}
