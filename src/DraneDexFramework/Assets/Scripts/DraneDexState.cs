/*
 * Serializable named UI state that lists the ids of the panels it should show.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.GUI
{
    [Serializable]
    public class DraneDexState
    {
        public string state;
        public string[] activePanels;

        public List<string> GetAllPanels(DraneDex draneDex)
        {
            List<string> panels = new List<string>();
            // Keeps the listed order and drops ids that draneDex.IsValidPanel rejects. Example:
            // activePanels {"a", "b"} with only "a" valid returns ["a"].
            foreach (string panelId in activePanels)
            {
                if (draneDex.IsValidPanel(panelId))
                    panels.Add(panelId);
            }
            return panels;
        }

        public List<string> GetFilteredPanels(DraneDex draneDex, List<string> filter)
        {
            return activePanels.Collect(filter);
        }
    }
}
