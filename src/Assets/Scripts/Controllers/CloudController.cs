/*
 * Manages fog clouds laid over grid cells, each tagged with the castle level that clears it.
 * Initialize shows or hides each cloud's view and fills a row and column cache of the visible
 * clouds. Execute runs each frame, but only acts when the player level changes. It then puts an
 * unlock button over one anchor cloud for every reached level, and a level-number nameplate over
 * the next locked level. Pressing a button fades that level's clouds out in random order, one at a
 * time on a staggered coroutine, and each cloud is removed from the cache and destroyed when its
 * animation ends.
 */
using UnityEngine;
using System.Collections;
using System;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.Framework.SceneAttach;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.Controllers
{

	public class CloudController : IInitializeSystem, IExecuteSystem, TapHandler, ITearDownSystem
	{
		private DataProvider dataProvider;
		private ObjectFactory objectFactory;
		private ContextUIController contextUIController;
		/// <summary>
		/// Starts at -1 so the first Execute always builds the cloud UI.
		/// </summary>
		private int lastPlayerLevel = -1;
		private GameConfig gameConfig;
		private TiledDataManager tiledDataManager;
		private GridController gridController;
		/// <summary>
		/// Indexed [row, col]; holds visible clouds only, and null marks hidden, cleared or empty
		/// cells.
		/// </summary>
		private Entity[,] cloudCache;
		/// <summary>
		/// How many locked levels beyond the player's level get a nameplate; with 1, level 2 shows
		/// "4" over level 3.
		/// </summary>
		private const int showAdditionalTiers = 1;
		/// <summary>
		/// Clouds whose removal coroutine is running; GetAllCloudsForLevel ignores them and the
		/// clear loop skips them.
		/// </summary>
		private System.Collections.Generic.List<Entity> isRemoving = new System.Collections.Generic.List<Entity>();

		public CloudController (ContextUIController contextUIController, GridController gridController)
		{
			this.contextUIController = contextUIController;
			this.gridController = gridController;
		}

		public void Initialize ()
		{
			lastPlayerLevel = -1;
			dataProvider = ServiceLocator.Instance.GetService<DataProvider> ();
			objectFactory = ServiceLocator.Instance.GetService<ObjectFactory> ();
			tiledDataManager = ServiceLocator.Instance.GetService<TiledDataManager> ();
			gameConfig = dataProvider.GetGameConfig ();
			Entity[] clouds = Pools.sharedInstance.game.GetGroup (GameMatcher.Cloud).GetEntities ();
			foreach (var cloud in clouds)
			{
				cloud.viewObject.SetActive (cloud.cloud.isVisible);
				if (cloud.viewObject.activeSelf)
				{
					// A random start point in the idle clip keeps the clouds from animating in
					// step.
					cloud.viewObject.GetComponent<Animator> ().Play ("cloud_idle", -1, UnityEngine.Random.Range (0, 1f));
				}
			}
			BuildCloudCache (clouds);
		}

		public void TearDown ()
		{
			cloudCache = null;
			isRemoving.Clear ();
		}

		private void BuildCloudCache (Entity[] clouds)
		{
			cloudCache = new Entity[gridController.rows, gridController.columns];
			foreach (var cloud in clouds)
			{
				cloudCache [cloud.cloud.row, cloud.cloud.col] = cloud.cloud.isVisible ? cloud : null;
			}
		}

		private void RemoveFromCloudCache (Entity cloud)
		{
			var returned = cloudCache [cloud.cloud.row, cloud.cloud.col];
			if (returned == null) { return; }
			cloudCache [cloud.cloud.row, cloud.cloud.col] = null;
		}

		public void Execute ()
		{
			int localPlayerLevel = dataProvider.GetPlayerLevel ();
			if (localPlayerLevel != lastPlayerLevel)
			{
				// At level 2, levels 0, 1 and 2 get unlock buttons and level 3 gets a nameplate.
				for (int i = 0; i <= localPlayerLevel; i++)
				{
					UpdateCloudContextUIForLevel (i);
				}
				for (int i = localPlayerLevel + 1; i < localPlayerLevel + 1 + showAdditionalTiers; i++)
				{
					ShowCloudContenxtUIForUnlockLevel (i);
				}
			}
			lastPlayerLevel = localPlayerLevel;
		}

		#region TapHandler implementation

		public bool TapDown (Vector2 touchPos, Entitas.Entity tapped)
		{
			// Returns true for any cloud, whether or not it is visible.
			return tapped != null && tapped.hasCloud;
		}

		public bool TapUp (Vector2 touchPos, Entitas.Entity tapped)
		{
			return tapped != null && tapped.hasCloud;
		}

		#endregion

		private IntVector2 GetWorldPosForCloudUI (int castleLevel)
		{
			return tiledDataManager.FindCloudUIPosAtLayer (
					   dataProvider.GetGameConfig ().defaultLevelNum,
					   (int)ConstructArea.CLOUD,
					   castleLevel
				   );
		}

		public Entity GetCloudEntityAt (int row, int col)
		{
			// Out-of-range or not-yet-built lookups return null instead of throwing.
			if (cloudCache == null || row >= gridController.rows || col >= gridController.columns || row < 0 || col < 0) { return null; }
			Entity returned = cloudCache [row, col];
			return returned;
		}

		private void ShowCloudContenxtUIForUnlockLevel (int castleLevel)
		{
			var clouds = GetAllCloudsForLevel (castleLevel);
			if (clouds.Count <= 0) { return; }
			IntVector2 clampedPos = GetWorldPosForCloudUI (castleLevel);
			// The tile position's x is used as row and its y as column.
			Entity returned = GetCloudEntityAt (clampedPos.x, clampedPos.y);
			if (returned == null) { return; }
			// Old UI is cleared from the anchor first so a button and a nameplate never stack on
			// it.
			contextUIController.DisableContextUI (returned.transform);
			var nameplate = contextUIController.AssignContextUI<TextContextUI> ("cloudLevel", returned.transform);
			nameplate.SetText ((castleLevel + 1).ToString ());
		}

		private void UpdateCloudContextUIForLevel (int castleLevel)
		{
			var clouds = GetAllCloudsForLevel (castleLevel);
			if (clouds.Count <= 0) { return; }
			IntVector2 clampedPos = GetWorldPosForCloudUI (castleLevel);
			Entity returned = GetCloudEntityAt (clampedPos.x, clampedPos.y);
			if (returned != null)
			{
				contextUIController.DisableContextUI (returned.transform);
				var button = contextUIController.AssignContextUI<ButtonContextUI> ("cloudUnlockButton", returned.transform);
				// The level is passed as the callback argument and is unboxed in OnClearClouds.
				button.AddCallback (OnClearClouds, castleLevel);
			}
		}

		private void OnClearClouds (object objectCastleLevel, Transform anchor)
		{
			int castleLevel = (int)objectCastleLevel;
			int localPlayerLevel = dataProvider.GetPlayerLevel ();
			// Checked again on press, since a button exists only for reached levels but the level
			// is reread here.
			if (castleLevel <= localPlayerLevel)
			{
				contextUIController.DisableContextUI(anchor);
				ClearAllCloudsAtLevel (castleLevel);
				// Tracked as a 1-based zone number.
				GameTracker.TrackCloudZoneUnlock(castleLevel + 1);

				var events = dataProvider.GetData<TutorialEvents>("tutorial_events");
				TutorialSystem.Notify(events.unlockCloud);
			}
		}

		private System.Collections.Generic.List<Entity> GetAllCloudsForLevel (int castleLevel)
		{
			System.Collections.Generic.List<Entity> returned = new System.Collections.Generic.List<Entity> ();
			Entity[] clouds = Pools.sharedInstance.game.GetGroup (GameMatcher.Cloud).GetEntities ();
			foreach (Entity cloud in clouds)
			{
				if (!isRemoving.Contains (cloud) && cloud.cloud.castleLevel == castleLevel) { returned.Add (cloud); }
			}
			return returned;
		}

		private void ClearAllCloudsAtLevel (int castleLevel)
		{
			// Collects every cloud of the level; clouds already being removed are skipped in the
			// loop below.
			System.Collections.Generic.List<Entity> cloudsToClear 
				= new System.Collections.Generic.List<Entity> (
					  Array.FindAll<Entity> (
						  Pools.sharedInstance.game.GetGroup (GameMatcher.Cloud).GetEntities (),
						  o => o.cloud.castleLevel == castleLevel
					  )
				  );
			// Spreads the clearing over cloudClearTime; with 2 seconds and 4 clouds the starts are
			// 0, 0.5, 1 and 1.5.
			float delay = gameConfig.cloudClearTime / cloudsToClear.Count;
			float lastTime = 0f;
			while (cloudsToClear.Count > 0)
			{
				// Picking at random each time clears the clouds in a scattered order.
				Entity cloud = cloudsToClear [UnityEngine.Random.Range (0, cloudsToClear.Count)];
				cloudsToClear.Remove (cloud);
				if (cloud == null || !cloud.hasCloud || isRemoving.Contains (cloud)) { continue; }
				isRemoving.Add (cloud);
				// Marked hidden at once, before the animation starts.
				cloud.cloud.isVisible = false;
				SceneAttachment.AttachCoroutine (StartRemoveCloud (lastTime, cloud));
				lastTime += delay;
			}
		}


		private IEnumerator StartRemoveCloud (float delay, Entity cloud)
		{
			yield return new WaitForSeconds (delay);
			Animator anim = cloud.transform.GetComponentInChildren<Animator> ();
			anim.Play ("cloud_remove", -1, 0);
			// Waiting one frame lets the animator switch to the removal clip before its length is
			// read.
			yield return new WaitForEndOfFrame ();
			cloud.isDirtyCloud = true;
			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo (0);
			objectFactory.CreateParticleFX ("cloudDisappear", cloud.transform.position);
			yield return new WaitForSeconds (stateInfo.length);
			// Cleanup runs only after the clip finishes; isRemoving blocks a second removal until
			// then.
			isRemoving.Remove (cloud);
			RemoveFromCloudCache (cloud);
			objectFactory.DestroyGameEntity (cloud, false);
		}
	}
}
