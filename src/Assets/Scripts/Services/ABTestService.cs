/*
 * Holds an optional registered test. It counts as loaded from Start until Destroy, which also
 * drops the test. IsABTestLoaded is true after Start even when no test was given.
 */
namespace BrataRen.Framework.Services.ABTest
{
    public class ABTestService : IService, IABTestService
    {
        private RegisteredABTest registeredTest;
        private bool isLoaded;

        public ABTestService(RegisteredABTest registeredTest = null)
        {
            this.registeredTest = registeredTest;
        }

        public void Awake()
        {
        }

        public void Start()
        {
            isLoaded = true;
        }

        public void Destroy()
        {
            registeredTest = null;
            isLoaded = false;
        }

        public bool IsInABTest()
        {
            return registeredTest != null;
        }

        public bool IsABTestLoading()
        {
            // True only between construction with a test and Start.
            return IsInABTest() && !isLoaded;
        }

        public bool IsABTestLoaded()
        {
            return isLoaded;
        }

        public RegisteredABTest GetRegisteredTest()
        {
            return registeredTest;
        }
    }
}
