// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events; not
// Unity): graphics keep their text, sprite, fill and colour; nothing is laid out or drawn. The
// enabled EventSystem hands the host's clicks and pointer on to the objects, as Unity's input
// module does, and finds what is under a pointer by the graphics' rects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
		// Calls wired in the editor: a method by name on an object, with its argument if it takes one;
		// Instantiate points them at the clone.
		[SerializeField] List<Object> targets = new List<Object>();
		[SerializeField] List<string> methods = new List<string>();
		[SerializeField] List<object> arguments = new List<object>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
			for (int i = 0; i < targets.Count; i++)
			{
				object[] argument = arguments[i] == null ? new object[0] : new[] { arguments[i] };
				targets[i].GetType().GetMethod(methods[i], Array.ConvertAll(argument, a => a.GetType())).Invoke(targets[i], argument);
			}
		}

		// The host's part: a call as the editor saves it.
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			targets.Add(target);
			methods.Add(methodName);
			arguments.Add(argument);
		}
	}
}

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() {}
	}

	public static class RectTransformUtility
	{
		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			return cam == null ? new Ray(screenPos, Vector3.forward) : cam.ScreenPointToRay(screenPos);
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public bool IsInteractable() { return interactable; }
	}

	public class Button : Selectable, EventSystems.IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : Events.UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(EventSystems.PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public Vector2 velocity;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler {}
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class PointerEventData
	{
		public Vector2 position, pressPosition;
	}

	public class EventSystem : MonoBehaviour
	{
		static EventSystem s_Current;
		// The host's one pointer (id -1) while it is held: its data, kept by the handlers, and what took the press.
		static PointerEventData pointer;
		static GameObject pressed;

		// The EventSystem that acts: the last one enabled, while it stays enabled.
		public static EventSystem current { get { return s_Current && s_Current.isActiveAndEnabled ? s_Current : null; } }
		void OnEnable() { s_Current = this; }

		public bool IsPointerOverGameObject(int pointerId)
		{
			Vector2? at = pointerId == -1 && pointer != null ? pointer.position : Input.touches.Where(t => t.fingerId == pointerId).Select(t => (Vector2?)t.position).FirstOrDefault();
			return at != null && FindObjectsOfType<UI.Graphic>().Any(g => g.enabled && g.rectTransform != null && Holds(g.rectTransform, at.Value));
		}

		static bool Holds(RectTransform rt, Vector2 point)
		{
			Vector3 half = Vector3.Scale(rt.sizeDelta * 0.5f, rt.lossyScale), d = (Vector3)point - rt.position;
			return Mathf.Abs(d.x) <= half.x && Mathf.Abs(d.y) <= half.y;
		}

		// The host's part, through the current EventSystem. A click goes to the object's click handler
		// (a Button clicks when active and interactable); a press goes up the object's hierarchy to the
		// first pointer-down handler; a drag moves the held pointer; the release goes to what took the press.
		public void Click(GameObject target) { Execute<IPointerClickHandler>(target, new PointerEventData(), (h, d) => h.OnPointerClick(d)); }
		public void Press(GameObject target)
		{
			pointer = new PointerEventData { position = target.transform.position, pressPosition = target.transform.position };
			pressed = null;
			for (Transform t = target.transform; t != null && pressed == null; t = t.parent)
				if (Execute<IPointerDownHandler>(t.gameObject, pointer, (h, d) => h.OnPointerDown(d))) pressed = t.gameObject;
		}
		public static bool held { get { return pointer != null; } }
		public void Drag(Vector2 offset) { pointer.position += offset; }
		public void Release()
		{
			PointerEventData data = pointer;
			pointer = null;
			if (pressed) Execute<IPointerUpHandler>(pressed, data, (h, d) => h.OnPointerUp(d));
		}

		internal static void Reset() { s_Current = null; pointer = null; pressed = null; }

		// Only to active and enabled behaviours; what a handler throws is logged, as Unity does.
		static bool Execute<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
		{
			T[] handlers = go.GetComponents<T>().Where(h => ((Behaviour)(object)h).isActiveAndEnabled).ToArray();
			foreach (T h in handlers)
				try { call(h, data); } catch (Exception e) { Debug.LogException(e); }
			return handlers.Length > 0;
		}
	}
}
