// Stand-in for Entitas' system interfaces and Systems: a list of systems run in the order they were
// added (nested Systems included).
using System.Collections.Generic;

namespace Entitas
{
    public interface IComponent
    {
    }

    public interface ISystem
    {
    }

    public interface IInitializeSystem : ISystem
    {
        void Initialize();
    }

    public interface IExecuteSystem : ISystem
    {
        void Execute();
    }

    public interface ICleanupSystem : ISystem
    {
        void Cleanup();
    }

    public interface ITearDownSystem : ISystem
    {
        void TearDown();
    }

    public class Systems : IInitializeSystem, IExecuteSystem, ICleanupSystem, ITearDownSystem
    {
        private readonly List<IInitializeSystem> initializeSystems = new List<IInitializeSystem>();
        private readonly List<IExecuteSystem> executeSystems = new List<IExecuteSystem>();
        private readonly List<ICleanupSystem> cleanupSystems = new List<ICleanupSystem>();
        private readonly List<ITearDownSystem> tearDownSystems = new List<ITearDownSystem>();
        private readonly List<Systems> nestedSystems = new List<Systems>();

        public virtual Systems Add(ISystem system)
        {
            var initializeSystem = system as IInitializeSystem;
            if (initializeSystem != null) initializeSystems.Add(initializeSystem);
            var executeSystem = system as IExecuteSystem;
            if (executeSystem != null) executeSystems.Add(executeSystem);
            var cleanupSystem = system as ICleanupSystem;
            if (cleanupSystem != null) cleanupSystems.Add(cleanupSystem);
            var tearDownSystem = system as ITearDownSystem;
            if (tearDownSystem != null) tearDownSystems.Add(tearDownSystem);
            var systems = system as Systems;
            if (systems != null) nestedSystems.Add(systems);
            return this;
        }

        public virtual void Initialize()
        {
            foreach (IInitializeSystem system in initializeSystems.ToArray()) system.Initialize();
        }

        public virtual void Execute()
        {
            foreach (IExecuteSystem system in executeSystems.ToArray()) system.Execute();
        }

        public virtual void Cleanup()
        {
            foreach (ICleanupSystem system in cleanupSystems.ToArray()) system.Cleanup();
        }

        public virtual void TearDown()
        {
            foreach (ITearDownSystem system in tearDownSystems.ToArray()) system.TearDown();
        }

        public void ActivateReactiveSystems()
        {
            // This only recurses into nested Systems, so nothing is ever activated here. Entitas
            // also activates each reactive system that the Systems holds, and deactivates them in
            // the same way.
            foreach (Systems systems in nestedSystems) systems.ActivateReactiveSystems();
        }

        public void DeactivateReactiveSystems()
        {
            foreach (Systems systems in nestedSystems) systems.DeactivateReactiveSystems();
        }
    }
}
