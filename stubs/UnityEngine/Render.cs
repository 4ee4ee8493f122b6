// Stand-in for the game engine's rendering, sound, particles and 2D physics (UnityEngine): values are kept, nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture2D : Object
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture = new Texture2D();
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Material source)
        {
            values = new Dictionary<string, object>(source.values);
        }

        public void SetColor(string property, Color value) { values[property] = value; }
        public void SetFloat(string property, float value) { values[property] = value; }
        public void SetInt(string property, int value) { values[property] = value; }
        public void SetTexture(string property, Texture2D value) { values[property] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material() };
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public int positionCount;
        public float startWidth;
        public float endWidth;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        /// <summary>Nothing is drawn, so a trail keeps no points: there is nothing to clear.</summary>
        public void Clear()
        {
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }
        }

        public class MainModule
        {
            public MinMaxGradient startColor;
        }

        [NonSerialized] private MainModule module = new MainModule();
        public bool isPlaying;

        public MainModule main { get { return module; } }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("PlayOneShot " + (clip == null ? "null" : clip.name));
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal Vector2 Center()
        {
            return transform.position;
        }

        internal float WorldRadius()
        {
            var s = transform.localScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }

    public class Collision2D
    {
        private readonly Collider2D other;
        private readonly Collider2D own;

        internal Collision2D(Collider2D other, Collider2D own)
        {
            this.other = other;
            this.own = own;
        }

        public GameObject gameObject { get { return other.gameObject; } }
        public Collider2D collider { get { return other; } }
        public Collider2D otherCollider { get { return own; } }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        internal static bool IsIgnored(Collider2D a, Collider2D b)
        {
            return ignored.Contains((a, b));
        }
    }
}
