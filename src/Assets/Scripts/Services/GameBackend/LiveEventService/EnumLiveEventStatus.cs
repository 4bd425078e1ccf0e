/*
 * Enum with no members, so only its default value 0 exists.
 */
namespace BrataRen.Framework.Services.GameBackend.LiveEvent {
	public enum EnumLiveEventStatus {
	}
}
