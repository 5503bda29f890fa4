// Stand-in for Unity's rendering, animation and audio: no renderer or sound device, only the state the
// scripts set and read back (sprites, colours, textures with their sizes, camera projection, animator state).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine {
    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>Reads the size of a PNG; the pixels are not decoded (nothing draws them).</summary>
        public bool LoadImage(byte[] data) {
            // Only PNG is accepted, while Unity's LoadImage also reads JPG data and decodes the
            // pixels.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
        /// <summary>
        /// Copies nothing, while in Unity this reads pixels from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>A valid PNG of the texture's size with blank (transparent) pixels.</summary>
        public byte[] EncodeToPNG() {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++) {
                raw.WriteByte(0);
                raw.Write(new byte[width * 4], 0, width * 4);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static uint Crc32(byte[] data) {
            uint c = 0xFFFFFFFF;
            foreach (byte d in data) {
                c ^= d;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }
        static void Chunk(Stream s, string type, byte[] data) {
            var b = new byte[4];
            BigEndian(b, 0, data.Length);
            s.Write(b, 0, 4);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            BigEndian(b, 0, (int)Crc32(body));
            s.Write(b, 0, 4);
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
        /// <summary>
        /// pixelsPerUnit and pivot are dropped, so bounds assume 100 pixels per unit and are
        /// centred on the origin, while Unity uses both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Material : Object {
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { }
    }
    public class Shader : Object {
        /// <summary>
        /// An unknown name still gives a shader here, unlike Unity, where Find returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Renderer : Component {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's isVisible means some camera sees the renderer, while here it only checks enabled
        /// and active.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }
    public class MeshRenderer : Renderer { }
    public enum MeshTopology { Triangles = 0, Lines = 3, Points = 5 }
    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public void Clear() { vertices = new Vector3[0]; }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { }
    }
    public class MeshFilter : Component {
        public Mesh mesh { get; set; } = new Mesh();
    }
    public class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] p) { for (int i = 0; i < p.Length && i < positions.Length; i++) positions[i] = p[i]; }
    }

    public class ParticleSystem : Component {
        public struct MinMaxGradient {
            public Color color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
        public struct MainModule {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }
        bool playing;
        MinMaxGradient startColor;
        public MainModule main => new MainModule { system = this };
        public bool isPlaying => playing;
        public int particleCount => playing ? 1 : 0;
        public void Play() => playing = true;
        public void Play(bool withChildren) => playing = true;
        public void Stop() => playing = false;
        public void Stop(bool withChildren) => playing = false;
        public void Clear() { }
    }

    /// <summary>An orthographic camera: screen to world and back; Render draws nothing.</summary>
    public class Camera : Behaviour {
        /// <summary>
        /// With no camera tagged MainCamera this falls back to any camera, where Unity's
        /// Camera.main gives null.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? FindObjectOfType<Camera>();
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Vector3 ScreenToWorldPoint(Vector3 p) {
            // Always maps orthographically and ignores the camera's rotation, even when
            // orthographic is false.
            float unit = 2f * orthographicSize / pixelHeight;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - pixelWidth / 2f) * unit, c.y + (p.y - pixelHeight / 2f) * unit, c.z + p.z);
        }
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(p), transform.forward);
        public void Render() { }
    }

    public class AudioClip : Object {
        public float length { get; set; }
    }
    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        void Awake() { if (playOnAwake && clip != null) Play(); }
        /// <summary>
        /// No time passes for a clip, so isPlaying stays true until Stop, while Unity clears it
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() => isPlaying = false;
    }

    public class RuntimeAnimatorController : Object {
        /// <summary>The state machine behaviours the host attaches to a state ("" for every state): they hear it entered and left.</summary>
        public readonly List<(string state, StateMachineBehaviour behaviour)> behaviours = new List<(string, StateMachineBehaviour)>();
        /// <summary>Transitions the host declares: from a state (or "" for any), on a parameter set true ("!name": false;
        /// "": the state's length has run), to a state.</summary>
        public readonly List<(string from, string parameter, string to)> transitions = new List<(string, string, string)>();
        public string defaultState = "";
    }
    public class StateMachineBehaviour : ScriptableObject {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
    public struct AnimatorStateInfo {
        internal string stateName;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
        /// <summary>
        /// Every state lasts one second here, while Unity gives the length of the state's motion.
        /// </summary>
        public float length => 1f;
    }

    /// <summary>Current state, parameters and speed; Play and the host's transitions change the state.</summary>
    public class Animator : Behaviour {
        RuntimeAnimatorController controller;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        AnimatorStateInfo state;
        /// <summary>
        /// Nothing reads speed, so timed transitions run at the same rate whatever its value, while
        /// Unity scales playback by it.
        /// </summary>
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController {
            get => controller;
            set {
                controller = value;
                if (value != null) Enter(value.defaultState);
            }
        }
        public static int StringToHash(string name) {
            unchecked {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
        float enteredAt;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            Follow();
            return state;
        }
        public void Play(string stateName) => Play(stateName, 0);
        public void Play(string stateName, int layer, float normalizedTime = 0f) {
            // A controller with declared transitions plays only its own states, as Unity ignores unknown ones.
            if (controller == null || controller.transitions.Count == 0 || controller.defaultState == stateName
                || controller.transitions.Any(t => t.from == stateName || t.to == stateName)) Enter(stateName);
        }
        public void Play(int stateNameHash) => Play(stateNameHash, 0);
        public void Play(int stateNameHash, int layer, float normalizedTime = 0f) {
            string known = controller?.transitions.SelectMany(t => new[] { t.from, t.to }).FirstOrDefault(n => StringToHash(n) == stateNameHash);
            Play(known ?? stateNameHash.ToString(), layer);
        }
        // The behaviours hear the change at the animator's next update, as in Unity (not inside the call that made it).
        void Enter(string stateName) {
            AnimatorStateInfo left = state, entered = new AnimatorStateInfo { stateName = stateName };
            state = entered;
            enteredAt = Time.time;
            if (controller == null || controller.behaviours.Count == 0) return;
            var behaviours = controller.behaviours.ToList();
            int frame = Time.frameCount;
            Engine.pendingWork.Add(() => {
                if (Time.frameCount == frame) return false;
                try {
                    foreach (var b in behaviours)
                        if (this && left.stateName != null && (b.state == "" || b.state == left.stateName)) b.behaviour.OnStateExit(this, left, 0);
                    foreach (var b in behaviours)
                        if (this && (b.state == "" || b.state == stateName)) b.behaviour.OnStateEnter(this, entered, 0);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
                return true;
            });
        }
        bool Holds(string p) => p == "" ? Time.time - enteredAt >= state.length : p.StartsWith("!") ? !GetBool(p.Substring(1)) : GetBool(p) || triggers.Contains(p);
        /// <summary>
        /// Transitions are taken only when SetBool, SetTrigger or GetCurrentAnimatorStateInfo calls
        /// this, one per call, while Unity checks them every update, so a timed transition here
        /// waits until the state is read.
        /// </summary>
        void Follow() {
            if (controller == null || !enabled) return;
            foreach (var t in controller.transitions)
                if ((t.from == "" || t.from == state.stateName) && t.to != state.stateName && Holds(t.parameter)) {
                    triggers.Remove(t.parameter);
                    Enter(t.to);
                    return;
                }
        }
        public void SetBool(string name, bool value) { bools[name] = value; Follow(); }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) { triggers.Add(name); Follow(); }
    }
}
