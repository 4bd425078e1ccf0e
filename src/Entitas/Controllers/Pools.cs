/*
 * Creates Entitas pools from the Game and States component tables and holds them on a Pools
 * object, with one lazily created shared instance. SetAllPools must run before game, states or
 * allPools hold anything but null.
 */
using System;
using Entitas;

namespace Entitas {
    public class Pools {
        public Pool game;
        public Pool states;

        public static Pool CreateGamePool() {
            return CreatePool(
                "Game",
                GameComponentIds.TotalComponents,
                GameComponentIds.componentNames,
                GameComponentIds.componentTypes
            );
        }
        public static Pool CreateStatesPool() {
            return CreatePool(
                "States",
                StatesComponentIds.TotalComponents,
                StatesComponentIds.componentNames,
                StatesComponentIds.componentTypes
            );
        }

        /// <summary>
        /// Returns a fresh array on every read, game first then states.
        /// </summary>
        public Pool[] allPools { get { return new Pool[] { game, states }; } }

        public void SetAllPools() {
            game = CreateGamePool();
            states = CreateStatesPool();
        }

        private static Pools _sharedInstance;

        /// Default Entitas.Pools singleton instance.
        public static Pools sharedInstance {
            get {
                if(_sharedInstance == null) {
                    _sharedInstance = new Pools();
                }
                return _sharedInstance;
            }
            // Assigning null makes the next read create a new, empty Pools.
            set { _sharedInstance = value; }
        }

        public static Pool CreatePool(string poolName, int totalComponents, string[] componentNames, Type[] componentTypes) {
            // Passes 0 as the second constructor argument; the metadata bundles the pool name with
            // both arrays.
            var pool = new Pool(totalComponents, 0, new PoolMetaData(poolName, componentNames, componentTypes));
            return pool;
        }
    }
}
