// Stand-in for Unity's engine (UnityEngine): cameras, renderers, materials, textures, particles,
// animations and audio. Rendering draws nothing: these hold the values set on them; a picture taken
// is a blank PNG of the right size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine {
    public class Texture : Object {
        public int width, height;
    }

    public enum TextureFormat { RGB24, RGBA32, ARGB32 }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        /// <summary>
        /// The body is empty, so the texture gets no pixels. Unity copies the given rectangle of
        /// the active render target here.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }

        /// <summary>
        /// Reads only the big-endian width and height from where a PNG header keeps them, and
        /// decodes no pixels. Any 24 or more bytes return true, whereas Unity decodes the image and
        /// returns false for data it cannot read.
        /// </summary>
        public bool LoadImage(byte[] data) {
            if (data == null || data.Length < 24) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        // A blank (black) RGB picture of the texture's size, as a valid PNG.
        public byte[] EncodeToPNG() {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            var raw = new byte[(width * 3 + 1) * height];
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(Stream s, int v) {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }

        static void Chunk(Stream s, string type, byte[] data) {
            WriteInt(s, data.Length);
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed) {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(s, (int)~crc);
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object { }

    public class Shader : Object {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[name] = value; }
    }

    public class Material : Object {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Vector2 GetTextureOffset(string name) {
            object v;
            return values.TryGetValue("offset" + name, out v) ? (Vector2)v : Vector2.zero;
        }

        public void SetTextureOffset(string name, Vector2 offset) { values["offset" + name] = offset; }

        public void SetFloat(string name, float value) { values[name] = value; }

        public float GetFloat(string name) {
            object v;
            return values.TryGetValue(name, out v) ? (float)v : 0f;
        }
    }

    public class Renderer : Component {
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Camera : Behaviour {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
        float _aspect = -1;

        public static Camera main {
            get {
                return EngineHost.SceneObjects().Where(go => go.tag == "MainCamera" && go.activeInHierarchy)
                    .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        public float aspect {
            get { return _aspect > 0 ? _aspect : (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        public void Render() { }

        /// <summary>
        /// Treats the camera as orthographic and unrotated, so z is a plain difference. Unity uses
        /// the camera's own projection and rotation.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p) {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v) {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2 * orthographicSize, c.z + v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) {
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }
    }

    public class ParticleSystem : Component {
        public bool enableEmission = true;
        public Color startColor = Color.white;
        public int emitted;

        public void Emit(int count) { emitted += count; }
    }

    public class AnimationState {
        public float speed = 1f;
    }

    public class Animation : Behaviour {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] {
            get {
                AnimationState s;
                // An unknown name creates and keeps a new state, whereas Unity returns null for a
                // clip the component lacks.
                if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState();
                return s;
            }
        }
    }

    public class AnimationEvent {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object {
        public float length;
        readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        public AnimationEvent[] events {
            get { return clipEvents.ToArray(); }
        }

        public void AddEvent(AnimationEvent e) { clipEvents.Add(e); }
    }

    public class RuntimeAnimatorController : Object {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    // Holds its parameters; plays the controller's clips by state name (the first one when enabled)
    // and sends their animation events to the object's scripts as the clip's time passes them.
    public class Animator : Behaviour, ITicking {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        AnimationClip playing;
        float clipTime;

        void OnEnable() {
            if (playing == null && runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0) {
                Play(runtimeAnimatorController.animationClips[0].name);
            }
        }

        public void Play(string stateName) {
            playing = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == stateName);
            clipTime = 0;
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }

        public bool GetBool(string name) {
            object v;
            return parameters.TryGetValue(name, out v) && (bool)v;
        }

        public void SetTrigger(string name) { parameters[name] = true; }

        void ITicking.Tick(float deltaTime) {
            if (playing == null) return;
            AnimationClip clip = playing;
            float from = clipTime;
            clipTime += deltaTime;
            foreach (AnimationEvent e in clip.events) {
                if ((from == 0 || e.time > from) && e.time <= clipTime) SendMessage(e.functionName);
            }
            if (playing == clip && clipTime >= clip.length) playing = null;
        }
    }

    public class AudioClip : Object { }

    // Playing follows Play and Stop.
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        bool playing;

        public bool isPlaying {
            get { return playing; }
        }

        public void Play() { playing = true; }
        /// <summary>
        /// The delay is ignored and isPlaying is true at once. Unity starts the clip only after
        /// delay seconds.
        /// </summary>
        public void PlayDelayed(float delay) { playing = true; }
        public void Stop() { playing = false; }
    }

    // Assets kept in a Resources folder, loaded by path. There are no asset files here: a load gives a blank
    // asset of the type asked for, named by its path.
    public static class Resources {
        public static T Load<T>(string path) where T : Object {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            return asset;
        }
    }
}

namespace UnityEngine.Audio {
    // Holds the exposed parameters set on it. An asset: code loads it, as in Unity, and does not make one.
    public class AudioMixer : Object {
        AudioMixer() { }

        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned, whereas Unity returns false for a parameter the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) {
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) {
            return exposed.TryGetValue(name, out value);
        }
    }
}
