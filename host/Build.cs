/*
 * Creates scene objects in code as a scene file would hold them: plain and UI GameObjects,
 * labelled buttons, audio clips, box meshes with colliders, and animation curves. The other
 * builders go through Go or Ui, so every object is attached to its parent with worldPositionStays
 * false and its position stays local to that parent. Set and Get reach serialized fields by
 * reflection, and they also find fields declared private in a base class.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Small builders for scene objects, as a scene file would hold them: no art, blank meshes.</summary>
    public static class Build
    {
        public static GameObject Go(string name, Transform parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            // With no parent, the position below is a world position.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, Vector3 position = default) where T : Component =>
            Go(name, parent, position).AddComponent<T>();

        /// <summary>A UI object with a RectTransform.</summary>
        public static GameObject Ui(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            // An object built with active false starts hidden, and so do any children added under
            // it later.
            go.SetActive(active);
            return go;
        }

        public static TMP_Text Text(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, string label, UnityAction onClick = null)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            // The label is a child TextMeshPro text named after the button, so PlayButton gets
            // PlayButtonLabel.
            Text(name + "Label", go.transform, label);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static Image Image(string name, Transform parent) => Ui(name, parent).AddComponent<Image>();

        /// <summary>
        /// The clip has one channel at 44100 samples per second, so 2.5 seconds gives 110250
        /// samples; the cast drops any fraction.
        /// </summary>
        public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        /// <summary>Sets a serialized field the Inspector would set, private ones too (searched up the base types).</summary>
        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

        public static object Get(object target, string field) => Field(target, field).GetValue(target);

        static System.Reflection.FieldInfo Field(object target, string name)
        {
            // DeclaredOnly limits each lookup to one type, and climbing BaseType finds a base
            // class's private field that a lookup on the derived type would miss; the most derived
            // match wins.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>A blank box: a mesh of that size around the centre (the renderer's bounds) and a box collider.</summary>
        public static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, Vector3 center = default, bool trigger = false)
        {
            var go = Go(name, parent, position);
            // The mesh has no vertices, only bounds.
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = name, bounds = new Bounds(center, size) };
            go.AddComponent<MeshRenderer>().sharedMaterial = Material();
            var c = go.AddComponent<BoxCollider>();
            c.center = center;
            c.size = size;
            c.isTrigger = trigger;
            return go;
        }

        public static Material Material(string shader = "Standard") => new Material(Shader.Find(shader));

        /// <summary>A curve through the (time, value) pairs.</summary>
        public static AnimationCurve Curve(params float[] timeValue)
        {
            var curve = new AnimationCurve();
            // Values pair up and an odd last value is dropped, so Curve(0, 1, 1, 0, 5) keys (0, 1)
            // and (1, 0).
            for (int i = 0; i + 1 < timeValue.Length; i += 2) curve.AddKey(timeValue[i], timeValue[i + 1]);
            return curve;
        }
    }
}
