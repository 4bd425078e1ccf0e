/*
 * Keeps a user id in PlayerPrefs so it persists across sessions.
 */
using System;
using UnityEngine;

namespace BrataRen.Framework.Services.User
{
	public class UserService : IService, IUserService
	{
		private const string USER_ID_KEY = "servogramUserID";
		private string userID;

		public void Awake()
		{
			userID = PlayerPrefs.GetString(USER_ID_KEY, null);
			// On first run, or when the stored value is empty, creates a new GUID written as 32
			// hex digits and saves it.
			if (string.IsNullOrEmpty(userID))
			{
				userID = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(USER_ID_KEY, userID);
				PlayerPrefs.Save();
			}
		}

		public void Start()
		{
		}

		public void Destroy()
		{
		}

		public string GetUserID()
		{
			return userID;
		}
	}
}
