/*
 * Declares the two pool policy values, EXPLICIT and ON_DISABLE, for choosing how pooled objects
 * are handled.
 */
namespace BrataRen.MergeKingdom.Core {
	public enum PoolPolicy {
		EXPLICIT,
		ON_DISABLE
	}
}
