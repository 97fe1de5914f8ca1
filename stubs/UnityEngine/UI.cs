// Stand-in for the Unity engine's UI system (UnityEngine.UI, .Events, .EventSystems) and the
// namespaces the scripts import without using (.SceneManagement, .U2D). Widgets keep their
// values; buttons run their listeners when clicked.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent : ICloneableForInstantiate
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (var l in listeners.ToArray()) l(); }

		// A listener bound to a component of the original is bound to the copy's component.
		object ICloneableForInstantiate.CloneFor(Dictionary<object, object> map)
		{
			var copy = (UnityEvent)Activator.CreateInstance(GetType());
			foreach (var l in listeners)
				copy.listeners.Add(l.Target != null && map.TryGetValue(l.Target, out var target)
					? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, l.Method)
					: l);
			return copy;
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object { }
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { position = Input.mousePosition; }
	}

	public class EventSystem : MonoBehaviour
	{
		static EventSystem currentSystem;
		public static EventSystem current
		{
			get { return currentSystem ? currentSystem : (currentSystem = FindObjectOfType<EventSystem>()); }
			set { currentSystem = value; }
		}
		/// <summary>Host side: whether the pointer is over a UI element.</summary>
		public static bool PointerOverUI;
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		/// <summary>
		/// Both overloads return the flag the host sets, for any pointer, unlike Unity, which
		/// checks what UI lies under that pointer.
		/// </summary>
		public bool IsPointerOverGameObject() { return PointerOverUI; }
		public bool IsPointerOverGameObject(int pointerId) { return PointerOverUI; }
	}

	public enum EventTriggerType
	{
		Drag, Scroll, InitializePotentialDrag, BeginDrag, EndDrag,
	}

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();
	}
}

namespace UnityEngine.UI
{
	public enum TextAnchor { MiddleLeft, MiddleCenter }

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
	}

	public class Text : Graphic
	{
		public string text = "";
		public TextAnchor alignment;
		public Font font;
		public int fontSize = 14;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public bool preserveAspect;
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { normalColor = Color.white }; }
		}
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		/// <summary>
		/// This stub's getter reads the Image on the same object and its setter ignores the value,
		/// unlike Unity, where the property gets and sets the target graphic.
		/// </summary>
		public Image image { get { return GetComponent<Image>(); } set { } }

		public static List<Selectable> allSelectables
		{
			get { return Object.FindObjectsOfType<Selectable>().Where(s => s.interactable).ToList(); }
		}
		/// <summary>
		/// Neighbours come from list order among interactable selectables, not from screen position
		/// as in Unity's navigation. This selectable being absent from the list, or at either end
		/// of it, gives null.
		/// </summary>
		Selectable Neighbour(int step)
		{
			var all = allSelectables;
			int i = all.IndexOf(this);
			int j = i + step;
			return i < 0 || j < 0 || j >= all.Count ? null : all[j];
		}
		public Selectable FindSelectableOnUp() { return Neighbour(-1); }
		public Selectable FindSelectableOnDown() { return Neighbour(1); }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		public string text = "";
		public bool isFocused { get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; } }
		public void OnPointerClick(PointerEventData eventData)
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// This stub never clamps the value to minValue and maxValue, unlike Unity's Slider.
		/// </summary>
		public float value;
		public float minValue, maxValue = 1f;
	}

	public class ScrollRect : Behaviour
	{
		public float verticalNormalizedPosition = 1f;
		public RectTransform content;
	}

	public class LayoutGroup : Behaviour { }
	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
	}
	public class HorizontalLayoutGroup : LayoutGroup { }
	public class Outline : Behaviour { }
}
