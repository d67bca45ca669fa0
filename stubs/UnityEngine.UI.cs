// Stand-in for Unity's UI package (UnityEngine.UI): the components and members that src/ calls.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class Image : MonoBehaviour
	{
		float fill = 1f;
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		public Sprite sprite { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class InputField : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
	}

	public class ToggleGroup : MonoBehaviour
	{
		public bool allowSwitchOff;
	}

	//Toggles under a parent with a ToggleGroup are exclusive, and the first is on when none is.
	public class Toggle : MonoBehaviour
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn
		{
			get { return on; }
			set
			{
				ToggleGroup group = Group();
				if (!value && group != null && !group.allowSwitchOff)
				{
					return;
				}
				Set(value);
			}
		}

		void Set(bool value)
		{
			if (on == value)
			{
				return;
			}
			on = value;
			if (value && Group() != null)
			{
				foreach (Toggle other in Siblings().Where(t => t != this && t.on))
				{
					other.Set(false);
				}
			}
			onValueChanged.Invoke(on);
		}

		ToggleGroup Group()
		{
			return transform.parent is null ? null : transform.parent.GetComponent<ToggleGroup>();
		}

		Toggle[] Siblings()
		{
			return transform.parent.children.Select(c => c.GetComponent<Toggle>()).Where(t => t != null).ToArray();
		}

		void Awake()
		{
			if (Group() != null && !Siblings().Any(t => t.on))
			{
				on = true;
			}
		}
	}
}
