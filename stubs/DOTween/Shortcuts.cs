// Stand-in for DOTween's shortcut extensions (core, UI, TextMeshPro and physics modules): the ones the game calls.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener F(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration) =>
            new ValueTweener<float>(target, get, set, end, duration, Mathf.LerpUnclamped);
        static Tweener V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration) =>
            new ValueTweener<Vector3>(target, get, set, end, duration, Vector3.LerpUnclamped);
        static Tweener Rotate(object target, DOGetter<Quaternion> get, DOSetter<Quaternion> set, Vector3 end, float duration) =>
            new ValueTweener<Quaternion>(target, get, set, Quaternion.Euler(end), duration, Quaternion.SlerpUnclamped);
        static Vector3 With(Vector3 v, int axis, float value) { if (axis == 1) v.y = value; else v.z = value; return v; }

        // Transform (the game passes snapping only as false)
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            V3(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration) => MoveAxis(t, 1, false, endValue, duration);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) => MoveAxis(t, 1, true, endValue, duration);
        /// <summary>
        /// The snapping argument is ignored here. In DOTween, passing true rounds the tweened
        /// values to integers.
        /// </summary>
        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false) => MoveAxis(t, 2, true, endValue, duration);
        static Tweener MoveAxis(Transform t, int axis, bool local, float end, float duration) =>
            F(t, () => { Vector3 p = local ? t.localPosition : t.position; return axis == 1 ? p.y : p.z; },
              v => { if (local) t.localPosition = With(t.localPosition, axis, v); else t.position = With(t.position, axis, v); }, end, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => V3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            Rotate(t, () => t.rotation, q => t.rotation = q, endValue, duration);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            Rotate(t, () => t.localRotation, q => t.localRotation = q, endValue, duration);
        // Turns to face the point, the direction taken when the tween starts.
        public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration) =>
            new ValueTweener<Quaternion>(t, () => t.rotation, q => t.rotation = q, Quaternion.identity, duration, Quaternion.SlerpUnclamped)
            {
                endAtStartup = () => towards - t.position == Vector3.zero ? t.rotation : Quaternion.LookRotation(towards - t.position)
            };

        // Camera
        public static Tweener DOShakePosition(this Camera c, float duration, float strength = 3f, int vibrato = 10) =>
            new ShakeTweener(c, () => c.transform.localPosition, v => c.transform.localPosition = v, duration, strength, vibrato);
        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration) =>
            F(c, () => c.orthographicSize, v => c.orthographicSize = v, endValue, duration);

        // Rigidbody (moved through MovePosition, as the physics module does)
        public static Tweener DOMove(this Rigidbody r, Vector3 endValue, float duration) =>
            V3(r, () => r.position, v => r.MovePosition(v), endValue, duration);

        // RectTransform
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration) =>
            F(t, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(v, t.anchoredPosition.y), endValue, duration);
        public static Tweener DOPivotY(this RectTransform t, float endValue, float duration) =>
            F(t, () => t.pivot.y, v => t.pivot = new Vector2(t.pivot.x, v), endValue, duration);

        // UI graphics (Image, Text, TMP_Text)
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            F(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue, duration);
    }
}
