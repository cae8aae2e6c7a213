// Plain stand-in for the engine's built-in components and assets: sprites, textures, renderers,
// the orthographic camera, Rigidbody2D, particles, audio, the animator with bool-driven states, canvases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };

        /// <summary>
        /// The pivot given to Create is dropped, so this box is always centred on the origin; in
        /// Unity the pivot shifts the sprite's bounds.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>World box of the sprite, scaled by the transform and centred on its position.</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                // Rotation is ignored and depth is zero; Unity's renderer bounds enclose the
                // rotated sprite in world space.
                Vector3 scale = transform.lossyScale;
                Vector3 size = sprite.bounds.size;
                return new Bounds(transform.position, new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// Moves only by linearVelocity times dt, with no gravity, drag or collisions, unlike
        /// Unity's Rigidbody2D, whose default gravityScale is 1.
        /// </summary>
        internal void Step(float dt)
        {
            if (!gameObject.activeInHierarchy || linearVelocity == Vector2.zero) return;
            transform.position += (Vector3)(linearVelocity * dt);
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A silent clip of the given number of samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };

        /// <summary>A clip read from a file: a WAV header gives its length, a blank file is a silent clip of no length.</summary>
        internal static AudioClip FromFile(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file) };
            if (data.Length >= 44 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')
            {
                int bytesPerSecond = BitConverter.ToInt32(data, 28);
                clip.length = bytesPerSecond > 0 ? (float)(data.Length - 44) / bytesPerSecond : 0f;
            }
            return clip;
        }
    }

    /// <summary>Plays a clip for its length in real time; nothing is heard.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float spatialBlend;

        private bool playing;
        private double startedAt;
        private double pausedAt = -1;
        private double oneShotsUntil;

        private static double Now => Time.unscaledTimeAsDouble;

        public bool isPlaying
        {
            get
            {
                if (pausedAt >= 0) return false;
                bool clipPlaying = playing && clip != null && (loop || Now - startedAt < clip.length);
                return clipPlaying || Now < oneShotsUntil;
            }
        }

        public void Play()
        {
            playing = true;
            pausedAt = -1;
            startedAt = Now;
        }

        public void Stop()
        {
            playing = false;
            pausedAt = -1;
            oneShotsUntil = 0;
        }

        public void Pause()
        {
            if (pausedAt < 0) pausedAt = Now;
        }

        public void UnPause()
        {
            if (pausedAt < 0) return;
            double paused = Now - pausedAt;
            startedAt += paused;
            if (oneShotsUntil > pausedAt) oneShotsUntil += paused;
            pausedAt = -1;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot == null) return;
            oneShotsUntil = Math.Max(oneShotsUntil, Now + oneShot.length);
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null && !playing) Play();
        }

        internal override void EngineDisable() => Stop();
    }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Bool parameters; each state is entered while its bool is true and left when it turns false.</summary>
    public sealed class Animator : Behaviour
    {
        private sealed class State
        {
            public string condition;
            public StateMachineBehaviour[] behaviours;
            public bool active;
        }

        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly List<State> states = new List<State>();

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;

        /// <summary>Host call, as the controller asset would hold: a state entered while the bool is true.</summary>
        public void AddState(string condition, params StateMachineBehaviour[] behaviours)
            => states.Add(new State { condition = condition, behaviours = behaviours });

        /// <summary>
        /// Every callback gets a default AnimatorStateInfo and layer 0, and several states can be
        /// active at once, unlike Unity's one current state per layer.
        /// </summary>
        internal void Tick()
        {
            foreach (State state in states)
            {
                bool on = GetBool(state.condition);
                if (on && !state.active)
                {
                    state.active = true;
                    foreach (StateMachineBehaviour b in state.behaviours) b.OnStateEnter(this, default, 0);
                }
                else if (on)
                {
                    foreach (StateMachineBehaviour b in state.behaviours) b.OnStateUpdate(this, default, 0);
                }
                else if (state.active)
                {
                    state.active = false;
                    foreach (StateMachineBehaviour b in state.behaviours) b.OnStateExit(this, default, 0);
                }
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public bool overrideSorting;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
