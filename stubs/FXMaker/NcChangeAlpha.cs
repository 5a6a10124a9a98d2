// Stand-in for FXMaker's NcChangeAlpha: fades an effect's alpha from one value to another after a
// delay. It keeps the fade's settings and when it was last restarted; nothing is drawn.
using UnityEngine;

public class NcChangeAlpha : NcEffectBehaviour
{
	public float m_fDelayTime;
	public float m_fChangeTime;
	public float m_fFromAlpha = 1f;
	public float m_fToAlpha;

	private float _restartTime;

	public void SetChangeTime(float fDelayTime, float fChangeTime, float fFromAlpha, float fToAlpha)
	{
		m_fDelayTime = fDelayTime;
		m_fChangeTime = fChangeTime;
		m_fFromAlpha = fFromAlpha;
		m_fToAlpha = fToAlpha;
	}

	/// <summary>
	/// Starts the fade over from now: m_fDelayTime later the alpha starts going from m_fFromAlpha to
	/// m_fToAlpha over m_fChangeTime.
	/// </summary>
	public void Restart()
	{
		_restartTime = Time.time;
	}
}
