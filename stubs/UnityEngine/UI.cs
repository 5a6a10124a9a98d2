// Stand-in for Unity's UnityEngine (5.x), part: UnityEngine.UI (only used by two test scenes): the
// components keep their values; a Button's onClick runs its listeners when the host clicks it.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		[SerializeField] private string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value; } }
	}

	public class InputField : Behaviour
	{
		[SerializeField] private string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent
		{
			private event System.Action m_Listeners;

			public void AddListener(System.Action call) { m_Listeners += call; }
			public void Invoke() { if (m_Listeners != null) m_Listeners(); }
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class RawImage : Behaviour
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}
}
