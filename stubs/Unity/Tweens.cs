// Stand-in for the tween libraries the game calls, DOTween (DG.Tweening) and LeanTween: tweens run
// over frames on the game clock (or the unscaled one), apply their eased values to transforms, and
// call their completion and kill callbacks; sequences run their children on one timeline.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset = 0, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart,
        InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic,
        InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }
    public enum LoopType { Restart = 0, Yoyo = 1, Incremental = 2 }
    public enum RotateMode { Fast = 0, FastBeyond360 = 1, WorldAxisAdd = 2, LocalAxisAdd = 3 }
    public enum LogBehaviour { Default = 0, Verbose = 1, ErrorsOnly = 2 }


    public abstract class Tween
    {
        internal float m_Duration, m_Delay, m_Elapsed;
        internal Ease m_Ease = Ease.OutQuad;
        internal int m_Loops = 1, m_LoopsDone;
        internal LoopType m_LoopType = LoopType.Restart;
        internal bool m_Playing = true, m_Active = true, m_Unscaled, m_Started, m_InSequence, m_AutoKill = true;
        internal TweenCallback m_OnComplete, m_OnKill;
        public object target { get; set; }
        public object id { get; set; }
        public float timeScale { get; set; } = 1f;
        internal abstract void Begin();
        internal abstract void Apply(float t);

        internal float Eased(float t) => Easing.Evaluate(m_Ease, t);

        /// <summary>Moves the tween to time <paramref name="time"/> of one loop and applies it.</summary>
        internal void Goto(float time)
        {
            if (!m_Started) { m_Started = true; try { Begin(); } catch (Exception e) { Debug.LogException(e); } }
            float t = m_Duration <= 0 ? 1f : Mathf.Clamp01(time / m_Duration);
            if (m_LoopType == LoopType.Yoyo && m_LoopsDone % 2 == 1) t = 1f - t;
            Apply(Eased(t));
        }

        /// <summary>Advances by dt; true when the tween has finished.</summary>
        internal bool Step(float dt)
        {
            if (!m_Active) return true;
            if (!m_Playing) return false;
            if (target is UnityEngine.Object uo && uo == null) { Kill(); return true; }
            m_Elapsed += dt * timeScale;
            if (m_Elapsed < m_Delay) return false;
            float inLoop = m_Elapsed - m_Delay;
            while (true)
            {
                if (inLoop < m_Duration || (m_Loops < 0 && m_Duration <= 0))
                {
                    Goto(inLoop);
                    return false;
                }
                Goto(m_Duration);
                m_LoopsDone++;
                if (m_Loops >= 0 && m_LoopsDone >= m_Loops) { Finish(); return true; }
                inLoop -= m_Duration;
                m_Elapsed = m_Delay + inLoop;
                // Only Restart re-runs Begin and so re-reads the start values; Incremental loops
                // replay the same range as the first loop, whereas DOTween shifts each Incremental
                // loop by the full change.
                if (m_LoopType == LoopType.Restart) m_Started = false;
            }
        }

        internal void Finish()
        {
            m_Playing = false;
            try { m_OnComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            if (m_AutoKill) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!m_Active) return;
            if (complete) { m_LoopsDone = Math.Max(0, (m_Loops < 0 ? 1 : m_Loops) - 1); Goto(m_Duration); m_Playing = false; try { m_OnComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
            m_Active = false;
            DOTween.Remove(this);
            try { m_OnKill?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }
        public void Complete() => Kill(true);
        public bool IsActive() => m_Active;
        public float Duration(bool includeLoops = true) => includeLoops ? (m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops) : m_Duration;
    }

    public class Tweener : Tween
    {
        private readonly Action m_Begin;
        private readonly Action<float> m_Apply;
        internal Tweener(float duration, Action begin, Action<float> apply) { m_Duration = duration; m_Begin = begin; m_Apply = apply; }
        internal override void Begin() => m_Begin?.Invoke();
        internal override void Apply(float t) => m_Apply(t);
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween t)> m_Items = new List<(float, Tween)>();
        private readonly List<(float at, TweenCallback cb)> m_Callbacks = new List<(float, TweenCallback)>();
        private float m_LastAppendStart;
        private float m_Previous = -1f;
        internal Sequence() { m_Ease = Ease.Linear; }
        private float End => Math.Max(m_Duration, 0);
        internal Sequence Add(float at, Tween t)
        {
            if (t == null) return this;
            DOTween.Remove(t);
            t.m_InSequence = true;
            m_Items.Add((at, t));
            m_Duration = Math.Max(m_Duration, at + t.m_Delay + t.Duration());
            return this;
        }
        public Sequence Append(Tween t) { m_LastAppendStart = End; return Add(End, t); }
        public Sequence Join(Tween t) => Add(m_LastAppendStart, t);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t);
        public Sequence AppendCallback(TweenCallback cb) { m_Callbacks.Add((End, cb)); return this; }
        internal override void Begin() { m_Previous = -1f; }
        internal override void Apply(float t)
        {
            float time = t * m_Duration;
            foreach (var (at, tw) in m_Items.ToArray())
            {
                if (!tw.m_Active) continue;
                float local = time - at - tw.m_Delay;
                if (local < 0) continue;
                float total = tw.Duration();
                float dur = Math.Max(tw.m_Duration, 0.00001f);
                if (float.IsInfinity(total)) total = dur;
                float clamped = Math.Min(local, total);
                tw.m_LoopsDone = Math.Min((int)(clamped / dur), Math.Max(0, (tw.m_Loops < 0 ? 1 : tw.m_Loops) - 1));
                float inLoop = clamped - tw.m_LoopsDone * dur;
                try { tw.Goto(Math.Min(inLoop, dur)); } catch (Exception e) { Debug.LogException(e); }
                if (local >= total && tw.m_Playing) { tw.m_Playing = false; try { tw.m_OnComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
            }
            foreach (var (at, cb) in m_Callbacks.ToArray())
                if (at > m_Previous && at <= time) { try { cb?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
            m_Previous = time;
        }
        internal void KillChildren() { foreach (var (_, tw) in m_Items) if (tw.m_Active) { tw.m_Active = false; tw.m_OnKill?.Invoke(); } }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static bool s_Hooked;
        public static bool useSafeMode = true;
        /// <summary>
        /// All three arguments are ignored here; DOTween applies the recycling, safe-mode and log
        /// settings passed to Init, while this stub only hooks the update.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) => Hook();
        /// <summary>
        /// The body is empty, so no capacity is reserved, unlike DOTween, which sets how many
        /// tweeners and sequences it holds.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }
        public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }
        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = s_Tweens.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        public static int Complete(object targetOrId) { var list = s_Tweens.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToList(); foreach (var t in list) t.Complete(); return list.Count; }

        internal static void Add(Tween t) { Hook(); s_Tweens.Add(t); }
        internal static void Remove(Tween t) { s_Tweens.Remove(t); if (t is Sequence s) s.KillChildren(); }
        private static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            PlayerLoop.s_UpdateHooks.Add(Update);
            PlayerLoop.s_ResetHooks.Add(() => s_Tweens.Clear());
        }
        private static void Update()
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.m_InSequence) continue;
                try { t.Step(t.m_Unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { if (!useSafeMode) Debug.LogException(e); t.Kill(); }
            }
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(0, null, _ => { }) { m_Delay = delay, m_Unscaled = ignoreTimeScale, m_Ease = Ease.Linear };
            t.m_OnComplete = callback;
            DOTween.Add(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.m_Loops = loops == 0 ? 1 : loops; t.m_LoopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.m_Unscaled = isIndependentUpdate; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.m_OnKill = action; return t; }
    }

    internal static class Easing
    {
        internal static float Evaluate(Ease e, float t)
        {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f, c4 = 2f * Mathf.PI / 3f, c5 = 2f * Mathf.PI / 4.5f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset: case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1 - Mathf.Pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8 * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return 1 - Mathf.Pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16 * t * t * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 5) / 2;
                case Ease.InExpo: return t == 0 ? 0 : Mathf.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
                case Ease.InOutExpo: return t == 0 ? 0 : t == 1 ? 1 : t < 0.5f ? Mathf.Pow(2, 20 * t - 10) / 2 : (2 - Mathf.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - Mathf.Sqrt(1 - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc: return t < 0.5f ? (1 - Mathf.Sqrt(1 - 4 * t * t)) / 2 : (Mathf.Sqrt(1 - Mathf.Pow(-2 * t + 2, 2)) + 1) / 2;
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1 + c3 * Mathf.Pow(t - 1, 3) + c1 * Mathf.Pow(t - 1, 2);
                case Ease.InOutBack: return t < 0.5f ? Mathf.Pow(2 * t, 2) * ((c2 + 1) * 2 * t - c2) / 2 : (Mathf.Pow(2 * t - 2, 2) * ((c2 + 1) * (t * 2 - 2) + c2) + 2) / 2;
                case Ease.InElastic: return t == 0 ? 0 : t == 1 ? 1 : -Mathf.Pow(2, 10 * t - 10) * Mathf.Sin((t * 10 - 10.75f) * c4);
                case Ease.OutElastic: return t == 0 ? 0 : t == 1 ? 1 : Mathf.Pow(2, -10 * t) * Mathf.Sin((t * 10 - 0.75f) * c4) + 1;
                case Ease.InOutElastic: return t == 0 ? 0 : t == 1 ? 1 : t < 0.5f ? -(Mathf.Pow(2, 20 * t - 10) * Mathf.Sin((20 * t - 11.125f) * c5)) / 2 : Mathf.Pow(2, -20 * t + 10) * Mathf.Sin((20 * t - 11.125f) * c5) / 2 + 1;
                case Ease.InBounce: return 1 - Bounce(1 - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
                // The Flash, InFlash, OutFlash and InOutFlash eases fall through to here and run
                // linearly, unlike DOTween, which has its own curves for them.
                default: return t;
            }
        }
        private static float Bounce(float t)
        {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (t < 1 / d1) return n1 * t * t;
            if (t < 2 / d1) return n1 * (t -= 1.5f / d1) * t + 0.75f;
            if (t < 2.5 / d1) return n1 * (t -= 2.25f / d1) * t + 0.9375f;
            return n1 * (t -= 2.625f / d1) * t + 0.984375f;
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener Make(object target, float duration, Action begin, Action<float> apply)
        {
            var t = new Tweener(duration, begin, apply) { target = target };
            DOTween.Add(t);
            return t;
        }
        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration)
        { Vector3 s = default; return Make(tr, duration, () => s = tr.localScale, v => tr.localScale = Vector3.LerpUnclamped(s, endValue, v)); }
        public static Tweener DOScale(this Transform tr, float endValue, float duration) => tr.DOScale(new Vector3(endValue, endValue, endValue), duration);
        /// <summary>
        /// The snapping argument is ignored here and in the other movers that take it, so values
        /// are never rounded to whole numbers as DOTween does when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        { Vector3 s = default; return Make(tr, duration, () => s = tr.position, v => tr.position = Vector3.LerpUnclamped(s, endValue, v)); }
        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        { Vector3 s = default; return Make(tr, duration, () => s = tr.localPosition, v => tr.localPosition = Vector3.LerpUnclamped(s, endValue, v)); }
        public static Tweener DOLocalMoveY(this Transform tr, float endValue, float duration, bool snapping = false)
        { float s = 0; return Make(tr, duration, () => s = tr.localPosition.y, v => { var p = tr.localPosition; p.y = s + (endValue - s) * v; tr.localPosition = p; }); }
        /// <summary>
        /// Both WorldAxisAdd and LocalAxisAdd simply add endValue to the starting Euler angles,
        /// where DOTween rotates around world or local axes respectively.
        /// </summary>
        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = default, e = default;
            return Make(tr, duration, () =>
            {
                s = tr.eulerAngles;
                e = mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd ? s + endValue
                    : mode == RotateMode.FastBeyond360 ? endValue : new Vector3(s.x + Mathf.DeltaAngle(s.x, endValue.x), s.y + Mathf.DeltaAngle(s.y, endValue.y), s.z + Mathf.DeltaAngle(s.z, endValue.z));
            }, v => tr.rotation = Quaternion.Euler(Vector3.LerpUnclamped(s, e, v)));
        }
        public static Tweener DOLocalRotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = default, e = default;
            return Make(tr, duration, () =>
            {
                s = tr.localEulerAngles;
                e = mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd ? s + endValue
                    : mode == RotateMode.FastBeyond360 ? endValue : new Vector3(s.x + Mathf.DeltaAngle(s.x, endValue.x), s.y + Mathf.DeltaAngle(s.y, endValue.y), s.z + Mathf.DeltaAngle(s.z, endValue.z));
            }, v => tr.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(s, e, v)));
        }
        public static Sequence DOJump(this Transform tr, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 s = default;
            var jump = Make(tr, duration, () => s = tr.position, v =>
            {
                var p = Vector3.LerpUnclamped(s, endValue, v);
                p.y += jumpPower * Mathf.Abs(Mathf.Sin(v * Mathf.PI * Math.Max(1, numJumps)));
                tr.position = p;
            }).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(jump).SetTarget(tr);
        }
        private static Vector3 Punch(Vector3 punch, float t, int vibrato, float elasticity)
        {
            float decay = 1f - t;
            float osc = Mathf.Sin(t * Mathf.PI * Math.Max(1, vibrato));
            float el = t > 1f / Math.Max(1, vibrato) ? Mathf.Clamp01(elasticity) : 1f;
            return punch * (osc * decay * el);
        }
        public static Tweener DOPunchScale(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        { Vector3 s = default; return Make(tr, duration, () => s = tr.localScale, v => tr.localScale = s + Punch(punch, v, vibrato, elasticity)).SetEase(Ease.Linear); }
        public static Tweener DOPunchRotation(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        { Vector3 s = default; return Make(tr, duration, () => s = tr.localEulerAngles, v => tr.localRotation = Quaternion.Euler(s + Punch(punch, v, vibrato, elasticity))).SetEase(Ease.Linear); }
        public static Tweener DOPunchAnchorPos(this RectTransform tr, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        { Vector2 s = default; return Make(tr, duration, () => s = tr.anchoredPosition, v => tr.anchoredPosition = s + (Vector2)Punch(punch, v, vibrato, elasticity)).SetEase(Ease.Linear); }
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target) => DOTween.Complete(target);
    }
}

/// <summary>Stand-in for the LeanTween library: its tweens run on the same frame clock.</summary>
public class LTDescr
{
    internal DG.Tweening.Tweener m_Tween;
    public GameObject gameObject { get; internal set; }
    private LTDescr Ease(DG.Tweening.Ease e) { DG.Tweening.TweenSettingsExtensions.SetEase(m_Tween, e); return this; }
    public LTDescr setEaseInQuad() => Ease(DG.Tweening.Ease.InQuad);
    public LTDescr setEaseOutQuad() => Ease(DG.Tweening.Ease.OutQuad);
    public LTDescr setEaseOutCubic() => Ease(DG.Tweening.Ease.OutCubic);
    public LTDescr setEaseInBack() => Ease(DG.Tweening.Ease.InBack);
    public LTDescr setEaseOutBack() => Ease(DG.Tweening.Ease.OutBack);
}

public static class LeanTween
{
    private static LTDescr Make(GameObject go, float time, Action begin, Action<float> apply)
    {
        var t = DG.Tweening.TweenSettingsExtensions.SetEase(new DG.Tweening.Tweener(time, begin, apply) { target = go }, DG.Tweening.Ease.Linear);
        DG.Tweening.DOTween.Add(t);
        return new LTDescr { m_Tween = t, gameObject = go };
    }
    public static LTDescr scale(GameObject go, Vector3 to, float time)
    { var tr = go.transform; Vector3 s = default; return Make(go, time, () => s = tr.localScale, v => tr.localScale = Vector3.LerpUnclamped(s, to, v)); }
    public static LTDescr move(GameObject go, Vector3 to, float time)
    { var tr = go.transform; Vector3 s = default; return Make(go, time, () => s = tr.position, v => tr.position = Vector3.LerpUnclamped(s, to, v)); }
    public static LTDescr move(GameObject go, Vector2 to, float time) => move(go, (Vector3)to, time);
    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    { var tr = go.transform; Vector3 s = default; return Make(go, time, () => s = tr.localPosition, v => tr.localPosition = Vector3.LerpUnclamped(s, to, v)); }
    public static LTDescr moveLocalY(GameObject go, float to, float time)
    { var tr = go.transform; float s = 0; return Make(go, time, () => s = tr.localPosition.y, v => { var p = tr.localPosition; p.y = s + (to - s) * v; tr.localPosition = p; }); }
    public static LTDescr rotateZ(GameObject go, float to, float time)
    { var tr = go.transform; float s = 0; return Make(go, time, () => s = tr.localEulerAngles.z, v => tr.localRotation = Quaternion.Euler(0, 0, s + (to - s) * v)); }
    public static void cancel(GameObject go) { if (go != null) DG.Tweening.DOTween.Kill(go); }
}
