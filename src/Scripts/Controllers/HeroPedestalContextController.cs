/*
 * Shows a charge and icon context UI over every hero pedestal that stands on a living cell,
 * refreshed on each Execute. The last tapped entity is remembered, and the pedestal equal to it
 * gets the expanded layout instead of the compact one. Starting a drag forgets the selection.
 */
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class HeroPedestalContextController : TapHandler, DragHandler, IExecuteSystem
	{
		private ContextUIController contextUiController;
		/// <summary>
		/// Set on every tap, even to other entities or null, so tapping elsewhere collapses the
		/// expanded pedestal.
		/// </summary>
		private Entity selected;
		private DataProvider dataProvider;

		public HeroPedestalContextController(ContextUIController contextUiController)
		{
			this.contextUiController = contextUiController;
			// Resolved at construction, so DataProvider must be registered before this controller
			// is built.
			this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
		}
		
		public bool TapDown(Vector2 touchPos, Entity tapped)
		{
			return false;
		}

		public bool TapUp(Vector2 touchPos, Entity tapped)
		{
			selected = tapped;
			return false;
		}

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			selected = null;
			return false;
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
			return false;
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			return false;
		}

		public void Execute()
		{
			var pedestals = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.HeroPedestal, GameMatcher.View, GameMatcher.GameObject));
			foreach (var pedestal in pedestals)
			{
				// Pedestals on missing or dead cells get no context UI assignment.
				if (pedestal.grid.cell == null || pedestal.grid.cell.IsDead())
				{
					continue;
				}
				
				if (pedestal != selected)
				{
					var heroPedestalContextUi =  contextUiController.AssignContextUI<PedestalContextUI>("heroPedestal", pedestal.transform);
					heroPedestalContextUi.SetFill(pedestal.heroPedestal.currentCharges, pedestal.heroPedestal.targetCharges);
					var objectData = dataProvider.GetObject(pedestal.heroPedestal.containedObject);
					heroPedestalContextUi.SetIcon(objectData.imagePath);
				}
				else
				{
					var heroPedestalContextUi = contextUiController.AssignContextUI<PedestalContextUI>("heroPedestalExpanded", selected.transform);
					heroPedestalContextUi.SetFill(selected.heroPedestal.currentCharges, selected.heroPedestal.targetCharges);
					var objectData = dataProvider.GetObject(selected.heroPedestal.containedObject);
					heroPedestalContextUi.SetIcon(objectData.imagePath);
				}
			}
		}
	}
}
