/*
 * Module contract: logger injection, then Awake, Start and Destroy.
 */
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.GameBackend
{
	public interface IGameBackendServiceModule
	{
		void SetLogger(LogWriter i_logger);
		void Awake();
		void Start();
		void Destroy();
	}
}
