/*
 * Refreshes the displayed prefab of container entities from their current object count. Initialize
 * walks every entity matching ObjectContainer in the shared game pool, and UpdateContainerView can
 * also be called for a single container. When a container's object data lists container states,
 * the prefab of the last matching state is loaded in place of the current one. The container's
 * position is kept across the swap, and the colour of its grid cell is then refreshed.
 */
namespace BrataRen.MergeKingdom.Controllers {

	using UnityEngine;
	using BrataRen.MergeKingdom.Data;
	using BrataRen.MergeKingdom.Rendering;
	using System.Collections.Generic;
	using BrataRen.MergeKingdom.Controllers.Grid;
	using BrataRen.Framework.Services;

	public class ContainerStateController : Entitas.IInitializeSystem
	{
		private DataProvider dataProvider;
        private ObjectFactory objectFactory;
		public GridRenderController gridRenderController;
		private GridController gridController;
		
		public ContainerStateController( GridRenderController gridRenderController, GridController gridController)
		{
			this.gridRenderController = gridRenderController;
			this.gridController        = gridController;
            dataProvider               = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory              = ServiceLocator.Instance.GetService<ObjectFactory>();
		}

        public void Initialize()
        {
            SetupAllContainersView();
        }

        private void SetupAllContainersView()
        {
            Entitas.Entity[] containers = Entitas.Pools.sharedInstance.game.GetEntities( GameMatcher.ObjectContainer );
            foreach(Entitas.Entity container in containers)
            {
                UpdateContainerView( container );
            }
        }

		public void UpdateContainerView( Entitas.Entity container )
		{
			ObjectDataVO containerObjectData = dataProvider.GetObject( container.gameObject.id );

			// Containers without states, or with an empty list, are left untouched.
			if( containerObjectData.containerStates != null && containerObjectData.containerStates.Count > 0 )
			{
				// The position is captured before the prefab swap and written back afterwards, so
				// the reloaded view stays where the container was.
				Vector3 position = container.GetPosition();
                SetContainerStatePrefab(container, containerObjectData.containerStates );
				container.SetPosition( position );

                // The cell colour is only refreshed when the container sits on a grid cell.
                if(container.hasGrid && container.grid.cell != null)
                {
                    gridRenderController.UpdateEntityColorOnCell(container.grid.cell);
                }
            }
		}

		private void SetContainerStatePrefab( Entitas.Entity container, List<ContainerState> containerStates )
		{
            // get the prefab for this count value
            string prefabName = string.Empty;
			// The loop never breaks, so the last state in list order whose threshold s is at or
			// below the count wins. With thresholds 0, 3 and 5 and a count of 4, the second
			// state's prefab is used. If no state matches, prefabName stays empty and is passed to
			// LoadPrefab as is.
			foreach(ContainerState containerState in containerStates )
			{
                // the container holds at least this state's object count
                if(container.objectContainer.currObjectCount >= containerState.s)
                {
                    prefabName = containerState.p;
				}
			}
            container.isDirtyObject = true;

            // The current prefab is unloaded before the chosen one is loaded under the grid object
            // layer root.
            objectFactory.UnloadPrefab(container);
            objectFactory.LoadPrefab(container, prefabName, objectFactory.gridObjectLayerRoot, true);
        }
	}
}
