// Stand-in for the engine's player loop (UnityEngine): the frame and its order, message methods,
// waking, prefab cloning, scenes (SceneManager) and Resources. Host-facing: Engine, SceneManager.Register,
// Resources.Register.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<Object> _destroyQueue = new List<Object>();
        internal static int _building, _fixedPass;
        internal static bool _buildingAsset;

        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Builds objects whose Awake waits until the whole of them is built and wired
        public static void Build(Action pBuild)
        {
            _building++;
            try
            {
                pBuild();
            }
            finally
            {
                _building--;
            }
            WakeAll();
        }

        // Builds an asset: in no scene, never woken
        public static GameObject Prefab(Func<GameObject> pBuild)
        {
            _buildingAsset = true;
            try
            {
                return pBuild();
            }
            finally
            {
                _buildingAsset = false;
            }
        }

        public static void Run(float pSeconds)
        {
            for (int i = Mathf.FloorToInt(pSeconds / Time.deltaTime + 0.5f); i > 0 && !Application.HasQuit; i--)
                Frame();
        }

        public static void Frame()
        {
            Time._frameCount++;
            if (SceneManager._pending != null)
                LoadPending();

            foreach (Behaviour vBehaviour in Running(false))
            {
                if (!vBehaviour._started && vBehaviour._gameObject.activeInHierarchy && vBehaviour.enabled)
                {
                    vBehaviour._started = true;
                    Send(vBehaviour, "Start");
                }
            }
            SendAll("FixedUpdate");
            // Exactly one FixedUpdate and one physics step run per frame here, whatever time
            // passed; Unity runs as many fixed steps as the elapsed time calls for, from none to
            // several.
            Physics.Step();
            _fixedPass++;
            StepCoroutines(true);
            SendAll("Update");
            StepCoroutines(false);
            ParticleSystem.StepAll();

            foreach (Object vObject in _destroyQueue.ToArray())
            {
                if (vObject is GameObject vGameObject)
                    Remove(vGameObject);
                else if (vObject is Component vComponent && vComponent)
                {
                    vComponent._destroyed = true;
                    vComponent._gameObject._components.Remove(vComponent);
                }
            }
            _destroyQueue.Clear();
        }

        // Clears every object, asset and setting, as a new start of the program would
        public static void Reset()
        {
            foreach (GameObject vObject in _objects.ToArray())
                vObject._destroyed = true;
            _objects.Clear();
            _destroyQueue.Clear();
            _building = 0;
            _fixedPass = 0;
            Time._frameCount = 0;
            SceneManager._pending = SceneManager._active = null;
            SceneManager._builders.Clear();
            Resources._assets.Clear();
            Input._values.Clear();
            PlayerPrefs._values = null;
            Application.HasQuit = false;
            Photon.Pun.PhotonNetwork.Reset();
        }

        static void LoadPending()
        {
            string vName = SceneManager._pending;
            SceneManager._pending = null;
            foreach (GameObject vObject in _objects.ToArray())
                if (vObject.transform.parent == null && !vObject._keep)
                    Remove(vObject);
            SceneManager._active = vName;
            // A name never passed to Register throws KeyNotFoundException here, after the old
            // scene's root objects are already removed; Unity instead logs an error and keeps the
            // current scene loaded.
            Build(SceneManager._builders[vName]);
        }

        static void Remove(GameObject pObject)
        {
            if (pObject._destroyed)
                return;
            foreach (Transform vChild in pObject.transform)
                Remove(vChild.gameObject);
            foreach (Component vComponent in pObject._components)
            {
                if (vComponent is MonoBehaviour vMono)
                {
                    vMono.StopAllCoroutines();
                    if (vMono._awoken)
                        Send(vMono, "OnDestroy");
                }
                vComponent._destroyed = true;
            }
            pObject._destroyed = true;
            _objects.Remove(pObject);
            pObject.transform.SetParent(null, false);
        }

        internal static void WakeAll()
        {
            if (_building > 0)
                return;
            foreach (GameObject vObject in _objects.ToArray())
            {
                if (vObject._destroyed || !vObject.activeInHierarchy)
                    continue;
                foreach (Component vComponent in vObject._components.ToArray())
                {
                    // Unity calls Awake on a disabled script too and holds back only OnEnable;
                    // here a disabled behaviour gets neither Awake nor OnEnable.
                    if (vComponent is Behaviour vBehaviour && !vBehaviour._awoken && vBehaviour.enabled)
                    {
                        vBehaviour._awoken = true;
                        Send(vBehaviour, "Awake");
                        Send(vBehaviour, "OnEnable");
                    }
                    else if (vComponent is ParticleSystem vSystem && !vSystem._awoken)
                    {
                        vSystem._awoken = true;
                        if (vSystem.playOnAwake)
                            vSystem.Play();
                    }
                }
            }
        }

        // The loaded objects' components (or the objects themselves) in the order they were made
        internal static List<T> Find<T>(bool pIncludeInactive)
        {
            List<T> vFound = new List<T>();
            foreach (GameObject vObject in _objects.ToArray())
            {
                if (vObject._destroyed || (!pIncludeInactive && !vObject.activeInHierarchy))
                    continue;
                if (vObject is T vSelf)
                    vFound.Add(vSelf);
                foreach (Component vComponent in vObject._components)
                    if (vComponent is T vMatch)
                        vFound.Add(vMatch);
            }
            return vFound;
        }

        // Every component of a hierarchy, inactive ones too
        public static List<T> Components<T>(GameObject pRoot)
        {
            List<T> vFound = pRoot._components.OfType<T>().ToList();
            foreach (Transform vChild in pRoot.transform)
                vFound.AddRange(Components<T>(vChild.gameObject));
            return vFound;
        }

        static List<Behaviour> Running(bool pStartedOnly) =>
            Find<Behaviour>(false).Where(b => b._awoken && b.enabled && (!pStartedOnly || b._started)).ToList();

        static void SendAll(string pMethod)
        {
            foreach (Behaviour vBehaviour in Running(true))
                if (vBehaviour._gameObject.activeInHierarchy && vBehaviour.enabled)
                    Send(vBehaviour, pMethod);
        }

        static void StepCoroutines(bool pAfterPhysics)
        {
            foreach (MonoBehaviour vMono in Find<MonoBehaviour>(false))
            {
                foreach (Coroutine vCoroutine in vMono._coroutines.ToArray())
                    if (!vCoroutine._done && vMono._gameObject.activeInHierarchy && (pAfterPhysics ? vCoroutine.ReadyAfterPhysics() : vCoroutine.ReadyAfterUpdate()))
                        vCoroutine.Step();
                vMono._coroutines.RemoveAll(c => c._done);
            }
        }

        // Sends a message to the active enabled scripts of an object
        internal static void SendToObject(GameObject pObject, string pMethod, object pArgument = null)
        {
            foreach (Behaviour vBehaviour in pObject._components.OfType<Behaviour>().ToArray())
                if (vBehaviour._awoken && vBehaviour.enabled && pObject.activeInHierarchy && !pObject._destroyed)
                    Send(vBehaviour, pMethod, pArgument);
        }

        // Runs a message method found by name, private and inherited ones too
        internal static void Send(Component pTarget, string pMethod, object pArgument = null)
        {
            MethodInfo vMethod = FindMethod(pTarget.GetType(), pMethod);
            if (vMethod == null)
                return;
            try
            {
                vMethod.Invoke(pTarget, vMethod.GetParameters().Length == 0 ? null : new[] { pArgument });
            }
            catch (TargetInvocationException vException)
            {
                Debug.LogException(vException.InnerException);
            }
        }

        internal static MethodInfo FindMethod(Type pType, string pMethod, Type pAttribute = null)
        {
            if (_methods.TryGetValue((pType, pMethod + pAttribute), out MethodInfo vFound))
                return vFound;
            for (Type vType = pType; vType != null && vFound == null; vType = vType.BaseType)
                vFound = vType.GetMethods(Members).FirstOrDefault(m => m.Name == pMethod && (pAttribute == null || m.IsDefined(pAttribute)));
            return _methods[(pType, pMethod + pAttribute)] = vFound;
        }

        // Clones a hierarchy with every component's fields; references inside it point to the clone
        internal static GameObject Clone(GameObject pOriginal, Transform pParent, Vector3? pPosition, Quaternion pRotation)
        {
            Dictionary<object, object> vMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject vClone;
            _building++;
            try
            {
                vClone = CloneObject(pOriginal, vMap, pParent);
                vClone.name = pOriginal.name + "(Clone)";
                if (pPosition.HasValue)
                {
                    vClone.transform.position = pPosition.Value;
                    vClone.transform.rotation = pRotation;
                }
                foreach (KeyValuePair<object, object> vPair in vMap.ToArray())
                    if (vPair.Key is Component && !(vPair.Key is Transform))
                        CopyFields(vPair.Key, vPair.Value, vMap);
            }
            finally
            {
                _building--;
            }
            WakeAll();
            return vClone;
        }

        static GameObject CloneObject(GameObject pOriginal, Dictionary<object, object> pMap, Transform pParent)
        {
            GameObject vClone = new GameObject(pOriginal.name) { tag = pOriginal.tag, layer = pOriginal.layer, _active = pOriginal._active };
            pMap[pOriginal] = vClone;
            pMap[pOriginal.transform] = vClone.transform;
            vClone.transform.localPosition = pOriginal.transform.localPosition;
            vClone.transform.localRotation = pOriginal.transform.localRotation;
            vClone.transform.localScale = pOriginal.transform.localScale;
            if (pParent != null)
                vClone.transform.SetParent(pParent, false);
            foreach (Component vComponent in pOriginal._components)
                if (!(vComponent is Transform))
                    pMap[vComponent] = vClone.Attach((Component)Activator.CreateInstance(vComponent.GetType(), true));
            foreach (Transform vChild in pOriginal.transform)
                CloneObject(vChild.gameObject, pMap, vClone.transform);
            return vClone;
        }

        // Copies the fields the engine keeps (public or SerializeField), as the engine does
        static void CopyFields(object pFrom, object pTo, Dictionary<object, object> pMap, bool pAll = false)
        {
            for (Type vType = pFrom.GetType(); vType != null && vType != typeof(object); vType = vType.BaseType)
                foreach (FieldInfo vField in vType.GetFields(Members))
                    if (pAll || ((vField.IsPublic || vField.IsDefined(typeof(SerializeField))) && !vField.IsDefined(typeof(NonSerializedAttribute)) && !vField.IsInitOnly))
                        vField.SetValue(pTo, CopyValue(vField.GetValue(pFrom), pMap));
        }

        static object CopyValue(object pValue, Dictionary<object, object> pMap)
        {
            switch (pValue)
            {
                case null:
                    return null;
                case Object vObject:
                    return pMap.TryGetValue(vObject, out object vMapped) ? vMapped : vObject;
                // A delegate field reaches the clone as the same delegate; Unity does not
                // serialize delegates, so its clone keeps the value its own initializer gave.
                case string or ValueType or Delegate:
                    return pValue;
                case Array vArray:
                    Array vCopy = (Array)vArray.Clone();
                    for (int i = 0; i < vCopy.Length; i++)
                        vCopy.SetValue(CopyValue(vArray.GetValue(i), pMap), i);
                    return vCopy;
                // Any other object, such as a Dictionary or a class without Serializable, is
                // deep-copied here through all its fields, while Unity copies only serializable
                // types and leaves other fields as the clone's constructor set them.
                default:
                    // A plain object is copied, not shared
                    object vPlain = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pValue, null);
                    CopyFields(pValue, vPlain, pMap, true);
                    return vPlain;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        internal static string _pending, _active;

        // Host-facing: the builder that makes a scene's objects
        public static void Register(string pName, Action pBuild)
        {
            _builders[pName] = pBuild;
        }

        // Takes effect at the start of the next frame
        public static void LoadScene(string pName)
        {
            _pending = pName;
        }

        public static Scene GetActiveScene() => new Scene { name = _active };
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        // Host-facing: a prefab under its Resources path
        public static void Register(string pPath, Object pAsset)
        {
            _assets[pPath] = pAsset;
        }

        public static T Load<T>(string pPath) where T : Object => _assets.TryGetValue(pPath, out Object vAsset) ? vAsset as T : null;
    }
}
