// Stand-in for the Spine runtime and spine-unity (SkeletonAnimation, SkeletonDataAsset, AtlasAsset,
// AnimationState, TrackEntry, ...): with no art a skeleton has no animations, and a played track lasts
// a fixed short time (its AnimationEnd).
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation { }

    public class SkeletonData
    {
        public float height;

        public Animation FindAnimation(string name) => null;   // none without art
    }

    public class Skeleton
    {
        public float a = 1f;   // alpha
    }

    public class ExposedList<T>
    {
        public T[] Items = new T[0];
    }

    public class TrackEntry
    {
        public float AnimationEnd = 1f;   // seconds: how long any played animation lasts without art
    }

    public class AnimationStateData
    {
        public readonly SkeletonData skeletonData;
        public AnimationStateData(SkeletonData data) { skeletonData = data; }
    }

    public class AnimationState
    {
        public AnimationStateData Data { get; }
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data; }

        internal void SetAnimation(int track)
        {
            if (Tracks.Items.Length <= track) System.Array.Resize(ref Tracks.Items, track + 1);
            Tracks.Items[track] = new TrackEntry();
        }
    }
}

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        // The atlas page's material is missing art too: a blank one.
        public Material[] materials = { Resources.Load<Material>("Spine/AtlasMaterial") };
    }

    // Resources.Load gives a blank one: one atlas with one material, and a skeleton with no animations.
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets = { new AtlasAsset() };
        SkeletonData mData;

        public SkeletonData GetSkeletonData(bool quiet) => mData ??= new SkeletonData();
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        [SerializeField] string _animationName;
        public bool loop;
        public float timeScale = 1f;

        public Skeleton skeleton { get; private set; }
        public AnimationState state { get; private set; }
        public AnimationState AnimationState => state;
        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();

        // Setting it plays that animation on track 0, even one the skeleton lacks (no art).
        public string AnimationName
        {
            get => _animationName;
            set { _animationName = value; PlayCurrent(); }
        }

        // A scene's skeleton always has its data; with the art missing, a blank asset stands in when none was set.
        void Awake()
        {
            if (skeletonDataAsset == null) skeletonDataAsset = Resources.Load<SkeletonDataAsset>("Spine/Blank_SkeletonData");
            Initialize(false);
        }

        // Builds the skeleton and its state from skeletonDataAsset and plays AnimationName, if set.
        public void Initialize(bool overwrite)
        {
            if (skeletonDataAsset == null || (state != null && !overwrite)) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton();
            state = new AnimationState(new AnimationStateData(data));
            PlayCurrent();
        }

        void PlayCurrent()
        {
            if (state != null && !string.IsNullOrEmpty(_animationName)) state.SetAnimation(0);
        }
    }
}
