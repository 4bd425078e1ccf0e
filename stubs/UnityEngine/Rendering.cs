// Stand-in for Unity's rendering, animation, effects and audio components (Sprite, SpriteRenderer, Material,
// Animator, ParticleSystem, SpriteAtlas): they keep the values set on them and draw nothing. An Animator plays
// the clips its prefab file lists (a state, trigger or bool name, a length, events; a bool's clip plays as it turns on)
// and sends their events to the object's MonoBehaviours as the clip time reaches them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Rect rect { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
    }

    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// Both constructors ignore their argument. Unlike Unity, which copies the source's
        /// properties or uses the given shader, a new Material is always white with no floats set.
        /// </summary>
        public Material(Material source) { }
        public Material(Shader shader) { }
        public Color color { get; set; } = Color.white;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; } = new Material();
        /// <summary>
        /// This gives the same object as material, whereas Unity's material getter makes a
        /// per-renderer copy of the shared one.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> playing = new List<Animator>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public AnimationClip[] clips = new AnimationClip[0];
        private AnimationClip clip;
        private float clipTime;
        private int nextEvent;
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }
        public void SetTrigger(string name) { parameters[name] = true; PlayClip(name); }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void SetBool(string name, bool value) { bool was = GetBool(name); parameters[name] = value; if (value && !was) PlayClip(name); }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && (bool)v; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void Play(string stateName) { currentState = stateName; PlayClip(stateName); }
        /// <summary>
        /// This always gives an empty state info whose length is 0, whatever the layer or the clip
        /// that is playing.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; PlayClip(stateName); }

        private void PlayClip(string name)
        {
            AnimationClip found = System.Array.Find(clips, c => c.name == name);
            if (found == null) return;
            currentState = name;
            clip = found;
            clipTime = 0;
            nextEvent = 0;
            if (!playing.Contains(this)) playing.Add(this);
        }

        internal static void AdvanceAll(float deltaTime)
        {
            playing.RemoveAll(a => a.destroyed || a.clip == null);
            foreach (Animator animator in playing.ToArray())
                if (animator.isActiveAndEnabled) animator.Advance(deltaTime);
        }

        private void Advance(float deltaTime)
        {
            AnimationClip current = clip;
            clipTime += deltaTime * speed;
            while (clip == current && nextEvent < current.events.Length && current.events[nextEvent].time <= clipTime)
                Send(current.events[nextEvent++]);
            if (clip == current && clipTime >= current.length) clip = null;
        }

        private void Send(AnimationEvent animationEvent)
        {
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo method = mb.GetType().GetMethod(animationEvent.functionName);
                if (method == null) continue;
                System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 0) { PlayerLoop.Call(mb, animationEvent.functionName); continue; }
                System.Type type = parameters[0].ParameterType;
                object argument = type.IsEnum ? System.Enum.Parse(type, animationEvent.stringParameter)
                    : type == typeof(string) ? animationEvent.stringParameter
                    : type == typeof(int) ? animationEvent.intParameter
                    : (object)animationEvent.floatParameter;
                PlayerLoop.Call(mb, animationEvent.functionName, argument);
            }
        }
    }

    // A clip of an Animator's state or trigger: its length and the events it sends, as the prefab file lists them.
    public class AnimationClip
    {
        public string name;
        public float length;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float floatParameter;
    }

    public struct AnimatorStateInfo
    {
        public float length { get; private set; }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>
        /// Nothing here adds to this list, so every atlas is empty: GetSprite gives null and
        /// spriteCount is 0. Unity's GetSprites also hands out clones, not the stored sprites.
        /// </summary>
        private readonly List<Sprite> sprites = new List<Sprite>();
        public int spriteCount { get { return sprites.Count; } }
        public Sprite GetSprite(string name) { return sprites.Find(s => s.name == name); }

        public int GetSprites(Sprite[] result)
        {
            int count = System.Math.Min(result.Length, sprites.Count);
            sprites.CopyTo(0, result, 0, count);
            return count;
        }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called, since nothing ends playback when a clip would
        /// finish as it does in Unity.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
