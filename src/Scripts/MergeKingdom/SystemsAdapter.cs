/*
 * Static registry of Entitas Systems groups keyed by id, of which only the current group runs.
 * SetCurrent ignores unknown ids and the id that is already current. Otherwise it deactivates the
 * previous group's reactive systems and cleans it up, activates the new group's reactive systems
 * and raises OnSystemChange. Execute, Cleanup, TearDown and Initialise forward to the current
 * group and do nothing before a group is set.
 */
using System.Collections.Generic;
using BrataRen.Framework.Logger;
using Entitas;

namespace BrataRen.MergeKingdom {
	public static class SystemsAdapter {

		private static Dictionary<string, Systems>	systems = new Dictionary<string, Systems>();
		public static string						currentId { get; private set; }

		public delegate void ChangeSystem(string id);
		public static event ChangeSystem OnSystemChange;

		public static void Add(string id, Systems s) {
			// Dictionary.Add throws if the id is already registered.
			systems.Add(id, s);
		}

		public static void SetCurrent(string id) {
			if (!systems.ContainsKey(id) || currentId == id) return;
			if (!string.IsNullOrEmpty(currentId)) {
				systems[currentId].DeactivateReactiveSystems();
				systems[currentId].Cleanup();
			}
			currentId = id;
			if (!string.IsNullOrEmpty(currentId)) {
				systems[currentId].ActivateReactiveSystems();
			}

			if (OnSystemChange != null) {
				OnSystemChange(id);
			}
		}

		public static void Execute() {
			if (!string.IsNullOrEmpty(currentId)) systems[currentId].Execute();
		}

		public static void Cleanup() {
			if (!string.IsNullOrEmpty(currentId)) systems[currentId].Cleanup();
		}

		public static void TearDown() {
			if (!string.IsNullOrEmpty(currentId)) systems[currentId].TearDown();
		}

		public static void Initialise() {
			if (!string.IsNullOrEmpty(currentId)) systems[currentId].Initialize();
		}
	}
}
