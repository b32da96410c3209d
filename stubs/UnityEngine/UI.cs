// Stand-in for the Unity engine's UI system (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events):
// the components the scripts use, holding their state; nothing is drawn (the host prints the screen as
// text) and no layout pass runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A listener set in the editor: a method of a target object, with an optional argument. It is
    /// serialized, so Instantiate points it at the copied target.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal bool m_HasArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal string m_StringArgument;

        internal void Invoke(object[] args)
        {
            if (m_Target == null)
            {
                return;
            }
            var m = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(e => e.Name == m_MethodName && e.GetParameters().Length == (m_HasArgument ? 1 : args.Length));
            var argument = m_HasArgument
                ? new object[] { m.GetParameters()[0].ParameterType == typeof(string) ? (object)m_StringArgument : m_IntArgument }
                : args;
            try
            {
                m.Invoke(m_Target, argument);
            }
            catch (TargetInvocationException e)
            {
                Engine.LogException(e.InnerException);
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

        /// <summary>
        /// What the editor does when a method is wired to the event (the host's scene builder).
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_Calls.Add(new PersistentCall
            {
                m_Target = target,
                m_MethodName = methodName,
                m_HasArgument = argument != null,
                m_IntArgument = argument is int i ? i : 0,
                m_StringArgument = argument as string,
            });
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_Calls.ToList())
            {
                call.Invoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var l in listeners.ToList())
            {
                try
                {
                    l();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToList())
            {
                try
                {
                    l(arg0);
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192
    }

    /// <summary>
    /// Records which rect properties a layout controller drives; nothing here edits rects in the editor.
    /// </summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }

        /// <summary>
        /// The nearest Canvas above this graphic.
        /// </summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        return c;
                    }
                }
                return null;
            }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// Unity's `Selectable.image` gives the target graphic as an `Image`; this stub instead
        /// gets the `Image` component on the same object.
        /// </summary>
        public Image image
        {
            get { return GetComponent<Image>(); }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        /// <summary>
        /// Empty here; Unity's `StopMovement` sets the scroll velocity to zero.
        /// </summary>
        public void StopMovement()
        {
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1;
    }

    /// <summary>
    /// No layout pass runs here, so an element's preferred size is its current size.
    /// </summary>
    public static class LayoutUtility
    {
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? rect.rect.width : rect.rect.height;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return rect.rect.height;
        }

        /// <summary>
        /// Always 0 here; Unity reads the flexible height from the element's layout components.
        /// </summary>
        public static float GetFlexibleHeight(RectTransform rect)
        {
            return 0;
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity queues the layout to be rebuilt at the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
