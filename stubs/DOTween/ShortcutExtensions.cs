// Stand-in for DOTween (DG.Tweening): the shortcut tweens on Transform, SpriteRenderer, UI Graphic and Material,
// each targeting the object it was called on.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class ShortcutExtensions {
        static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping = false) {
            DOSetter<float> set = snapping ? (x => setter((float)Math.Round(x))) : setter;
            return DOTween.To(getter, set, endValue, duration).SetTarget(target);
        }
        static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping = false) {
            DOSetter<Vector3> set = snapping ? (v => setter(Snap(v))) : setter;
            return DOTween.To(getter, set, endValue, duration).SetTarget(target);
        }
        // One axis (0 x, 1 y, 2 z) of a vector property.
        static Tweener Axis(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping = false) {
            return Float(target, () => axis == 0 ? getter().x : axis == 1 ? getter().y : getter().z, x => {
                Vector3 v = getter();
                if (axis == 0) v.x = x; else if (axis == 1) v.y = x; else v.z = x;
                setter(v);
            }, endValue, duration, snapping);
        }
        static Vector3 Snap(Vector3 v) { return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); }

        // Euler angles; an absolute end value turns each axis the shortest way (RotateMode.Fast).
        static Tweener Rotation(Transform target, DOGetter<Vector3> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration) {
            TweenerCore<Vector3> t = DOTween.To(getter, v => setter(Quaternion.Euler(v)), endValue, duration);
            t.adjustChange = c => new Vector3(Shortest(c.x), Shortest(c.y), Shortest(c.z));
            return t.SetTarget(target);
        }
        static float Shortest(float angle) {
            angle %= 360f;
            if (angle > 180f) angle -= 360f; else if (angle < -180f) angle += 360f;
            return angle;
        }

        // ---- Transform ----
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
        }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
        }
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.position, v => target.position = v, 2, endValue, duration, snapping);
        }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
        }
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 2, endValue, duration, snapping);
        }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration) {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration) {
            return Axis(target, () => target.localScale, v => target.localScale = v, 0, endValue, duration);
        }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration) {
            return Axis(target, () => target.localScale, v => target.localScale = v, 1, endValue, duration);
        }
        /// <summary>
        /// The mode argument is ignored in this stub: every rotation takes the shortest way per
        /// axis, as RotateMode.Fast does, whereas DOTween also honours FastBeyond360, WorldAxisAdd
        /// and LocalAxisAdd.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return Rotation(target, () => target.eulerAngles, q => target.rotation = q, endValue, duration);
        }
        /// <summary>
        /// As with DORotate, the mode argument is ignored here, so only the RotateMode.Fast
        /// behaviour is imitated.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return Rotation(target, () => target.localEulerAngles, q => target.localRotation = q, endValue, duration);
        }

        /// <summary>Shakes the local position; a float strength shakes on x and y.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) {
            return target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        }
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) {
            DOSetter<Vector3> set = v => target.localPosition = snapping ? Snap(v) : v;
            return new ShakeTweener(() => target.localPosition, set, duration, strength, vibrato, randomness, fadeOut).SetTarget(target);
        }
        /// <summary>Shakes the local rotation by euler angles.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true) {
            return new ShakeTweener(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, strength, vibrato, randomness, fadeOut).SetTarget(target);
        }

        /// <summary>Kills the tweens targeting this component (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        // ---- colours ----
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) {
            return Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }
        public static Tweener DOFade(this Graphic target, float endValue, float duration) {
            return Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        // ---- Material ----
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) {
            // This stub does not check that the material has the property and starts the tween
            // anyway, whereas DOTween logs a missing material property and returns null instead of
            // a tween.
            return Float(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);
        }
    }
}
