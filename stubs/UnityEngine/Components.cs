// Stand-in for Unity's renderers, audio, camera and asset types (the engine is not available here): state only,
// nothing is drawn or heard.
namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class RenderTexture : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; } = new Material();
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        /// <summary>
        /// isPlaying stays true until Stop or Pause; in Unity it turns false by itself when a
        /// non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip is object;
    }

    public class AudioListener : Behaviour { }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        internal float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                // Gives the first live camera whatever its tag, unlike Unity, which looks for an
                // enabled camera tagged MainCamera.
                foreach (Camera c in EngineHost.Live<Camera>()) return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3(d.x / (2 * orthographicSize * aspect) + 0.5f, d.y / (2 * orthographicSize) + 0.5f, d.z);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : MonoBehaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>
        /// Always true and stores nothing; Unity's SetFloat returns false for a name that is not an
        /// exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) => true;
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Loop = 1, None = 2 }

    public enum PlayState { Playing = 1 }

    public class PlayableDirector : Behaviour
    {
        internal float length = float.PositiveInfinity;
        bool playing;
        float endsAt;

        public DirectorWrapMode extrapolationMode { get; set; }
        // With wrap mode None the director stops at the end of its timeline.
        public PlayState state =>
            playing && (extrapolationMode != DirectorWrapMode.None || EngineHost.clock < endsAt) ? PlayState.Playing : default;
        public void Play()
        {
            playing = true;
            endsAt = EngineHost.clock + length;
        }
        public void Stop() => playing = false;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) { this.value = value; }
        public T Get<T>() where T : struct => value is T t ? t : default;
        public bool isPressed => value is bool b && b;
    }

    public class PlayerInput : MonoBehaviour
    {
        public int playerIndex { get; internal set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Object uo) where T : UnityEngine.Component, new() =>
            ((UnityEngine.Component)uo).gameObject.AddComponent<T>();
    }
}

// Namespaces the game imports and uses nothing of: an internal type makes each one exist.
namespace UnityEngine.EventSystems { internal static class Imported { } }
namespace UnityEngine.UIElements { internal static class Imported { } }
namespace UnityEngine.Events { internal static class Imported { } }
namespace UnityEngine.Animations { internal static class Imported { } }
