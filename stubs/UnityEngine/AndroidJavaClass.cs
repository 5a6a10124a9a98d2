// Stand-in for Unity's UnityEngine (5.x), part: AndroidJavaClass. There is no Java side: each call is
// only written to the log.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		private readonly string m_ClassName;

		public AndroidJavaClass(string className)
		{
			m_ClassName = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + m_ClassName + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
		}

		public void Dispose()
		{
		}
	}
}
