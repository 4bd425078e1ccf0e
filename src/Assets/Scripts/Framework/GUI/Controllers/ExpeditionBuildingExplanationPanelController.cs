/*
 * Wires the close button of the "expedition_explanation" panel once, at construction, so that
 * closing it first notifies the tutorial with "move_next" and then hides the panel. The DraneDex
 * service is kept in a field because the close handler needs it after the constructor has
 * returned.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ExpeditionBuildingExplanationPanelController
    {
        DraneDex draneDex;
        
        public ExpeditionBuildingExplanationPanelController()
        {
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView panel = draneDex.GetPanelView("expedition_explanation");

            DraneDexButtonView closeButton = panel.GetView<DraneDexButtonView>("close");
            closeButton.button.onClick.AddListener(Close);
        }

        void Close()
        {
            TutorialSystem.Notify("move_next");
            draneDex.ClosePanelView("expedition_explanation");
        }
    }
}
