/*
 * Base for panel controllers; every hook is a no-op, so subclasses override only what they need.
 */
namespace BrataRen.Framework.GUI
{
    public abstract class IDraneDexController
    {
        public virtual void OnAppear() { }
        public virtual void OnRefresh() { }
        public virtual void OnDisappear() { }
        public virtual void OnApplicationPause(bool pauseStatus) { }
    }
}
