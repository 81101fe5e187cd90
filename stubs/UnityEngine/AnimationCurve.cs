// Stand-in for Unity's AnimationCurve and Keyframe (the engine is not available here): only the members the game calls.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        internal float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_Keys = k;
            }
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time)
                {
                    float dt = k[i].time - k[i - 1].time;
                    if (dt <= 0f) return k[i].value;
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * ((time - k[i - 1].time) / dt);
                }
            }
            return k[k.Length - 1].value;
        }
    }
}
