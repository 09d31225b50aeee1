// Stand-in for DOTween's shortcut extensions (core, UI, TextMeshPro and physics modules): the ones the game calls.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener F(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration) =>
            new ValueTweener<float>(target, get, set, end, duration, Mathf.LerpUnclamped, (a, b) => a + b);
        static Tweener V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration) =>
            new ValueTweener<Vector3>(target, get, set, end, duration, Vector3.LerpUnclamped, (a, b) => a + b);
        static Tweener Rotate(object target, DOGetter<Quaternion> get, DOSetter<Quaternion> set, Vector3 end, float duration, RotateMode mode) =>
            mode == RotateMode.Fast
                ? new ValueTweener<Quaternion>(target, get, set, Quaternion.Euler(end), duration, Quaternion.SlerpUnclamped, (a, b) => a * b)
                : V3(target, () => get().eulerAngles, v => set(Quaternion.Euler(v)), end, duration);
        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        static Vector3 With(Vector3 v, int axis, float value) { if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value; return v; }

        // Transform
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(t, () => t.position, v => t.position = Snap(v, snapping), endValue, duration);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => MoveAxis(t, 1, false, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) => MoveAxis(t, 1, true, endValue, duration, snapping);
        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false) => MoveAxis(t, 2, true, endValue, duration, snapping);
        static Tweener MoveAxis(Transform t, int axis, bool local, float end, float duration, bool snapping) =>
            F(t, () => { Vector3 p = local ? t.localPosition : t.position; return axis == 0 ? p.x : axis == 1 ? p.y : p.z; },
              v =>
              {
                  v = Snap(v, snapping);
                  if (local) t.localPosition = With(t.localPosition, axis, v); else t.position = With(t.position, axis, v);
              }, end, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => V3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, () => t.rotation, q => t.rotation = q, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, () => t.localRotation, q => t.localRotation = q, endValue, duration, mode);
        // Turns to face the point, the direction taken when the tween starts.
        public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration) =>
            new ValueTweener<Quaternion>(t, () => t.rotation, q => t.rotation = q, Quaternion.identity, duration, Quaternion.SlerpUnclamped, (a, b) => a * b)
            {
                endAtStartup = () => towards - t.position == Vector3.zero ? t.rotation : Quaternion.LookRotation(towards - t.position)
            };

        // Camera
        public static Tweener DOShakePosition(this Camera c, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            new ShakeTweener(c, () => c.transform.localPosition, v => c.transform.localPosition = v, duration, strength, vibrato, fadeOut);
        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
            F(c, () => c.orthographicSize, v => c.orthographicSize = v, endValue, duration);

        // Rigidbody (moved through MovePosition, as the physics module does)
        public static Tweener DOMove(this Rigidbody r, Vector3 endValue, float duration, bool snapping = false) =>
            V3(r, () => r.position, v => r.MovePosition(Snap(v, snapping)), endValue, duration);

        // RectTransform
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            F(t, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(Snap(v, snapping), t.anchoredPosition.y), endValue, duration);
        public static Tweener DOPivotY(this RectTransform t, float endValue, float duration) =>
            F(t, () => t.pivot.y, v => t.pivot = new Vector2(t.pivot.x, v), endValue, duration);

        // UI graphics (Image, Text, TMP_Text)
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            F(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue, duration);
    }
}
