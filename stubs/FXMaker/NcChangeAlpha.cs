// Stand-in for FXMaker's NcChangeAlpha: fades an effect's alpha from one value to another after a
// delay. It keeps the fade's settings; nothing is drawn.

public class NcChangeAlpha : NcEffectBehaviour
{
	public float m_fDelayTime;
	public float m_fChangeTime;
	public float m_fFromAlpha = 1f;
	public float m_fToAlpha;

	public void SetChangeTime(float fDelayTime, float fChangeTime, float fFromAlpha, float fToAlpha)
	{
		m_fDelayTime = fDelayTime;
		m_fChangeTime = fChangeTime;
		m_fFromAlpha = fFromAlpha;
		m_fToAlpha = fToAlpha;
	}

	/// <summary>
	/// FXMaker starts the fade over here (m_fDelayTime later the alpha goes from m_fFromAlpha to
	/// m_fToAlpha over m_fChangeTime); nothing is drawn, so the stand-in has no fade to start.
	/// </summary>
	public void Restart()
	{
	}
}
