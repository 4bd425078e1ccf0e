/*
 * Base for backend modules: subclasses implement Awake, Start and Destroy and keep the status
 * field current, while the logger arrives through SetLogger, which AddModule calls before Awake.
 */
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.GameBackend
{
	public abstract class AbstractGameBackendServiceModule : IGameBackendServiceModule
	{
		protected EnumModuleStatus status;

		protected LogWriter logger;

		protected IGameBackendService gameBackendService;

		public abstract void Awake();
		public abstract void Start();
		public abstract void Destroy();

		protected AbstractGameBackendServiceModule()
		{
		}

		public void SetLogger(LogWriter i_logger)
		{
			logger = i_logger;
		}

		public EnumModuleStatus Status
		{
			get { return status; }
		}
	}
}
