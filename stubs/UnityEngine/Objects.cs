// Stands in for Unity's objects, components and frame loop (UnityEngine); not the real thing, it draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Releases what the object holds (a texture's pixels); null is let be.</summary>
        public static void Destroy(Object obj) => obj?.Release();

        protected virtual void Release() { }
    }

    public class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();

        /// <summary>
        /// The name is ignored here, unlike Unity, where it becomes the object's name.
        /// </summary>
        public GameObject(string name)
        {
            PlayerLoop.GameObjects.Add(this);
        }

        internal IEnumerable<Component> Components => _components;

        /// <summary>Adds the component and calls its Awake at once, as Unity does.</summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.Behaviours.Add(behaviour);
                PlayerLoop.Send(behaviour, "Awake");
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;
    }

    public class Camera : Component
    {
        public Color backgroundColor;

        /// <summary>
        /// Returns the first Camera of any GameObject, unlike Unity, which gives the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in PlayerLoop.GameObjects)
                    foreach (Component component in gameObject.Components)
                        if (component is Camera camera)
                            return camera;
                return null;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponentAttribute : Attribute
    {
        /// <summary>
        /// The type is ignored, so AddComponent never adds the required component, unlike Unity,
        /// which adds it.
        /// </summary>
        public RequireComponentAttribute(Type requiredComponent) { }
    }

    /// <summary>
    /// The stand-in's host side: what the Unity player does each frame. Driving API for the player and tests.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Start (once), Update, LateUpdate, OnGUI on every MonoBehaviour; then clears the one-frame input.</summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (behaviour.Started) continue;
                behaviour.Started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                Send(behaviour, "Update");
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                Send(behaviour, "LateUpdate");
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                GUI.BeginPass();
                // OnGUI is sent once per behaviour per frame here, unlike Unity, which sends it
                // once per GUI event, at least for layout and for repaint.
                Send(behaviour, "OnGUI");
            }
            Input.EndFrame();
            GUI.EndFrame();
        }

        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                Send(behaviour, "OnApplicationQuit");
        }

        /// <summary>Forgets every GameObject, input, time, GUI state and the screen size, for a fresh scene.</summary>
        public static void Reset()
        {
            GameObjects.Clear();
            Behaviours.Clear();
            Input.Reset();
            GUI.Reset();
            Time.deltaTime = 0f;
            Time.time = 0f;
            Screen.SetResolution(1280, 720, false);
        }

        /// <summary>Calls the named message, public or not, declared on the type or a base type; logs what it throws.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Font : Object
    {
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels in Unity's order: row 0 is the bottom row.</summary>
    public class Texture2D : Texture
    {
        Color32[] _pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, _pixels, _pixels.Length);

        /// <summary>
        /// Does nothing here, unlike Unity, which uploads the pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        protected override void Release() => _pixels = null;

        /// <summary>PNG with the top row first.</summary>
        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        /// <summary>Reads a PNG (top row first) and takes its size; false, and the texture as it was, for data that is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            _pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }
    }

    public static class Resources
    {
        /// <summary>A Texture2D from Resources/&lt;path&gt;.png beside the program; null for anything else.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (typeof(T) != typeof(Texture2D) || !File.Exists(file))
                return null;
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.LoadImage(File.ReadAllBytes(file));
            return texture as T;
        }
    }
}
