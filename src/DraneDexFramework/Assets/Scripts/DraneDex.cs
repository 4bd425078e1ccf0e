/*
 * Runs a state-driven GUI described by a JSON config loaded from Resources. Instantiate loads the
 * config and creates every panel under a parent, and it must run before any member that reads the
 * config. Each state names a set of panels. ChangeState refreshes the panels the old and new
 * states share, sends OnDisappear to the rest of the old set, then replaces stateActivePanels and
 * shows the new set. Panels can also be opened one at a time into globalActivePanels; ChangeState
 * never edits that list.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.Framework.GUI
{
    public class DraneDex : IService
    {
        /// <summary>
        /// current state of this GUI, responsible to properly set/unset GUI element
        /// </summary>
        public DraneDexState currentState { get; private set; }
        /// <summary>
        /// this configuration contains ALL the available panels and ALL the availables states
        /// </summary>

        private DraneDexConfig GUIConfig;
        /// <summary>
        /// path to the GUI config object
        /// </summary>
        public string configPath { get; private set; }
        /// <summary>
        /// these lists hold the ids of all the active panels
        /// </summary>
        public List<string> globalActivePanels { get; private set; } = new List<string>();
        /// <summary>
        /// Replaced by a new list on every state change, so a reference a caller holds goes stale.
        /// </summary>
        public List<string> stateActivePanels { get; private set; } = new List<string>();

        /// <summary>
        /// Builds a fresh array of panel ids in config order on each read. It throws before
        /// Instantiate, because GUIConfig is still null.
        /// </summary>
        public string[] availablePanels
        {
            get
            {
                string[] panelIDs = new string[GUIConfig.availablePanels.Length];
                for (int i = 0; i < panelIDs.Length; i++)
                {
                    panelIDs[i] = GUIConfig.availablePanels[i].panelId;
                }
                return panelIDs;
            }
        }

        /// <summary>
        /// Same as availablePanels, but for state ids.
        /// </summary>
        public string[] availableStates
        {
            get
            {
                string[] statesIds = new string[GUIConfig.states.Length];
                for (int i = 0; i < statesIds.Length; i++)
                {
                    statesIds[i] = GUIConfig.states[i].state;
                }
                return statesIds;
            }
        }
        
        /// <summary>
        /// constructor stores the path of the config file to load
        /// </summary>
        public DraneDex(string configPath)
        {
            // Only stores the path; nothing is loaded until Instantiate.
            this.configPath = configPath;
        }
        
        /// <summary>
        /// loads the config and instantiates the gui in the scene on a specified parent
        /// </summary>
        /// <param name="parent">Parent for all the generated gameObject</param>
        /// <param name="worldPositionStays">whether world positions are kept when parenting</param>
        public void Instantiate(Transform parent, bool worldPositionStays)
        {
            // LoadFile throws if the resource is missing or deserializes to null, and then no
            // panel is built.
            GUIConfig = LoadFile<DraneDexConfig>(configPath);
            foreach (DraneDexPanel panel in GUIConfig.availablePanels)
                panel.Instantiate(parent, worldPositionStays);
            // Sibling indices are set in a second pass, after every panel has been instantiated
            // under the parent.
            foreach (DraneDexPanel panel in GUIConfig.availablePanels)
                panel.UpdateSiblingIndex();
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            // Forwards the pause flag to every controller of every configured panel, whether the
            // panel is shown or not.
            for (int i = 0; i < GUIConfig.availablePanels.Length; i++)
            {
                var controllers = GetPanelView(GUIConfig.availablePanels[i].panelId).GetControllers();
                foreach (var controller in controllers)
                {
                    controller.OnApplicationPause(pauseStatus);
                }
            }
        }


        /// <summary>
        /// change the state to the specif state id 
        /// </summary>
        /// <param name="stateId">id of the state to switch to</param>
        public void ChangeState(string stateId)
        {
            GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "[DraneDex] receive command to change state to: "+ stateId);
            // An unknown id is logged and ignored, leaving the current state and its panels
            // untouched.
            if (!IsValidState(stateId))
            {
                GGLogger.GetLogWriter("Global").Critical("[DraneDex] State is note valid \"" + stateId + "\", nothing will happen");
                return;
            }

            // First state: there are no old panels to hide, so the new state's panels are only
            // shown.
            if (currentState == null)
            {
                currentState = GetState(stateId);
                stateActivePanels = currentState.GetAllPanels(this);
                ShowStatePanels();
                return;
            }
            
            
            // Switching to the state that is already current does nothing beyond the log.
            if (!currentState.state.Equals(stateId))
            {
                DraneDexState newState = GetState(stateId);
                // Panels returned when the new state is filtered against the currently shown list
                // count as shared: they get OnRefresh here and are spared OnDisappear.
                List<string> stateCommonPanels = newState.GetFilteredPanels(this, stateActivePanels);
                foreach (string panelId in stateCommonPanels)
                    GetPanelView(panelId).OnRefresh();
                foreach (string panelId in stateActivePanels)
                {
                    if (!stateCommonPanels.Contains(panelId))
                        GetPanelView(panelId).OnDisappear();
                }
                GGLogger.GetLogWriter("Global").Log(LogLevel.Info, "[DraneDex] Switching state from: " + currentState.state + " to " + stateId);
                currentState = newState;
                stateActivePanels = currentState.GetAllPanels(this);
                // ShowStatePanels visits every panel of the new state, so shared panels also
                // receive OnAppear, or OnRefresh when they are global.
                ShowStatePanels();
            }

            if (currentState == null)
                GGLogger.GetLogWriter("Global").Critical("[DraneDex] Current state is null: \"" + stateId + "\", are you passing the right state ? is the state configured ?");
        }
        
        public string[] GetPanelsInState(string stateId)
        {
            // Returns the state's configured array as is. An unknown id is logged and then fails
            // on the null state.
            return GetState(stateId).activePanels;
        }

        /// <summary>
        /// Retrieve a panel view by its type and its panel id
        /// </summary>
        /// <typeparam name="T">type of the panel view</typeparam>
        /// <param name="paneId">id of the panel</param>
        public T GetPanelView<T>(string paneId)  where T : DraneDexPanelView
        {
            // Non-silent lookup: an unknown id is logged as critical before GetView is called on
            // the null panel.
            return GetPanel(paneId).GetView<T>();
        }

        public DraneDexPanelView GetPanelView(string paneId)
        {
            // Silent lookup that returns null for an unknown id instead of logging.
            return GetPanel(paneId, false)?.GetView<DraneDexPanelView>();
        }

        public void OpenPanelView(string panelId, bool isGlobal = false)
        {
            // Only the chosen list is checked for an existing entry. A panel already in the state
            // list and opened with isGlobal true gets OnAppear again and is also added to the
            // global list.
            List<string> actives = isGlobal ? globalActivePanels : stateActivePanels;
            if (actives.Contains(panelId))
            {
                GetPanel(panelId).GetView<DraneDexPanelView>().OnRefresh();
                return;
            }
            GetPanel(panelId).GetView<DraneDexPanelView>().OnAppear();
            // Only ids found in the config are recorded as active.
            if (IsValidPanel(panelId))
                actives.Add(panelId);
        }

        public void ClosePanelView(string panelId)
        {
            GetPanel(panelId).GetView<DraneDexPanelView>().OnDisappear();
            // Removed from both lists, so closing works however the panel was opened.
            stateActivePanels.Remove(panelId);
            globalActivePanels.Remove(panelId);
        }

        public void RefreshPanelView(string panelId)
        {
            GetPanel(panelId).GetView<DraneDexPanelView>().OnRefresh();
        }

        public void CloseAllPanels(bool closeAllGlobal = false)
        {
            // Iterates backwards because ClosePanelView removes each id from this same list during
            // the loop.
            for (int i = stateActivePanels.Count - 1; i >= 0; i--)
            {
                ClosePanelView(stateActivePanels[i]);
            }
            if (closeAllGlobal)
            {

                for (int i = globalActivePanels.Count - 1; i >= 0; i--)
                {
                    ClosePanelView(globalActivePanels[i]);
                }
            }
        }

        internal DraneDexState GetState(string stateId, bool silent = false)
        {
            // Linear, case-sensitive match; if the config repeats a state id, the first state with
            // it wins.
            foreach (DraneDexState state in GUIConfig.states)
            {
                if (state.state.Equals(stateId))
                    return state;
            }
            // IsValidState passes silent so it can probe without logging.
            if (!silent)
                BrataRen.Framework.Logger.GGLogger.GetLogWriter("Global").Critical("[DraneDex] Requested GUIState is null " + stateId);
            return null;
        }

        internal DraneDexPanel GetPanel(string panelId, bool silent = false)
        {
            foreach (DraneDexPanel panel in GUIConfig.availablePanels)
            {
                if (panel.panelId.Equals(panelId))
                    return panel;
            }
            if (!silent)
                BrataRen.Framework.Logger.GGLogger.GetLogWriter("Global").Critical("[DraneDex] Requested Panel is null " + panelId);
            return null;
        }
        
        public bool IsValidState(string stateId)
        {
            return GetState(stateId, true) != null;
        }

        public bool IsValidPanel(string panelId)
        {
            return GetPanel(panelId, true) != null;
        }

        private T LoadFile<T>(string path)
        {
            // The path is relative to a Resources folder and has no file extension.
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            if (textAsset == null)
                throw new Exception("[DraneDex] file not found in path " + path);
            T output = JsonUtility.FromJson<T>(textAsset.text);
            if (output == null)
                throw new Exception("[DraneDex] Deserialized object is null for path " + path);
            return output;
        }

        private void ShowStatePanels()
        {
            foreach (string panelId in stateActivePanels)
            {
                // A panel already open globally is only refreshed, so it does not get a second
                // OnAppear.
                if (globalActivePanels.Contains(panelId))
                    GetPanelView(panelId).OnRefresh();
                else
                    GetPanelView(panelId).OnAppear();
            }
        }

        /// <summary>
        /// IService hooks that do no work; setup happens in Instantiate.
        /// </summary>
        public void Awake() { }
        public void Start() { }
        public void Destroy()
        {
            // Requires Instantiate to have loaded GUIConfig first.
            foreach (DraneDexPanel panel in GUIConfig.availablePanels)
                panel.Destroy();
        }
    }
}
