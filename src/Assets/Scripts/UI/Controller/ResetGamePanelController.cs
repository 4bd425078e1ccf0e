/*
 * Binds the "reset_game_popup" panel to this controller and wires its close button to close that
 * same panel. The refresh, appear and disappear hooks are empty, so the controller keeps no state
 * beyond the service and panel references it takes in its constructor.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;

namespace BrataRen.MergeKingdom.UI.Controller
{
	public class ResetGamePanelController : IDraneDexController
	{
		private DraneDex draneDex;
		private DraneDexPanelView panelView;

		public ResetGamePanelController()
		{
			draneDex = ServiceLocator.Instance.GetService<DraneDex>();

			panelView = draneDex.GetPanelView("reset_game_popup");
			panelView.AssignController(this);
			panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(OnPanelClose);
		}

		private void OnPanelClose()
		{
			draneDex.ClosePanelView("reset_game_popup");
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
