/*
 * Hosts backend modules in a map keyed by their exact type and drives their lifecycle. Awake
 * registers this instance with the static GameBackend accessor, so it must run before Start. Start
 * then loads the authentication and common modules, plus any types listed under the enabledModules
 * context key, and authenticates through GameBackend.AuthenticationModule. Adding a module sets
 * its logger, runs its Awake and Start, and then stores it. Destroy tears every stored module down
 * and empties the map.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Context;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GameBackend.Authentication;
using BrataRen.Framework.Services.GameBackend.Common;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend
{
	public class GameBackendService : AbstractService, IGameBackendService
	{
		private readonly Dictionary<Type, IGameBackendServiceModule> gbsModuleMap = new Dictionary<Type, IGameBackendServiceModule>();
		private static LogWriter _logWriter;

		public GameBackendService() : base(null) { }

		#region Public static methods

		/// <summary>
		/// Creates the shared "GameBackend" log writer on first use; Log, LogMock and every added
		/// module write through this one instance.
		/// </summary>
		public static LogWriter GetLogger()
		{
			if (_logWriter == null)
			{
				_logWriter = GGLogger.GetLogWriter("GameBackend");
			}

			return _logWriter;
		}

		#endregion //Public static methods

		#region AbstractService methods

		public void Awake()
		{
			// Init ignores every call after the first, so the first service to wake stays the one
			// GameBackend resolves modules from.
			GameBackend.Init(this);
		}

		public void Start()
		{
			Log("GameBackendService Unity SDK version: 2.0.6");
			Log("GameSparks Unity SDK version: " + GameSparks.Core.GS.Version);

			loadModules();
			GameBackend.AuthenticationModule.Authenticate(
				() =>
				{
					Log("GameSparks authentication succeeded.");
				},
				(ex) =>
				{
					Log("GameSparks authentication failed. Error details: " + ex.Message);
				}
			);
		}

		public void Destroy()
		{
			foreach (var module in gbsModuleMap.Values)
			{
				module.Destroy();
			}
			gbsModuleMap.Clear();
		}

		#endregion //AbstractService methods

		#region IGameBackendService methods

		public bool IsAvailable
		{
			get { return GameBackendServiceUtils.IsAvailable(); }
		}

		public bool IsAuthenticated
		{
			get { return GameBackend.AuthenticationModule != null && GameBackend.AuthenticationModule.IsAuthenticated; }
		}

		/// <summary>
		/// A type already in the map is ignored, so a duplicate add keeps the first instance and
		/// does not rerun Awake and Start.
		/// </summary>
		public void AddModule<T>() where T : IGameBackendServiceModule, new()
		{
			if (!gbsModuleMap.ContainsKey(typeof(T)))
			{
				IGameBackendServiceModule module = new T();
				module.SetLogger(GetLogger());
				module.Awake();
				module.Start();

				gbsModuleMap[typeof(T)] = module;
			}
		}

		public void AddModule(Type i_moduleType)
		{
			if(i_moduleType != null && !gbsModuleMap.ContainsKey(i_moduleType))
			{
				// A type that does not implement IGameBackendServiceModule yields null here and is
				// skipped without error.
				IGameBackendServiceModule module = Activator.CreateInstance(i_moduleType) as IGameBackendServiceModule;
				if(module != null)
				{
					module.SetLogger(GetLogger());
					module.Awake();
					module.Start();
					gbsModuleMap[i_moduleType] = module;
				}

			}
		}

		public T GetModule<T>() where T : class
		{
			// Lookup is by exact type: a module stored under its own class is not found by asking
			// for a base class or interface.
			return gbsModuleMap.ContainsKey(typeof(T)) ? gbsModuleMap[typeof(T)] as T : null;
		}

		public void RemoveModule<T>()
		{
			if (gbsModuleMap.ContainsKey(typeof(T)))
			{
				gbsModuleMap.Remove(typeof(T));
			}
		}

		#endregion

		#region private methods

		private void loadModules()
		{
			//Add mandatory modules
			this.AddModule<AuthenticationGBSModule>();
			this.AddModule<CommonGBSModule>();

			//Add selectable modules from the configuration
			if (Context.Context.GetInstance().ContainsData("ctx/gamebackend", "enabledModules"))
			{
				// Listed types that repeat the mandatory modules are skipped by AddModule's
				// duplicate check.
				List<System.Type> modules = Context.Context.GetInstance().GetData("ctx/gamebackend", "enabledModules") as List<System.Type>;

				foreach (var moduleType in modules)
				{
					this.AddModule(moduleType);
				}
			}
		}

		#endregion //private methods


        #region logging
        public static void Log(string message)
        {
            GameBackendService.GetLogger().Log(LogLevel.Custom, message, null);
        }

        public static void LogMock(string message)
        {
            GameBackendService.GetLogger().Log(LogLevel.Custom, message, GGLogger.DEFAULT_MOCK_LOG_COLOR);
        }
        #endregion //logging
    }
}
