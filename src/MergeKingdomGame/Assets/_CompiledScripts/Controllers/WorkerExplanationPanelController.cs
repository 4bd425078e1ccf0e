/*
 * Connects the "harvest_explanation" panel's close button so that pressing it advances the
 * tutorial with "move_next" and then closes the panel.
 */
using UnityEngine;
using BrataRen.Framework.Tutorial;
using BrataRen.Framework.GUI;

using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Controllers
{
    public class WorkerExplanationPanelController
    {
        DraneDex draneDex;
        public WorkerExplanationPanelController()
        {
            draneDex = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView popup = draneDex.GetPanelView("harvest_explanation");
            // If the panel is not registered, no listener is added and Close is never called.
            if (popup == null) return;
            popup.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
        }
        void Close()
        {
            TutorialSystem.Notify("move_next");
            draneDex.ClosePanelView("harvest_explanation");
        }
    }
}
