// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events):
// Text, Image, Button and its click event, and the pointer click handler. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        [SerializeField] float _fillAmount = 1;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// Unlike Unity's Button, which invokes onClick from its own pointer click handler, this stub
    /// never invokes onClick itself; something else must call Invoke.
    /// </summary>
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction pAction) => _listeners.Add(pAction);

        public void Invoke()
        {
            foreach (UnityAction vAction in _listeners.ToArray())
                vAction();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData pEventData);
    }
}
