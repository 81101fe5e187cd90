// Stand-in for Unity's AnimationCurve and Keyframe (the engine is not available here): only the members the game calls.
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
        private Keyframe[] m_Keys;

        // Keys in order of time, as every caller gives them.
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys; }

        public Keyframe[] keys => m_Keys;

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
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * ((time - k[i - 1].time) / (k[i].time - k[i - 1].time));
                }
            }
            return k[k.Length - 1].value;
        }
    }
}
