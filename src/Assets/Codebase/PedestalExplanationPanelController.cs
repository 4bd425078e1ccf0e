/*
 * Hooks the close button of the pedestal explanation panel so that closing it first notifies the
 * tutorial system with move_next, letting a waiting tutorial step advance.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    public class PedestalExplanationPanelController
    {
        private DraneDex draneDex;

        public PedestalExplanationPanelController()
        {
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView panelView = draneDex.GetPanelView("pedestal_explanation");
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
        }

        private void Close()
        {
            TutorialSystem.Notify("move_next");
            draneDex.ClosePanelView("pedestal_explanation");
        }
    }
}
