/*
 * Wires the review prompt's yes and cancel buttons: both close the panel, and yes also opens the
 * game's store page.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;

namespace BrataRen.MergeKingdom.Controllers {
    public class AskForReviewController {
        private DraneDex draneDex;

        /// <summary>
        /// Listeners are attached once, here, and the panel is looked up by the same name that is
        /// used to close it.
        /// </summary>
        public AskForReviewController() {
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView panelView = draneDex.GetPanelView("ask_for_review");

            panelView.GetView<DraneDexButtonView>("yes").AddListener(RedirectTheStore);
            panelView.GetView<DraneDexButtonView>("cancel").AddListener(OnCancel);
        }

        private void OnCancel() {
            draneDex.ClosePanelView("ask_for_review");
        }

        private void RedirectTheStore() {
            draneDex.ClosePanelView("ask_for_review");
            UnityEngine.Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
        }
    }
}
