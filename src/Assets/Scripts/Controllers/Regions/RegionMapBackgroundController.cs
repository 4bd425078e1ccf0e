/*
 * Ticks a list of repeating countdown timers each frame. A Timer counts current down by unscaled
 * delta time. When current falls below zero, it is reset to timeout and OnTimeout runs.
 * MapRefreshTimer reloads the region map on timeout. MemberOnlineTimer switches to the "camp"
 * systems and the "game" UI state when the backend service is unavailable.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class RegionMapBackgroundController : IInitializeSystem, IExecuteSystem
	{
		private List<Timer> timers;
		private RegionMapSlotController regionMapSlotController;
		
		public RegionMapBackgroundController(RegionMapSlotController regionMapSlotController)
		{
			this.regionMapSlotController = regionMapSlotController;
		}

		public void Initialize()
		{
			// The list is created here, so Execute must not run before Initialize.
			timers = new List<Timer>();
		}

		public void Execute()
		{
			foreach (Timer timer in timers)
			{
				timer.Execute();
			}
		}
	}

	public abstract class Timer
	{
		protected float timeout = 0f;
		public float current = 0f;

		protected abstract void OnTimeout();

		public void Execute()
		{
			// A timer whose current is zero or less does nothing. With timeout 5, current 0.01 and
			// delta 0.02, current reaches -0.01, resets to 5, and OnTimeout runs.
			if (current > 0f)
			{
				current -= Time.unscaledDeltaTime;
				if (current < 0f)
				{
					current = timeout;
					OnTimeout();
				}
			}
		}
	}

	public class MapRefreshTimer:Timer
	{
		private RegionMapSlotController regionMapSlotController;
		
		public MapRefreshTimer(RegionMapSlotController regionMapSlotController, float timeout)
		{
			this.timeout = timeout;
			// Starting current at timeout makes the timer count from the first tick.
			this.current = timeout;
			this.regionMapSlotController = regionMapSlotController;
			
		}
		
		protected override void OnTimeout()
		{
			
			regionMapSlotController.ReloadRegionMap();
		}
	}
	
	public class MemberOnlineTimer:Timer
	{
		private DraneDex draneDex;
		
		public MemberOnlineTimer(float timeout)
		{
			this.timeout = timeout;
			this.current = timeout;			
			this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();
			
		}
		
		protected override void OnTimeout()
		{
			
			if (!MergeKingdomServices.GetGameBackendService().IsAvailable)
			{
				SystemsAdapter.SetCurrent("camp");
				draneDex.ChangeState("game");
			}
			
		}
	}
}
