// Stand-in for Unity's UnityEngine (5.x), part: UnityEngine.UI (only used by two test scenes): the
// components keep their values.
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

	public class RawImage : Behaviour
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}
}
