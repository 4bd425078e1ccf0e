using System;

namespace BrataRen.Framework.Services.GameBackend
{
	/// <summary>
	/// To wrap the errors sent from the third party back-end service. 
	/// Responses from CyvaRen v3's Game Back-end Service Module can only be in this exception type.
	/// </summary>
	public class GameBackendServiceException : Exception
	{
		/// <summary>
		/// The raw response as string.
		/// </summary>
		public string rawAsJSON;

		/// <param name="i_message">The message that explain the error from the game back-end.</param>
		/// <param name="i_rawAsJSON">The raw response from the back-end</param>
		public GameBackendServiceException(string i_message, string i_rawAsJSON) : base(i_message)
		{
			// Kept so callers can inspect the backend's raw error payload. It stays null when the
			// message-only constructor is used.
			rawAsJSON = i_rawAsJSON;
		}

		/// <param name="message">The message that explain the error from the game back-end.</param>
		public GameBackendServiceException(string message) : base(message) {}
	}
}
