/*
 * Controls the discover_popup panel, where closing it also advances the tutorial.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using Framework.GUI;
    using Framework.Services;
    using Framework.Tutorial;

    using Data;

    public class DiscoverPanelController : IDraneDexController
    {
        DataProvider dataProvider  = null;
        DraneDex draneDex            = null;
        DraneDexPanelView panelView = null;

        public DiscoverPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex      = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("discover_popup");
            panelView.AssignController(this);

            // The listener goes on the Unity button itself, not through the view's AddListener
            // used by the crafting panels.
            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(OnPanelClose);
        }

        /// <summary>
        /// Every press reads the moveNext event from the tutorial_events data and notifies it, then
        /// closes the panel. Each close therefore advances the tutorial once.
        /// </summary>
        void OnPanelClose()
        {
            TutorialEvents e = dataProvider.GetData<TutorialEvents>("tutorial_events");
            TutorialSystem.Notify(e.moveNext);

            draneDex.ClosePanelView("discover_popup");
        }

        public override void OnRefresh() { }

        public override void OnAppear() { }

        public override void OnDisappear() { }
    }
}
