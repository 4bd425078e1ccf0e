/*
 * Read-only view of test membership, loading state and the registered test.
 */
namespace BrataRen.Framework.Services.ABTest
{
    public interface IABTestService
    {
        bool IsInABTest();
        bool IsABTestLoading();
        bool IsABTestLoaded();
        RegisteredABTest GetRegisteredTest();
    }
}
