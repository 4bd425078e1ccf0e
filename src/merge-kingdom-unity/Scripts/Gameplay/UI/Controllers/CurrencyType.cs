/*
 * Two currencies, COIN and GEM; COIN is the zero default.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum CurrencyType
    {
        COIN,
        GEM
    }
}
