/*
 * Drives the "debug_panel" developer panel. The constructor fetches the panel and wires its
 * createSave button to CreateSave. It also rewires the save list's item buttons each time the list
 * creates items. CreateSave writes a timestamped save by switching
 * PersistenceManager.TargetSaveFilename for one call, then pushes the refreshed file list into the
 * UI data context. A list click starts the DoLevelLoad coroutine, which saves, retargets and locks
 * persistence, tears the systems down, then unlocks, reloads local data and initialises the
 * systems again. DoHealLand and DoDeleteObject act on the cell under the mouse.
 */
namespace BrataRen.MergeKingdom.Controllers {

	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
    using BrataRen.Framework.DataBinding.UnityComponents;
    using BrataRen.Framework.GUI;
    using UnityEngine.UI;
    using BrataRen.MergeKingdom.Data;
    using BrataRen.Framework.Services;
    using BrataRen.MergeKingdom.Controllers.Grid;
    using BrataRen.MergeKingdom.Rendering;
    using BrataRen.Framework.SceneAttach;
	using BrataRen.Framework.IsoMath;
    using BrataRen.MergeKingdom.UI;


    public class DebugController : IDraneDexController, Entitas.IInitializeSystem, Entitas.IExecuteSystem
    {
		private DataProvider dataProvider;
		private WorldController worldController;
		private IsoTransform isoTransform;
        private ActionController actionController;
        private GridRenderController gridRenderController;
        private CloudController cloudController;
        private ObjectRecipeController objectRecipeController;
        private FeatherSpawnSystem featherSpawnSystem;
        private DraneDex draneDex;
        private MergeController mergeController;

		/// <summary>
		/// mouseHealEnabled and clickDeleteObjects are plain flags defaulting to false; nothing in
		/// the shown methods reads or sets them.
		/// </summary>
		private bool mouseHealEnabled;
		private bool clickDeleteObjects;

        private GameConfig config;

        private bool showDebugPanel;
        private DraneDexPanelView panelView;

        public DebugController(
            WorldController worldController,
            ActionController actionController,
            GridRenderController gridRenderController,
            CloudController cloudController,
            FeatherSpawnSystem featherSpawnSystem,
            ObjectRecipeController objectRecipeController,
            PersistenceManager persistenceManager,
            MergeController mergeController)
        {
            this.worldController        = worldController;
            this.actionController       = actionController;
            this.gridRenderController   = gridRenderController;
            this.cloudController        = cloudController;
            this.objectRecipeController = objectRecipeController;
            this.featherSpawnSystem     = featherSpawnSystem;
            this.persistenceManager     = persistenceManager;
            this.mergeController        = mergeController; 

            dataProvider                = ServiceLocator.Instance.GetService<DataProvider>();
            isoTransform                = ServiceLocator.Instance.GetService<IsoTransform>();
            draneDex                     = ServiceLocator.Instance.GetService<DraneDex>();
            
            config                      = dataProvider.GetGameConfig();
            panelView                   = draneDex.GetPanelView("debug_panel");

            // we want to receive on appear and on disappear of the panel
            panelView.AssignController(this);

            DraneDexButtonView createSaveButtonView = panelView.GetView<DraneDexButtonView>("createSave");
            createSaveButtonView.AddListener(CreateSave);
            // The true argument lets the search include inactive children, so the list is found
            // even while the panel is hidden.
            ListComponentBinding listObject = panelView.GetComponentInChildren<ListComponentBinding>(true);
            // The handler runs every time the list builds its items. Each button's listeners are
            // cleared before the new one is added, so rebuilding the list never stacks several
            // load handlers on one button.
            listObject.OnListItemsCreatedEvent += () => {
                var items = listObject.GetComponentsInChildren<ListItemComponentBinding>();
                foreach(var item in items)
                {
                    item.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    item.GetComponentInChildren<Button>().onClick.AddListener(()=>{
                        // The file to load is read from the UI data context at the item's
                        // ContextPath when clicked, not when the button is wired.
                        string levelToLoad = UIDataContext.instance.GetValue<string>(item.ContextPath);
                        // isLoadingLevel stays true until the end of DoLevelLoad clears it.
                        isLoadingLevel = true;
                        SceneAttachment.AttachCoroutine(DoLevelLoad(levelToLoad));
                    });
                }
            };
        }

        private void CreateSave()
        {
            string filename = "playerData";
            // The date and time parts are not zero-padded, so 9:05:07 ends the name with _9_5_7.
            // Two saves in the same second get the same name.
            filename += "_" + System.DateTime.Now.Year + "_" + System.DateTime.Now.Month + "_" + System.DateTime.Now.Day + "_" + System.DateTime.Now.Hour + "_" + System.DateTime.Now.Minute + "_" + System.DateTime.Now.Second;
            // The previous target name is kept and restored after the save, so only this one save
            // goes to the timestamped file and later saves return to the usual target.
            string targetSaveFilename = PersistenceManager.TargetSaveFilename;
            PersistenceManager.TargetSaveFilename = filename;
            persistenceManager.SavePlayerData(true, string.Empty, string.Empty, null);
            PersistenceManager.TargetSaveFilename = targetSaveFilename;
            // The list is re-read after saving so the new file shows up in the debug saves bound
            // to the UI context.
            saveFiles = persistenceManager.GetSaveFileList();
            UIDataContext.LoadAllDebugSavesIntoContext(saveFiles);
        }

        private void ClosePanel()
        {
            draneDex.ClosePanelView("debug_panel");
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// The backing field is static, so its value is shared by every DebugController instance.
        /// </summary>
        private static bool _showFileList = false;
        public bool ShowFileList
        {
            get { return _showFileList;}
            // The save file list is re-read only when the list is switched on; switching it off
            // leaves saveFiles as it was.
            set
            {
                _showFileList = value;
                if(_showFileList)
                {
                    saveFiles = persistenceManager.GetSaveFileList();
                }
            }
        }

        #region OnGUI

        private List<string> saveFiles = new List<string>();
        private PersistenceManager persistenceManager;

        public void OnGUI()
        {
		}
        #endregion
        #region locking

        Vector2 scrollPosition;
        private bool isLoadingLevel;

        /// <summary>
        /// The order matters. The current game is saved to the old target before TargetSaveFilename
        /// is switched. Persistence is locked across the teardown, and the local data load runs
        /// before SystemsAdapter.Initialise, so the systems start again on the newly targeted file.
        /// The two half-second waits only give time and do not wait for any completion signal.
        /// </summary>
        private IEnumerator DoLevelLoad(string file)
        {
            // save current level 
            persistenceManager.SavePlayerData(true, string.Empty, string.Empty, null);
            // set the file to save to
            PersistenceManager.TargetSaveFilename = file;
            // lock the saving so nothing unwanted gets written to the file
            persistenceManager.IsLocked = true;
            // just some padding to allow that sync request to finish hopefully
            yield return new WaitForSeconds(0.5f);
            // Teardown happens while saving is locked, so anything written during teardown cannot
            // reach the newly targeted file.
            SystemsAdapter.TearDown();

            yield return new WaitForSeconds(0.5f);

            // immediately unlock so the new file can start being saved
            persistenceManager.IsLocked = false;
            // Loading happens after the unlock and before the systems are initialised again.
            persistenceManager.DoLocalDataLoad();
            SystemsAdapter.Initialise();
            isLoadingLevel = false;
        }
        #endregion
        

        public void Execute()
        {
        }
		
		
        /// <summary>
        /// Converts the mouse position to cartesian coordinates, truncating to an int cell. Only a
        /// dead cell with no visible cloud is healed, both logically and visually, by
        /// float.MaxValue, which is a full heal. An occupant with a game object then runs its
        /// actionOnHeal.
        /// </summary>
        private void DoHealLand()
        {
            Vector2 touchPos = isoTransform.ScreenToCart(Input.mousePosition);
            Cell cell = worldController.GetCell((int)touchPos.x,(int)touchPos.y);
            
            if(cell == null)
            {
                return;
            }

            Entitas.Entity cloudEntity = cloudController.GetCloudEntityAt(cell.row, cell.column);
            // A cloud entity whose cloud is not visible counts the same as no cloud.
            bool hasCloud = (cloudEntity != null && cloudEntity.cloud.isVisible);

            if(cell.IsDead() == true && hasCloud == false)
            {
                gridRenderController.HealCell(cell, float.MaxValue);
                gridRenderController.HealCellVisually(cell, float.MaxValue);

                if(!cell.IsEmpty() && cell.GetOccupant().hasGameObject)
                {
                    Entitas.Entity occupant = cell.GetOccupant();
                    ObjectDataVO objectData = dataProvider.GetObject(occupant.gameObject.id);                    
                    actionController.HandleAction(objectData.actionOnHeal, cell, occupant.GetPosition(), occupant, occupant, null, false);
                }
            }
        }

        /// <summary>
        /// Deletes the occupant under the mouse. A missing or empty cell returns early, and only
        /// live cells without a visible cloud have their occupant destroyed.
        /// </summary>
        private void DoDeleteObject()
        {
            ObjectFactory objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();

            Vector2 touchPos = isoTransform.ScreenToCart(Input.mousePosition);
            Cell cell = worldController.GetCell((int)touchPos.x,(int)touchPos.y);
            
            if(cell == null || cell.IsEmpty())
            {
                return;
            }
            Entitas.Entity cloudEntity = cloudController.GetCloudEntityAt(cell.row, cell.column);
            bool hasCloud = (cloudEntity != null && cloudEntity.cloud.isVisible);

            if(cell.IsDead() == false && hasCloud == false)
            {
                objectFactory.DestroyGameEntity(cell.GetOccupant(), false);
            }
        }


        private void SetupLevelLoadButtons()
        {
        }
        #region IDraneDexController interface

        /// <summary>
        /// These interface overrides do nothing; the panel's appear and disappear calls reach them
        /// through AssignController.
        /// </summary>
        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
        }

        public override void OnDisappear()
        {
        }

        public override void OnApplicationPause(bool pauseStatus)
        {
        }
        #endregion
    }
}
