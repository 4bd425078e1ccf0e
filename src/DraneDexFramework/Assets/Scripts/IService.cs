/*
 * Service lifecycle; ServiceLocator.AddService calls Awake and then Start when registering.
 */
namespace BrataRen.Framework.Services
{
    public interface IService
    {
        void Awake();
        void Start();
        void Destroy();
    }
}
