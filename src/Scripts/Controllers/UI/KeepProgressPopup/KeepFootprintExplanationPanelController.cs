/*
 * Wires the close button of the keep footprint explanation panel: pressing it notifies the
 * tutorial with move_next and then closes the panel. If the panel is not found, the constructor
 * returns without adding a listener.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.Controllers
{
    public class KeepFootprintExplanationPanelController
    {
        private DraneDex draneDex;

        public KeepFootprintExplanationPanelController()
        {
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView panel = draneDex.GetPanelView("keep_footprint_explanation");
            if (panel == null) return;

            var explanationCloseButton = panel.GetView<DraneDexButtonView>("close");
            explanationCloseButton.button.onClick.AddListener(this.Close);
        }

        private void Close()
        {
            TutorialSystem.Notify("move_next");
            this.draneDex.ClosePanelView("keep_footprint_explanation");
        }
    }
}
