// Stand-in for the engine's objects (UnityEngine): Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject and coroutines. Engine.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool _destroyed;

        // True when not null and not destroyed
        public static implicit operator bool(Object pObject) => !ReferenceEquals(pObject, null) && !pObject._destroyed;

        public static bool operator ==(Object pA, Object pB)
        {
            bool vA = pA, vB = pB;
            return !vA || !vB ? vA == vB : ReferenceEquals(pA, pB);
        }

        public static bool operator !=(Object pA, Object pB) => !(pA == pB);
        public override bool Equals(object pOther) => pOther is Object vOther && this == vOther;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject pOriginal, Transform pParent)
        {
            return Engine.Clone(pOriginal, pParent, null, Quaternion.identity);
        }

        public static GameObject Instantiate(GameObject pOriginal, Vector3 pPosition, Quaternion pRotation)
        {
            return Engine.Clone(pOriginal, null, pPosition, pRotation);
        }

        public static void Destroy(Object pObject)
        {
            Engine._destroyQueue.Add(pObject);
        }

        public static void DontDestroyOnLoad(Object pObject)
        {
            GameObject vObject = pObject as GameObject ?? ((Component)pObject).gameObject;
            while (vObject.transform.parent != null)
                vObject = vObject.transform.parent.gameObject;
            vObject._keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T vFound in Engine.Find<T>(false))
                return vFound;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>(false).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool _active = true, _asset, _keep;
        internal readonly List<Component> _components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string pName = "GameObject")
        {
            name = pName;
            transform = (Transform)Attach(new Transform());
            _asset = Engine._buildingAsset;
            if (!_asset)
                Engine._objects.Add(this);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component pComponent)
        {
            pComponent._gameObject = this;
            _components.Add(pComponent);
            return pComponent;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T vComponent = (T)Attach(new T());
            Engine.WakeAll();
            return vComponent;
        }

        public T GetComponent<T>()
        {
            foreach (Component vComponent in _components)
                if (vComponent is T vFound)
                    return vFound;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            T vFound = GetComponent<T>();
            if (vFound != null)
                return vFound;
            foreach (Transform vChild in transform)
            {
                vFound = vChild.gameObject.GetComponentInChildren<T>();
                if (vFound != null)
                    return vFound;
            }
            return default;
        }

        public void SetActive(bool pActive)
        {
            if (_active == pActive)
                return;
            bool vWasActive = activeInHierarchy;
            _active = pActive;
            if (_asset || Engine._building > 0)
                return;
            if (vWasActive && !activeInHierarchy)
            {
                // Deactivating stops the coroutines and updates below it
                foreach (Behaviour vBehaviour in Engine.Components<Behaviour>(this))
                {
                    if (vBehaviour is MonoBehaviour vMono)
                        vMono.StopAllCoroutines();
                    if (vBehaviour._awoken && vBehaviour.enabled)
                        Engine.Send(vBehaviour, "OnDisable");
                }
            }
            else if (!vWasActive && activeInHierarchy)
            {
                foreach (Behaviour vBehaviour in Engine.Components<Behaviour>(this))
                    if (vBehaviour._awoken && vBehaviour.enabled)
                        Engine.Send(vBehaviour, "OnEnable");
                Engine.WakeAll();
            }
        }

        public static GameObject FindGameObjectWithTag(string pTag)
        {
            // A tag that no object carries gives null in this stub, unlike Unity, which throws a
            // UnityException when the tag is not defined in the project.
            foreach (GameObject vObject in Engine.Find<GameObject>(false))
                if (vObject.tag == pTag)
                    return vObject;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        internal T[] GetComponents<T>() => _gameObject._components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string pTag) => _gameObject.tag == pTag;
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        Transform _parent;
        readonly List<Transform> _children = new List<Transform>();

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int pIndex) => _children[pIndex];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform pParent, bool pWorldPositionStays = true)
        {
            Vector3 vPosition = position;
            Quaternion vRotation = rotation;
            _parent?._children.Remove(this);
            _parent = pParent;
            _parent?._children.Add(this);
            if (pWorldPositionStays)
            {
                position = vPosition;
                rotation = vRotation;
            }
        }

        /// <summary>
        /// Scales are multiplied axis by axis without the parent's rotation, so under a rotated
        /// parent with uneven scale this differs from Unity, which derives the value from the world
        /// matrix.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 vLocal = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 vScale = _parent.lossyScale;
                localPosition = new Vector3(vLocal.x / vScale.x, vLocal.y / vScale.y, vLocal.z / vScale.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformDirection(Vector3 pDirection) => rotation * pDirection;
        public Vector3 TransformDirection(float pX, float pY, float pZ) => TransformDirection(new Vector3(pX, pY, pZ));
        public Vector3 InverseTransformDirection(Vector3 pDirection) => Quaternion.Inverse(rotation) * pDirection;
    }

    public class Behaviour : Component
    {
        [SerializeField] bool _enabled = true;
        internal bool _awoken, _started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (!_awoken || !gameObject.activeInHierarchy)
                    Engine.WakeAll();
                else
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>
        /// The routine starts even on an inactive object here, while Unity logs an error and does
        /// not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator pRoutine)
        {
            Coroutine vCoroutine = new Coroutine { _routine = pRoutine };
            _coroutines.Add(vCoroutine);
            // It runs at once up to its first yield
            vCoroutine.Step();
            return vCoroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine vCoroutine in _coroutines)
                vCoroutine._done = true;
            _coroutines.Clear();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Built with new alone, so no Awake or OnEnable runs, unlike Unity, which calls both on a
        /// new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Coroutine
    {
        internal IEnumerator _routine;
        internal bool _done;
        internal object _wait;
        internal int _frame, _fixedPass;
        internal float _due;

        internal void Step()
        {
            bool vMore;
            try
            {
                vMore = _routine.MoveNext();
            }
            catch (Exception vException)
            {
                Debug.LogException(vException);
                vMore = false;
            }
            if (!vMore)
            {
                _done = true;
                return;
            }
            _wait = _routine.Current;
            _frame = Time.frameCount;
            _fixedPass = Engine._fixedPass;
            if (_wait is WaitForSeconds vSeconds)
                _due = Time.time + vSeconds._seconds;
        }

        // Waits on null, on game time, or on another coroutine: resumed after Update
        internal bool ReadyAfterUpdate() => _wait switch
        {
            WaitForFixedUpdate => false,
            WaitForSeconds => Time.frameCount > _frame && Time.time >= _due - 1e-4f,
            Coroutine vOther => vOther._done,
            _ => Time.frameCount > _frame
        };

        internal bool ReadyAfterPhysics() => _wait is WaitForFixedUpdate && _fixedPass < Engine._fixedPass;
    }

    public class WaitForSeconds
    {
        internal float _seconds;

        public WaitForSeconds(float pSeconds)
        {
            _seconds = pSeconds;
        }
    }

    public class WaitForFixedUpdate
    {
    }
}
