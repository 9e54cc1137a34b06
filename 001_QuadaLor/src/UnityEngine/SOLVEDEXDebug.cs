namespace UnityEngine
{
	/// <summary>
	/// QuadaLor's log, declared in the UnityEngine namespace so callers need no extra using.
	/// </summary>
	public static class SOLVEDEXDebug
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}
	}
}
