// Stand-in for the rest of the engine (UnityEngine) that the scripts use: Time, Input, PlayerPrefs,
// Debug, Application, Renderer, Material, Texture, Animator, Camera, ParticleSystem, AnimationCurve,
// ICanvasRaycastFilter and the inspector attributes. Nothing is drawn; these hold state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static int _frameCount;

        // Game time only: every frame is one fixed step of 0.02 s
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount => _frameCount;
        public static float time => _frameCount * 0.02f;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        static readonly Dictionary<string, int> _pressFrames = new Dictionary<string, int>();

        // Host-facing: holds an axis or a button (not 0 is down) from the next frame on
        public static void Set(string pName, float pValue)
        {
            if (!GetButton(pName) && pValue != 0)
                _pressFrames[pName] = Time.frameCount + 1;
            _values[pName] = pValue;
        }

        /// <summary>
        /// An axis never set reads as 0 here, where Unity throws ArgumentException for an axis that
        /// is not set up, and the value comes back as set, with none of Unity's keyboard smoothing.
        /// </summary>
        public static float GetAxis(string pName) => _values.TryGetValue(pName, out float vValue) ? vValue : 0;
        public static bool GetButton(string pName) => GetAxis(pName) != 0;
        public static bool GetButtonDown(string pName) => GetButton(pName) && _pressFrames[pName] == Time.frameCount;
    }

    // Kept in a plain file that outlives the program: $PLAYERPREFS_FILE, else ~/.playerprefs.json
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> _values;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".playerprefs.json");

        static Dictionary<string, string> Values => _values ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static bool HasKey(string pKey) => Values.ContainsKey(pKey);
        public static string GetString(string pKey) => Values.TryGetValue(pKey, out string vValue) ? vValue : "";
        /// <summary>
        /// A key stored with SetString that holds no number makes float.Parse throw here; Unity
        /// keeps types apart and returns 0.
        /// </summary>
        public static float GetFloat(string pKey) => HasKey(pKey) ? float.Parse(Values[pKey], CultureInfo.InvariantCulture) : 0;

        public static void SetString(string pKey, string pValue)
        {
            Values[pKey] = pValue;
        }

        public static void SetFloat(string pKey, float pValue)
        {
            Values[pKey] = pValue.ToString("R", CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class Debug
    {
        public static void Log(object pMessage) => Console.WriteLine(pMessage);
        public static void LogFormat(string pFormat, params object[] pArgs) => Console.WriteLine(pFormat, pArgs);
        public static void LogWarningFormat(string pFormat, params object[] pArgs) => Console.WriteLine("Warning: " + pFormat, pArgs);
        public static void LogException(Exception pException) => Console.WriteLine("Error: " + pException);
    }

    public static class Application
    {
        // Host-facing: the host's loop ends once it is set
        public static bool HasQuit { get; internal set; }

        public static void Quit()
        {
            HasQuit = true;
        }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material pSource)
        {
            name = pSource.name;
            color = pSource.color;
            mainTexture = pSource.mainTexture;
            _colors = new Dictionary<string, Color>(pSource._colors);
        }

        public void SetColor(string pName, Color pColor) => _colors[pName] = pColor;
        public Color GetColor(string pName) => _colors.TryGetValue(pName, out Color vColor) ? vColor : Color.black;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        bool _instanced;

        // Gives this renderer its own copies on first use
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _instanced = true;
                    // The copies keep the source's name, where Unity adds " (Instance)" to an
                    // instanced material's name.
                    sharedMaterials = sharedMaterials.Select(m => new Material(m)).ToArray();
                }
                return sharedMaterials;
            }
        }

        public Material material => materials[0];
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetFloat(string pName, float pValue) => _parameters[pName] = pValue;
        public void SetBool(string pName, bool pValue) => _parameters[pName] = pValue;
        public void SetTrigger(string pName) => _parameters[pName] = true;
    }

    public class Camera : Behaviour
    {
    }

    public enum ParticleSystemStopAction
    {
        None,
        Callback
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// A new system in Unity has a 5 s duration with looping and play on awake on; here
        /// playOnAwake starts off and duration at 1.
        /// </summary>
        public bool loop = true, playOnAwake;
        public float duration = 1, startSpeed, emissionRate;
        public ParticleSystemStopAction stopAction;
        internal bool _awoken;
        bool _playing, _stopped;
        float _elapsed;

        public bool isPlaying => _playing;
        public MainModule main => new MainModule { _system = this };
        public EmissionModule emission => new EmissionModule { _system = this };

        public void Play()
        {
            _playing = true;
            _elapsed = 0;
        }

        public void Stop()
        {
            _stopped |= _playing && stopAction == ParticleSystemStopAction.Callback;
            _playing = false;
        }

        // One that does not loop stops after its duration; a Callback one tells its object's scripts
        internal static void StepAll()
        {
            foreach (ParticleSystem vSystem in Engine.Find<ParticleSystem>(false))
            {
                if (vSystem._playing && !vSystem.loop && (vSystem._elapsed += Time.deltaTime) >= vSystem.duration - 1e-4f)
                    vSystem.Stop();
                if (vSystem._stopped)
                {
                    vSystem._stopped = false;
                    // With no particles to wait for, the message goes in the StepAll after Stop;
                    // Unity sends it only once every particle has died.
                    Engine.SendToObject(vSystem.gameObject, "OnParticleSystemStopped");
                }
            }
        }

        public struct MainModule
        {
            internal ParticleSystem _system;

            public float startSpeed
            {
                get => _system.startSpeed;
                set => _system.startSpeed = value;
            }
        }

        public struct EmissionModule
        {
            internal ParticleSystem _system;

            public float rateOverTime
            {
                get => _system.emissionRate;
                set => _system.emissionRate = value;
            }

            public float rateOverTimeMultiplier
            {
                get => _system.emissionRate;
                set => _system.emissionRate = value;
            }
        }
    }

    public class AnimationCurve
    {
        float _t0, _v0, _t1, _v1;

        public static AnimationCurve Linear(float pTimeStart, float pValueStart, float pTimeEnd, float pValueEnd) =>
            new AnimationCurve { _t0 = pTimeStart, _v0 = pValueStart, _t1 = pTimeEnd, _v1 = pValueEnd };

        public float Evaluate(float pTime) => Mathf.Lerp(_v0, _v1, (pTime - _t0) / (_t1 - _t0));
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 pScreenPoint, Camera pEventCamera);
    }

    // Inspector attributes: they do nothing here
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string pHeader)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool pShowAlpha, bool pHdr)
        {
        }
    }
}
