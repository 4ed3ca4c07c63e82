// Stand-in for the Unity engine's assets, built-in components, attributes and enums
// (UnityEngine.dll). No audio, no animation clips, no physics: each keeps only the state the
// scripts read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    /// <summary>
    /// A blank sprite: only its size, at 100 pixels per unit as Unity imports them.
    /// </summary>
    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { bounds = new Bounds { size = new Vector3(rect.width / 100, rect.height / 100, 0) } };
        }
    }

    public class AudioClip : Object
    {
        internal AudioClip(float length)
        {
            this.length = length;
        }

        public float length { get; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get; set; }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    /// <summary>
    /// Silent: Play only marks the clip as playing.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }
    }

    /// <summary>
    /// Keeps bools. The clips are assets: Events tells, for a trigger, the animation event that
    /// its clip ends with; SetTrigger sends it on the next frame.
    /// </summary>
    public class Animator : Behaviour
    {
        public Dictionary<string, string> Events = new Dictionary<string, string>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out var value) && value;
        }

        public void SetTrigger(string name)
        {
            Engine.Triggers.Add(new KeyValuePair<Animator, string>(this, name));
        }
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>
    /// Moves its transform; the only ground is the plane y = 0.
    /// </summary>
    public class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            var position = transform.position + motion;
            isGrounded = position.y <= 0;
            if (isGrounded)
            {
                position.y = 0;
            }
            transform.position = position;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class ExecuteInEditMode : Attribute
    {
    }

    public enum KeyCode
    {
        Escape
    }

    public enum SystemLanguage
    {
        English,
        Italian,
        Polish,
        Unknown
    }

    public enum ScreenOrientation
    {
        Portrait,
        LandscapeLeft
    }
}
