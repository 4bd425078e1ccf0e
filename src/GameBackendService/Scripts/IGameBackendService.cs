/*
 * Service that reports availability and authentication and gives modules by type.
 */
namespace BrataRen.Framework.Services.GameBackend
{
	public interface IGameBackendService : IService
	{
		bool IsAvailable { get; }
		bool IsAuthenticated { get; }
		T GetModule<T>() where T : class;
	}
}
