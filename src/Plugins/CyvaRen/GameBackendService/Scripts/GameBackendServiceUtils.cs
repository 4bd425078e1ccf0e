using System;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend
{
	/// <summary>
	/// BrataRen back-end util functions.
	/// </summary>
	internal static class GameBackendServiceUtils
	{
		/// <summary>
		/// Gets the local database provider.
		/// </summary>
		/// <returns><code>IPersistencyService</code></returns>
		internal static IPersistencyService GetLocalDBProvider()
			{
			// Any failure in the service lookup is logged and turned into a null return, so
			// callers must check for null.
			try
			{
				return ServiceLocator.Instance.GetService<IPersistencyService>();
			}
			catch (Exception e)
			{
				GameBackendService.Log("Could not get local database provider. Error details: " + e.Message);
			}

			return null;
		}

		/// <summary>
		/// Gets the GameSparks device authentication player ID.
		/// </summary>
		/// <returns><code>string</code></returns>
		internal static string GetGameSparksDeviceAuthPlayerID()
		{
			IPersistencyService service = GetLocalDBProvider();
			if (service == null)
			{
				GameBackendService.Log("Could not get GameSparks Device Auth Player ID; because local DB Provider is null.");
				return null;
			}

			// Returns null until a player ID has been stored, which happens on the first
			// successful GameSparks authentication.
			return service.GetString("gamesparksPlayerID", null);
		}

		/// <summary>
		/// Gets the locally stored GameSparks device id
		/// </summary>
		/// <returns>The stored device id.</returns>
		internal static string GetStoredDeviceID() {
			IPersistencyService service = GetLocalDBProvider();
			if (service == null)
			{
				GameBackendService.Log("Could not get the store device ID; because local DB Provider is null.");
				return null;
			}

			// Written by the GameSparks authentication adapter the first time it runs; null before
			// then.
			return service.GetString("gamesparksDeviceID", null);
		}

		/// <summary>
		/// Gets the User ID for the servogram user
		/// </summary>
		/// <returns><code>string</code></returns>
		internal static string GetServogramUserID()
		{
			try
			{
				// Any exception, including a failed user service lookup, is logged and gives null.
				return ServiceLocator.Instance.GetService<IUserService>().GetUserID();
			}
			catch (Exception e)
			{
				GameBackendService.Log("Could not get the Servogram User ID from the UserService. Error details: " + e.Message);
			}

			return null;
		}

		/// <summary>
		/// Determines whether the back end service is available.
		/// </summary>
		/// <returns><c>true</c> if is available; otherwise, <c>false</c>.</returns>
		internal static bool IsAvailable()
		{
			// Only "Gamesparks" and "Mock" are recognised, and any other adapter name throws. The
			// adapter factories instead fall back to the mock adapter.
			var identifier = BrataRen.Framework.Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter").ToString();
			if(identifier.Equals("Gamesparks")) {
#pragma warning disable
				return GameSparks.Core.GS.Available;
#pragma warning restore
			}
			else if(identifier.Equals("Mock")) {
				return true;
			} else {
				throw new GameBackendServiceException("You should implement the 'GameBackendServiceUtils.IsAvailable' method for the "+identifier+" adapter.");
			}
		}

		/// <summary>
		/// Determines whether the device is authenticated with the back end service.
		/// </summary>
		/// <returns><c>true</c> if is authenticated; otherwise, <c>false</c>.</returns>
		internal static bool IsAuthenticated()
		{
			// With the Mock adapter this always reports authenticated, whether or not Authenticate
			// was called.
			var identifier = BrataRen.Framework.Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter").ToString();
			if(identifier.Equals("Gamesparks")) {
#pragma warning disable
				return GameSparks.Core.GS.Authenticated;
#pragma warning restore
			}
			else if(identifier.Equals("Mock")) {
				return true;
			} else {
				throw new GameBackendServiceException("You should implement the 'GameBackendServiceUtils.IsAuthenticated' method for the "+identifier+" adapter.");
			}
		}

		[Obsolete("Use GGPlatform and GGApp.PlatformStr")]
		internal static string GetPlatform()
		{
			return "android";
		}

	}
}
