// Stand-in for the Unity engine's scene, life cycle and value types: only the members that src/
// calls, plus Engine, the host's frame loop that the start and the tests drive. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side: the live objects of the scene and the clock; Frame runs one frame.
    /// </summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static double time;
        private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        /// <summary>
        /// Calls each enabled behaviour's own Start once, then its Update, and moves the clock on.
        /// </summary>
        public static void Frame()
        {
            foreach (var b in objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!b.enabled || !objects.Contains(b.gameObject))
                    continue;
                if (started.Add(b))
                    Call(b, "Start");
                Call(b, "Update");
            }
            time += 1 / 60.0;
        }

        private static void Call(MonoBehaviour b, string name)
        {
            b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(b, null);
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Copies a GameObject with its components' field values and its children.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var o = (GameObject)(Object)original;
            var copy = new GameObject(o.name + "(Clone)");
            // The clone keeps the fresh RectTransform that its constructor made, so its
            // anchoredPosition and sizeDelta start at zero. Unity instead copies the original's
            // transform values.
            foreach (var c in o.components.Where(c => !(c is Transform)))
                copy.components.Add(c.CopyTo(copy));
            foreach (var child in o.transform.children)
                Instantiate(child.gameObject).transform.SetParent(copy.transform);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Takes a GameObject and its children out of the scene and out of its parent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var o = (GameObject)obj;
            o.transform.SetParent(null);
            foreach (var child in o.transform.children.ToList())
                Destroy(child.gameObject);
            // Removal takes effect at once, so later code in the same frame no longer finds the
            // object. Unity destroys at the end of the current frame.
            Engine.objects.Remove(o);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component CopyTo(GameObject o)
        {
            // This is a shallow copy: array and list fields stay shared with the original, whereas
            // Unity's Instantiate gives the clone its own copies of serialized fields.
            var c = (Component)MemberwiseClone();
            c.gameObject = o;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine to its end at once; the stand-in's requests finish when they are sent.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) ;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform parent;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Rect rect => new Rect { size = sizeDelta };
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Rect
    {
        public Vector2 size;
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public int width;
        public int height;
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            colors.CopyTo(pixels, 0);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
                pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // No wrap mode applies: Unity clamps or repeats out-of-range coordinates, while here
            // they index the flat array directly.
            return pixels[y * width + x];
        }

        public void Apply()
        {
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static bool runInBackground;
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class HideInInspectorAttribute : Attribute
    {
    }
}
