// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events; not
// Unity): graphics keep their text, sprite, fill and colour; a Button calls its onClick
// listeners when the host clicks it; nothing is laid out or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
		// Calls wired in the editor: a method by name on an object; Instantiate points them at the clone.
		[SerializeField] List<Object> targets = new List<Object>();
		[SerializeField] List<string> methods = new List<string>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
			for (int i = 0; i < targets.Count; i++) targets[i].GetType().GetMethod(methods[i]).Invoke(targets[i], null);
		}

		// The host's part: a call as the editor saves it.
		public void AddPersistentListener(Object target, string methodName) { targets.Add(target); methods.Add(methodName); }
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
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : Events.UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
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

	public class PointerEventData
	{
		public Vector2 position, pressPosition;
	}

	public class EventSystem : MonoBehaviour
	{
		// The host's touches land on the game view, never on a UI element.
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}
}
