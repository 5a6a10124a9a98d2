using UnityEngine;

namespace Telreto.MRInspector
{
	/// <summary>
	/// MonoBehaviour that can describe itself in text for the MR inspector.
	/// </summary>
	public class MRBehaviour : MonoBehaviour
	{
		public virtual string Represent()
		{
			return ToString();
		}
	}
}
