// Stand-in for the Unity engine: legacy Animation, Animator, ParticleSystem, audio and rendering types. Nothing is drawn
// or heard; with no art every clip, particle burst or sound lasts a fixed short time.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public float length => Animation.ClipLength;
        public float speed { get; set; } = 1f;
        public float time { get; set; }
    }

    public class Animation : Behaviour
    {
        internal const float ClipLength = 0.5f;     // every clip lasts this long (scaled time)
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        float m_end = float.NegativeInfinity;

        public bool isPlaying => Time.time < m_end;
        public bool Play() { m_end = Time.time + ClipLength; return true; }
        /// <summary>
        /// The name is ignored and true is returned. Unity plays the named clip and returns false
        /// when the component has no clip of that name.
        /// </summary>
        public bool Play(string animation) => Play();
        public AnimationState this[string name]
        {
            get { if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState(); return s; }
        }
    }

    public struct AnimatorStateInfo
    {
        public float length => Animation.ClipLength;
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName) { }
        /// <summary>
        /// This stub always gives the default struct, whose length is the fixed clip length. Unity
        /// reports the state the Animator is in.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
    }

    public class ParticleSystem : Component
    {
        float m_end = float.NegativeInfinity;
        public void Play() => m_end = Time.time + Animation.ClipLength;
        public bool isPlaying => Time.time < m_end;
        public bool IsAlive(bool withChildren) => isPlaying;
    }

    public class AudioClip : Object { }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_clip;
        [SerializeField] bool m_loop, m_playOnAwake = true;
        [SerializeField] float m_volume = 1f, m_reverbZoneMix = 1f;
        float m_end = float.NegativeInfinity;
        bool m_playing;

        public AudioClip clip { get => m_clip; set => m_clip = value; }
        public bool loop { get => m_loop; set => m_loop = value; }
        public bool playOnAwake { get => m_playOnAwake; set => m_playOnAwake = value; }
        public float volume { get => m_volume; set => m_volume = value; }
        public float reverbZoneMix { get => m_reverbZoneMix; set => m_reverbZoneMix = value; }
        // A looping source plays until stopped; any other plays for a short while (unscaled time).
        public bool isPlaying => m_playing && (m_loop || Time.unscaledTime < m_end);
        public void Play() { m_playing = true; m_end = Time.unscaledTime + Animation.ClipLength; }
        public void Stop() => m_playing = false;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
    }

    public class Texture : Object
    {
        internal int m_width = 2, m_height = 2;
        public int width => m_width;
        public int height => m_height;
    }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Texture
    {
        byte[] m_data;
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_width = width; m_height = height; }
        // Keeps the bytes; a PNG's size is read from its header.
        public bool LoadImage(byte[] data)
        {
            m_data = data;
            if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return data != null && data.Length > 0;
        }
        /// <summary>
        /// This stub gives back the bytes last passed to LoadImage, or else a blank 1x1 PNG. Unity
        /// encodes the texture's pixels.
        /// </summary>
        public byte[] EncodeToPNG() => m_data ?? (byte[])BlankPng.Clone();

        // A valid 1x1 transparent PNG.
        static readonly byte[] BlankPng = System.Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        internal Material() { }
        public Material(Material source) { mainTexture = source.mainTexture; renderQueue = source.renderQueue; m_shader = source.m_shader; }
        Shader m_shader;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 3000;
        public Shader shader { get => m_shader; set => m_shader = value; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_material;
        MaterialPropertyBlock m_block;
        public Material material { get => m_material ??= new Material(); set => m_material = value; }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_block = properties;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_sprite;
        public Sprite sprite { get => m_sprite; set => m_sprite = value; }
    }

    public enum FullScreenMovieControlMode { Hidden = 3 }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            // This stub only logs the path, and no movie plays.
            Debug.Log("PlayFullScreenMovie: " + path);
            return true;
        }
    }
}
