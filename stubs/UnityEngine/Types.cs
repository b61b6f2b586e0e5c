// Stand-in of the Unity engine (UnityEngine): maths, graphics, audio, attributes, SystemInfo and the
// Android bridge. Plain data holders where Unity would render or play; not part of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }
    }

    /// <summary>Kept as Euler angles in degrees: the stand-in composes no rotations.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion { eulerAngles = euler };
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            return Euler(Vector3.Lerp(a.eulerAngles, b.eulerAngles, t));
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static bool operator ==(Color x, Color y)
        {
            return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from a PNG's header; the stand-in keeps no pixels.</summary>
        public bool LoadImage(byte[] data)
        {
            var signature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (var i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        /// <summary>A valid all-black greyscale PNG of the given size.</summary>
        internal static byte[] BlankPng(int width, int height)
        {
            var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            WriteChunk(output, "IHDR", header);
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[width + 1];
                for (var y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            WriteChunk(output, "IDAT", pixels.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var bytes = new byte[data.Length + 12];
            WriteInt(bytes, 0, data.Length);
            for (var i = 0; i < 4; i++)
            {
                bytes[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, bytes, 8, data.Length);
            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= bytes[i];
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(bytes, data.Length + 8, (int)~crc);
            output.Write(bytes, 0, bytes.Length);
        }

        private static void WriteInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }
    }

    public class Shader : Object
    { }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Material(Shader shader)
        { }

        public void SetColor(string name, Color value)
        {
            _values[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            _values[name] = value;
        }

        public Color GetColor(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (Color)value : new Color();
        }

        public float GetFloat(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (float)value : 0f;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>Keeps only the clip's length; the stand-in plays no sound.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>A bundle of assets; the stand-in's bundle file is one prefab in its text format.</summary>
    public class AssetBundle : Object
    {
        private GameObject _asset;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                return new AssetBundle { _asset = Prefab.Read(System.Text.Encoding.UTF8.GetString(binary)) };
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return new[] { (T)(Object)_asset };
        }

        public void Unload(bool unloadAllLoadedObjects)
        { }
    }

    /// <summary>Plays nothing: keeps the play state and advances time while playing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public bool mute;
        private bool _playing;

        public float time { get; set; }

        public void Play()
        {
            _playing = true;
        }

        public void Pause()
        {
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            time = 0;
        }

        private void Update()
        {
            if (!_playing || clip == null)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= clip.length)
            {
                time = loop ? 0 : clip.length;
                _playing = loop;
            }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var gameObject in Host.objects)
                {
                    var camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.isActiveAndEnabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) : this(type, null)
        { }

        public RequireComponent(Type type, Type type2)
        {
            Types = new[] { type, type2 };
        }

        public Type[] Types { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    { }

    public enum DeviceType
    {
        Handheld,
    }

    /// <summary>A phone's description, fixed for the stand-in.</summary>
    public static class SystemInfo
    {
        public static readonly string deviceUniqueIdentifier = Environment.MachineName.ToLowerInvariant() + "-standin";
        public static readonly string deviceModel = "Stand-in phone";
        public static readonly string deviceName = Environment.MachineName;
        public static readonly DeviceType deviceType = DeviceType.Handheld;
        public static readonly string operatingSystem = Environment.OSVersion.ToString();
        public static readonly string processorType = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static readonly int processorCount = Environment.ProcessorCount;
        public static readonly Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Null;
        public static readonly string graphicsDeviceVendor = "none";
    }

    /// <summary>
    /// Stand-in of the bridge to Android's Java classes: no Java runs here, so every call is logged and
    /// recorded in Calls (target, method, arguments) for the host to read.
    /// </summary>
    public class AndroidJavaObject
    {
        public static readonly List<AndroidJavaCall> Calls = new List<AndroidJavaCall>();

        public AndroidJavaObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log(ClassName + "." + methodName + "(" + string.Join(", ", args) + ")");
            Calls.Add(new AndroidJavaCall { Target = this, Method = methodName, Args = args });
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject(ClassName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        { }
    }

    public sealed class AndroidJavaCall
    {
        public AndroidJavaObject Target;
        public string Method;
        public object[] Args;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null,
    }
}

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }
    }
}
