/*
 * Kinds of items sold in the store.
 */
namespace BrataRen.MergeKingdom.Data
{
	public enum StoreItemType
	{
		CoinPack,
		GemPack,
		GemPack30Day,
		StarterPack
	}
}
