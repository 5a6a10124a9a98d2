// Stand-in for FXMaker's NcAttachPrefab: makes a copy of a prefab under the object it is on.
using UnityEngine;

public class NcAttachPrefab : NcEffectBehaviour
{
	public GameObject m_AttachPrefab;

	/// <summary>
	/// Copies m_AttachPrefab under this object, at its origin, and shows the copy. Without a prefab
	/// there is nothing to attach.
	/// </summary>
	public void CreateAttachInstance()
	{
		if (m_AttachPrefab == null)
		{
			return;
		}

		GameObject instance = Instantiate(m_AttachPrefab);
		instance.transform.parent = transform;
		instance.transform.localPosition = Vector3.zero;
		instance.SetActive(true);
	}
}
