/*
 * Controls the generic popup panel: its close button advances the tutorial and then closes the
 * popup.
 */
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.UI.Controller
{
    public class GenericPanelPopupController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;

        public GenericPanelPopupController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("generic_popup");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(OnPanelClose);
        }

        /// <summary>
        /// The tutorial is notified before the popup closes, so a step waiting on this popup moves
        /// on through this button.
        /// </summary>
        private void OnPanelClose()
        {
            TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
            Framework.Tutorial.TutorialSystem.Notify(tutorialEvents.moveNext);
            draneDex.ClosePanelView("generic_popup");
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
        }

        public override void OnDisappear()
        {
        }
    }
}
