// Stand-in for DOTween (DG.Tweening): tweens, sequences, easing, loops and callbacks, updated by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // Every live tween; a tween is updated from the frame after it was made. Nested tweens belong to their sequence.
    internal static class TweenManager {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager() {
            Engine.TweenUpdate += Update;
            Engine.Resetting += () => { foreach (Tween t in tweens) t.KillSilently(); tweens.Clear(); };
        }

        internal static void Hook() { }   // the static constructor joins the engine's frames
        internal static void Add(Tween t) { tweens.Add(t); }
        internal static void Remove(Tween t) { tweens.Remove(t); }
        internal static List<Tween> ByTarget(object target) {
            return tweens.Where(t => t.active && t.parent == null && Equals(t.target, target)).ToList();
        }

        static void Update(float deltaTime, float unscaledDeltaTime) {
            foreach (Tween t in tweens.ToArray()) {
                if (!t.active || t.parent != null) continue;
                // Safe mode: a tween whose target was destroyed is dropped without callbacks.
                if (t.target is UnityEngine.Object o && o == null) { t.KillSilently(); continue; }
                if (!t.playing) continue;
                try { t.Advance(t.independentUpdate ? unscaledDeltaTime : deltaTime); }
                catch (Exception e) {
                    Debug.LogWarning("DOTween: a tween was killed after an error in its update: " + e.Message);
                    t.KillSilently();
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static void Fire(TweenCallback callback) {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e.GetType().Name + ": " + e.Message + " | " + e.StackTrace); }
        }
    }

    // Robert Penner's easing equations; time and duration in seconds, result 0..1 (Back and Elastic overshoot).
    internal static class EaseFunc {
        const double HalfPi = Math.PI / 2, TwoPi = Math.PI * 2;

        internal static float Evaluate(Ease ease, float time, float duration, float overshoot, float period) {
            if (duration <= 0) return 1f;
            double t = time / duration, s = overshoot;
            switch (ease) {
                case Ease.Linear: return (float)t;
                case Ease.InSine: return (float)(1 - Math.Cos(t * HalfPi));
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
                case Ease.InQuad: return (float)(t * t);
                case Ease.OutQuad: return (float)(-t * (t - 2));
                case Ease.InCubic: return (float)(t * t * t);
                case Ease.OutCubic: t -= 1; return (float)(t * t * t + 1);
                case Ease.InOutCubic:
                    t *= 2;
                    if (t < 1) return (float)(0.5 * t * t * t);
                    t -= 2; return (float)(0.5 * (t * t * t + 2));
                case Ease.InOutQuint:
                    t *= 2;
                    if (t < 1) return (float)(0.5 * t * t * t * t * t);
                    t -= 2; return (float)(0.5 * (t * t * t * t * t + 2));
                case Ease.InExpo: return t <= 0 ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * t));
                case Ease.OutCirc: t -= 1; return (float)Math.Sqrt(Math.Max(0, 1 - t * t));
                case Ease.InBack: return (float)(t * t * ((s + 1) * t - s));
                case Ease.OutBack: t -= 1; return (float)(t * t * ((s + 1) * t + s) + 1);
                case Ease.OutElastic: {
                    if (t <= 0) return 0f;
                    if (t >= 1) return 1f;
                    double p = period == 0 ? duration * 0.3 : period, a = overshoot, shift;
                    if (a < 1) { a = 1; shift = p / 4; }
                    else shift = p / TwoPi * Math.Asin(1 / a);
                    return (float)(a * Math.Pow(2, -10 * t) * Math.Sin((t * duration - shift) * TwoPi / p) + 1);
                }
                default: return (float)t;
            }
        }
    }
}

namespace DG.Tweening {
    public delegate void TweenCallback();

    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, InOutQuint, InExpo, OutExpo, OutCirc, InBack, OutBack, OutElastic }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast }
    public enum UpdateType { Normal }
    public enum LogBehaviour { Verbose }

    public abstract class Tween {
        public object target;
        internal float duration, delay, elapsedDelay, position;   // position: time played through the loops, delay excluded
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f, period;
        internal bool isRelative, independentUpdate, playing = true, active = true, started, complete, completing;
        internal Sequence parent;
        internal TweenCallback onUpdate, onComplete, onKill;

        internal Tween() { TweenManager.Add(this); }

        internal float FullDuration { get { return duration <= 0 ? 0f : loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal abstract void Startup();
        // Shows the tween at a time inside one loop (already mirrored for a backward yoyo loop).
        internal abstract void Render(int loop, float time);

        int LoopAt(float pos) {
            if (duration <= 0 || pos <= 0) return 0;
            int loop = (int)Math.Ceiling(pos / duration) - 1;
            return loops < 0 ? loop : Math.Min(loop, loops - 1);
        }
        float Mirror(int loop, float time) { return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - time : time; }

        internal void Advance(float dt) {
            if (elapsedDelay < delay) {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            SeekTo(position + dt);
        }

        // Moves to a position in the loops, rendering the end of each loop passed and firing the callbacks.
        internal void SeekTo(float to) {
            if (!started) { started = true; Startup(); }
            float total = FullDuration;
            to = Math.Max(0f, Math.Min(to, total));
            int fromLoop = LoopAt(position), toLoop = LoopAt(to);
            for (int l = fromLoop; l < toLoop && l < fromLoop + 1000 && active; l++) Render(l, Mirror(l, duration));
            position = to;
            if (!active) return;
            Render(toLoop, Mirror(toLoop, to >= total ? duration : to - toLoop * duration));
            TweenManager.Fire(onUpdate);
            if (!active) return;
            if (to >= total && !complete) {
                complete = true;
                TweenManager.Fire(onComplete);
                if (parent == null) DoKill(false);
            }
            else if (to < total) complete = false;
        }

        internal void Complete() {
            elapsedDelay = delay;
            SeekTo(loops < 0 ? (LoopAt(position) + 1) * duration : FullDuration);
        }

        internal void DoKill(bool andComplete) {
            if (!active) return;
            if (andComplete && !completing) { completing = true; Complete(); }   // a callback may kill it again
            if (!active) return;
            active = playing = false;
            KillNested(true);
            TweenManager.Fire(onKill);
        }
        internal void KillSilently() { active = playing = false; KillNested(false); }
        internal virtual void KillNested(bool callbacks) { }

        internal virtual void Rewind() {
            position = 0;
            complete = false;
            if (started) Render(0, 0f);
        }
        internal void DoRestart(bool includeDelay) {
            if (!active || parent != null) return;
            elapsedDelay = includeDelay ? 0f : delay;
            Rewind();
            playing = true;
        }
        internal void DoGoto(float to, bool andPlay) {
            if (!active || parent != null) return;
            elapsedDelay = delay;
            SeekTo(to);
            if (active) playing = andPlay;
        }
    }

    public abstract class Tweener : Tween {
        internal override void Render(int loop, float time) {
            Apply(EaseFunc.Evaluate(ease, time, duration, overshoot, period), loopType == LoopType.Incremental ? loop : 0);
        }
        // Sets the value at an eased fraction e of the change, after a number of incremental loops.
        internal abstract void Apply(float e, int increments);
    }

    // A tween of one value of type T through a getter and setter; the start is read when the tween starts.
    internal sealed class TweenerCore<T> : Tweener {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly T endValue;
        readonly Func<T, T, T> difference;           // (start, end) => end - start
        readonly Func<T, T, float, T> lerp;          // (start, change, e) => start + change * e
        internal Func<T, T> adjustChange;            // applied to an absolute change (shortest way for rotations)
        T startValue, changeValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, T> difference, Func<T, T, float, T> lerp) {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration;
            this.difference = difference; this.lerp = lerp;
        }

        internal override void Startup() {
            startValue = getter();
            changeValue = isRelative ? endValue : difference(startValue, endValue);
            if (!isRelative && adjustChange != null) changeValue = adjustChange(changeValue);
        }

        internal override void Apply(float e, int increments) {
            T from = increments == 0 ? startValue : lerp(startValue, changeValue, increments);
            setter(lerp(from, changeValue, e));
        }
    }

    // A shake of a Vector3 around the value it starts from, back at that value at the end.
    internal sealed class ShakeTweener : Tweener {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Vector3 strength;
        readonly int vibrato;
        readonly float randomness;
        readonly bool fadeOut;
        Vector3 origin;
        Vector3[] points;

        internal ShakeTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut) {
            this.getter = getter; this.setter = setter; this.duration = duration; this.strength = strength;
            this.vibrato = vibrato; this.randomness = randomness; this.fadeOut = fadeOut;
            ease = Ease.Linear;
        }

        static float Sign() { return UnityEngine.Random.value < 0.5f ? -1f : 1f; }

        // vibrato swings a second, each the other way on every axis; randomness (0..180) shortens and flips swings at random.
        internal override void Startup() {
            origin = getter();
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            // Here randomness scales each swing down by up to spread and sometimes reverses it.
            // DOTween's own shake instead turns each swing's direction by a random angle of up to
            // randomness degrees. For example, randomness 90 gives spread 0.5, so each axis keeps
            // 50% to 100% of its strength and flips with chance 0.25.
            float spread = Mathf.Clamp(randomness, 0f, 180f) / 180f;
            points = new Vector3[n + 1];
            Vector3 side = new Vector3(Sign(), Sign(), Sign());
            for (int i = 1; i < n; i++) {
                float decay = fadeOut ? 1f - (float)i / n : 1f;
                var k = new Vector3(side.x * UnityEngine.Random.Range(1f - spread, 1f), side.y * UnityEngine.Random.Range(1f - spread, 1f), side.z * UnityEngine.Random.Range(1f - spread, 1f));
                if (spread > 0 && UnityEngine.Random.value < spread * 0.5f) k = -k;
                points[i] = Vector3.Scale(strength, k) * decay;
                side = -side;
            }
        }

        internal override void Apply(float e, int increments) {
            float f = Mathf.Clamp01(e) * (points.Length - 1);
            int i = Math.Min((int)f, points.Length - 2);
            setter(origin + Vector3.LerpUnclamped(points[i], points[i + 1], f - i));
        }
    }

    public sealed class Sequence : Tween {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; }
        readonly List<Item> items = new List<Item>();   // in order of start time
        float lastTime;
        int lastLoop;
        bool atLoopStart = true;                        // callbacks placed at the current time still fire

        internal Sequence() { ease = Ease.Linear; }

        void Add(Item item) {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
        }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Insert(float atPosition, Tween t) {
            if (t == null || !t.active || t.parent != null || t == this) return this;
            TweenManager.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;   // infinite loops can't be nested
            Add(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(duration, callback); }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            Add(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        internal override void Startup() { }

        internal override void Render(int loop, float time) {
            if (duration > 0 && ease != Ease.Linear)
                time = Mathf.Clamp(EaseFunc.Evaluate(ease, time, duration, overshoot, period) * duration, 0f, duration);
            if (loop != lastLoop) {
                if (loopType != LoopType.Yoyo) { MoveTo(0f, false); atLoopStart = true; }
                lastLoop = loop;
            }
            MoveTo(time, true);
        }

        internal override void Rewind() {
            if (started) MoveTo(0f, false);
            lastLoop = 0;
            atLoopStart = true;
            position = 0;
            complete = false;
        }

        // Brings the nested tweens to a time of the sequence, in time order (the later tween wins a shared value).
        // The time moves on to each callback before it runs, so a callback that completes the sequence doesn't run twice.
        void MoveTo(float time, bool callbacks) {
            float from = lastTime;
            bool fromStart = atLoopStart;
            if (time > from || (time == from && fromStart && callbacks)) {
                foreach (Item it in items.ToList()) {
                    if (!active) return;
                    if (it.tween != null) { if (it.at <= time) Seek(it.tween, time - it.at, true); }
                    else if (callbacks && (it.at > from || (it.at == from && fromStart)) && it.at <= time) Call(it);
                }
            }
            else if (time < from) {
                foreach (Item it in Enumerable.Reverse(items.ToList())) {
                    if (!active) return;
                    if (it.tween != null) Seek(it.tween, Math.Max(0f, time - it.at), false);
                    else if (callbacks && it.at >= time && it.at < from) Call(it);
                }
            }
            lastTime = time;
            atLoopStart = false;
        }
        void Call(Item it) { lastTime = it.at; atLoopStart = false; TweenManager.Fire(it.callback); }

        static void Seek(Tween t, float local, bool mayStart) {
            if (!t.active || (!t.started && !mayStart)) return;
            float p = local - t.delay;
            if (p < 0) { if (!t.started) return; p = 0; }
            p = Math.Min(p, t.FullDuration);
            if (t.started && p == t.position) return;
            // Safe mode: a nested tween on a destroyed object is dropped; the sequence goes on.
            if (t.target is UnityEngine.Object o && o == null) { t.KillSilently(); return; }
            try { t.SeekTo(p); }
            catch (Exception e) {
                Debug.LogWarning("DOTween: a nested tween was killed after an error in its update: " + e.Message);
                t.KillSilently();
            }
        }

        internal override void KillNested(bool callbacks) {
            foreach (Item it in items)
                if (it.tween != null && it.tween.active) {
                    it.tween.active = it.tween.playing = false;
                    it.tween.KillNested(callbacks);
                    if (callbacks) TweenManager.Fire(it.tween.onKill);
                }
        }
    }

    public static class DOTween {
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) {
            // All three settings are ignored, whereas DOTween applies each of them. Safe mode is
            // always on here, and every tween is newly made rather than recycled. The call only
            // joins the engine's frames, which making any tween also does through TweenManager's
            // static constructor.
            TweenManager.Hook();
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return new TweenerCore<float>(getter, setter, endValue, duration, (a, b) => b - a, (a, c, e) => a + c * e);
        }
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
            return new TweenerCore<int>(getter, setter, endValue, duration, (a, b) => b - a, (a, c, e) => (int)Math.Round(a + c * (double)e));
        }
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
            return new TweenerCore<Color>(getter, setter, endValue, duration, (a, b) => b - a, (a, c, e) => a + c * e);
        }
        internal static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
            return new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b) => b - a, (a, c, e) => a + c * e);
        }

        /// <summary>Kills the tweens of a target (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) {
            // Tweens are matched only by their target field, and there are no ids here, whereas
            // DOTween's targetOrId matches a tween's id as well as its target. Only top-level live
            // tweens are found, because ByTarget skips any tween with a parent.
            List<Tween> found = TweenManager.ByTarget(targetOrId);
            foreach (Tween t in found) t.DoKill(complete);
            return found.Count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) {
            return TweenManager.ByTarget(targetOrId).Any(t => !alsoCheckIfIsPlaying || t.playing);
        }

        /// <summary>The live tweens of a target, or null when there are none.</summary>
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false) {
            List<Tween> found = TweenManager.ByTarget(target).Where(t => !playingOnly || t.playing).ToList();
            return found.Count == 0 ? null : found;
        }

        public static int Goto(object targetOrId, float to, bool andPlay = false) {
            List<Tween> found = TweenManager.ByTarget(targetOrId);
            foreach (Tween t in found) t.DoGoto(to, andPlay);
            return found.Count;
        }
    }

    public static class DOVirtual {
        /// <summary>Calls back after a delay, by default on unscaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(UpdateType.Normal, ignoreTimeScale);
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            t.ease = ease; t.overshoot = 1.70158f; t.period = 0f; return t;
        }
        /// <summary>overshoot: of a Back ease, or the amplitude of an Elastic one.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween {
            t.ease = ease; t.overshoot = overshoot; t.period = 0f; return t;
        }
        /// <summary>amplitude: of an Elastic ease, or the overshoot of a Back one; period: of an Elastic ease.</summary>
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween {
            t.ease = ease; t.overshoot = amplitude; t.period = period; return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>
        /// Loops are set here at any time, even after the tween has started or been nested, whereas
        /// DOTween ignores SetLoops once a tween has started. The count is kept as -1 for infinite,
        /// or at least 1: -5 gives -1, and 0 gives 1.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < 0 ? -1 : Math.Max(1, loops); return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        /// <summary>isIndependentUpdate: the tween runs on unscaled time, whatever Time.timeScale is.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
        /// <summary>
        /// The update type is ignored, so every tween advances in the engine's one frame update.
        /// DOTween instead runs late and fixed tweens in LateUpdate and FixedUpdate. Only
        /// isIndependentUpdate takes effect.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    // Control of a tween; a null or killed tween is ignored, and nested tweens are run by their sequence.
    public static class TweenExtensions {
        /// <summary>
        /// A nested tween is skipped silently here, whereas DOTween logs a warning when code tries
        /// to control a tween inside a sequence.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false) { if (t != null && t.parent == null) t.DoKill(complete); }
        public static T Pause<T>(this T t) where T : Tween { if (t != null && t.active && t.parent == null) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active && t.parent == null) t.playing = true; return t; }
        public static void Restart(this Tween t, bool includeDelay = true) { if (t != null) t.DoRestart(includeDelay); }
        public static void Goto(this Tween t, float to, bool andPlay = false) { if (t != null) t.DoGoto(to, andPlay); }
        public static float Duration(this Tween t, bool includeLoops = true) {
            return t == null ? 0f : includeLoops ? t.FullDuration : t.duration;
        }
        public static bool IsPlaying(this Tween t) { return t != null && t.active && t.playing && !t.complete; }
    }
}
