using UnityEngine;

namespace BrataRen.Framework.DataBinding.Utils
{
	/// <summary>
	/// Static logging helpers gated by loggingEnabled, which starts false; while it is false, every
	/// method returns immediately.
	/// </summary>
	class DBLogger
	{
		public static bool loggingEnabled = false;
		public static void LogFormat(string message, params object[] args)
		{
			if (!loggingEnabled)
				return;

		}

		public static void LogWarningFormat(string message, params object[] args)
		{
			if (!loggingEnabled)
				return;

		}

		public static void LogWarning(string message)
		{
			if (!loggingEnabled)
				return;

		}

	}
}
