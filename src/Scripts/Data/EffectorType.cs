/*
 * An enum that names no values, so its only default is zero.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum EffectorType
    {
    }
}
