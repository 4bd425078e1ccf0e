/*
 * Wires the close buttons of two gear explanation panels, gear_explalation and
 * gear_equip_explanation, to one handler that closes both, so either button dismisses whichever
 * panel is open.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    public class GearExplanationPanelController
    {
        private DraneDex draneDex;

        public GearExplanationPanelController()
        {
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView panelView = draneDex.GetPanelView("gear_explalation");
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
            
            DraneDexPanelView explanationPanelView = draneDex.GetPanelView("gear_equip_explanation");
            explanationPanelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
        }

        /// <summary>
        /// Closing a panel that is not open is part of the normal path here.
        /// </summary>
        private void Close()
        {
            draneDex.ClosePanelView("gear_explalation");
            draneDex.ClosePanelView("gear_equip_explanation");
        }
    }
}
