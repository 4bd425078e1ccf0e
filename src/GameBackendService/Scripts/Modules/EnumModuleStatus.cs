/*
 * Module lifecycle states that follow Awake, Start and Destroy.
 */
namespace BrataRen.Framework.Services.GameBackend
{
	public enum EnumModuleStatus
	{
		AWAKE,
		STARTED,
		DESTROYED
	}
}
