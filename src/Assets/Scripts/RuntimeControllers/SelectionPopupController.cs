/*
 * Lets the player select an on-ground entity by tapping it, then sell it, trash it or open its
 * discovery-journal details from a popup that slides in and out. Taps go through TapDown to
 * PopulateSelectionPopup, which records selectedEntity, places a highlight effect on its grid cell
 * and publishes the popup state through UIDataContext. A null or non-grid tap clears the selection
 * instead. Selling or trashing an item whose data asks for confirmation only records the choice in
 * confirmTrash and shows a confirmation, which ConfirmAction later carries out. Each destroy path,
 * including destruction reported through ObjectFactory.OnDestroyEntity, ends in
 * PopulateSelectionPopup(null).
 */
using System;
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {
    public class SelectionPopupController : IDraneDexController, TapHandler, DragHandler, DoubleTapHandler {
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private ObjectFactory objectFactory;
        private IsoTransform isoTransform;
        /// <summary>
        /// The entity the popup acts on, or null when nothing is selected; sell, trash, confirm and
        /// info all read it.
        /// </summary>
        private Entity selectedEntity;
        private RectTransform selectionPopup;
        /// <summary>
        /// Highlight particle object for the current selection; it is only deactivated here when
        /// replaced or hidden, never destroyed.
        /// </summary>
        private GameObject selectedFX;
        /// <summary>
        /// Records which action a pending confirmation belongs to: true for trash, false for sell.
        /// ConfirmAction reads it to pick its branch.
        /// </summary>
        private bool confirmTrash;

        private AudioService audioService;

        public SelectionPopupController() {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            audioService = ServiceLocator.Instance.GetService<AudioService>();

            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            var topBar = draneDex.GetPanelView("top_bar");
            // Each top-bar button is bound once in the constructor through a lambda.
            topBar.GetView<DraneDexButtonView>("openSelectionPopup").AddListener(() => OpenSelectionPopup());
            topBar.GetView<DraneDexButtonView>("closeSelectionPopup").AddListener(() => CloseSelectionPopup());
            topBar.GetView<DraneDexButtonView>("sellSelectionPopup").AddListener(() => SellItem());
            topBar.GetView<DraneDexButtonView>("trashSelectionPopup").AddListener(() => DestroyItem());
            topBar.GetView<DraneDexButtonView>("confirmSelectionPopup").AddListener(() => ConfirmAction());
            topBar.GetView<DraneDexButtonView>("infoSelectionPopup").AddListener(() => OpenItemInfo());
            selectionPopup = topBar.GetView("selectionPopup").GetComponent<RectTransform>();
            // The popup starts with no item shown.
            UIDataContext.SetSelectionPopupItemState(false);

            // Static event subscription, so an entity destroyed by other code also clears the
            // popup when it was the selected one.
            ObjectFactory.OnDestroyEntity += UpdateSelectionPopupWhenDestroyingEntity;
        }

        ~SelectionPopupController() {
            ObjectFactory.OnDestroyEntity -= UpdateSelectionPopupWhenDestroyingEntity;
        }

        private void UpdateSelectionPopupWhenDestroyingEntity(Entity entity) {
            // Reference comparison: only destroying the selected entity itself resets the popup.
            if(selectedEntity == entity) {
                PopulateSelectionPopup(null);
            }
        }

        private void OpenSelectionPopup() {
            // Cancelling first stops a running close tween from fighting this one when the buttons
            // are pressed quickly.
            LeanTween.cancel(selectionPopup.gameObject);
            LeanTween.move(selectionPopup, Vector3.zero, 0.3f);
            UIDataContext.SetSelectionPopupState(true);
        }

        public void CloseSelectionPopup() {
            LeanTween.cancel(selectionPopup.gameObject);
            // Moves the popup 180 units down and also drops any pending confirmation, so reopening
            // never shows a stale prompt.
            LeanTween.move(selectionPopup, new Vector3(0, -180, 0), 0.3f);
            UIDataContext.SetSelectionPopupState(false);
            UIDataContext.SetSelectedPopupConfirmation(false);
        }

        private void SellItem() {
            if(selectedEntity != null) {
                ObjectDataVO objectVO = dataProvider.GetObject(selectedEntity.gameObject.id);
                // With confirmation requested nothing is sold yet; ConfirmAction does the sale
                // once the player confirms.
                if(objectVO.requestSellConfirmation) {
                    confirmTrash = false;
                    UIDataContext.SetSelectedPopupConfirmation(true);
                }
                else {
                    // give coins
                    dataProvider.AddSoftCurrency(objectVO.goldValue, true);
                    // spawn fx
                    objectFactory.CreateParticleFX("spawnCoinFromTreasury", selectedEntity.GetPosition());
                    // sound
                    audioService.PlayEffect("sell_tem");
                    // destroy
                    objectFactory.DestroyGameEntity(selectedEntity);
                    // update selected popup
                    PopulateSelectionPopup(null);
                    // check changes in shop availability
                    if(!dataProvider.IsShopEnabled()) {
                        // When the shop reports itself disabled after the coins are added, the UI
                        // is told it is available, along with the configured starting coin amount.
                        UIDataContext.SetShopAvailable(true, dataProvider.GetGameConfig().startCoinAmount);
                    }
                    // objectVO was read before the entity was destroyed, so its type, id and level
                    // are still usable for tracking.
                    EconomyTracker.TrackEarn("gold", "sell", objectVO.goldValue, objectVO.objectType.ToString(), objectVO.id, objectVO.level, -1);
                }
            }
        }

        private void DestroyItem() {
            if(selectedEntity != null) {
                ObjectDataVO objectVO = dataProvider.GetObject(selectedEntity.gameObject.id);
                // Trash shares the sell-confirmation flag; setting confirmTrash to true sends
                // ConfirmAction down its trash branch.
                if(objectVO.requestSellConfirmation) {
                    confirmTrash = true;
                    UIDataContext.SetSelectedPopupConfirmation(true);
                }
                else {
                    // spawn fx
                    objectFactory.CreateParticleFX("itemTrashFX", selectedEntity.GetPosition());
                    // sound
                    audioService.PlayEffect("trash_item");
                    // destroy
                    objectFactory.DestroyGameEntity(selectedEntity);
                    // update selected popup
                    PopulateSelectionPopup(null);
                    EconomyTracker.TrackEarn("NULL", "remove", -1, objectVO.objectType.ToString(), objectVO.id, objectVO.level, -1);
                }
            }
        }

        private void ConfirmAction() {
            ObjectDataVO objectVO = dataProvider.GetObject(selectedEntity.gameObject.id);
            // Coins are given only for a pending sell with positive gold. For example, a confirmed
            // sell of an item with goldValue 0 takes the trash branch, with trash effect and sound
            // and no coins.
            if(!confirmTrash && objectVO.goldValue > 0) {
                // give coins
                dataProvider.AddSoftCurrency(objectVO.goldValue, true);
                // spawn fx
                objectFactory.CreateParticleFX("spawnCoinFromTreasury", selectedEntity.GetPosition());
                // sound
                audioService.PlayEffect("sell_tem");
                // track
                EconomyTracker.TrackEarn("gold", "sell", objectVO.goldValue, objectVO.objectType.ToString(), objectVO.id, objectVO.level, -1);
            }
            else {
                // spawn fx
                objectFactory.CreateParticleFX("itemTrashFX", selectedEntity.GetPosition());
                // sound
                audioService.PlayEffect("trash_item");
                // track
                EconomyTracker.TrackEarn("NULL", "remove", -1, objectVO.objectType.ToString(), objectVO.id, objectVO.level, -1);
            }
            // destroy
            objectFactory.DestroyGameEntity(selectedEntity);
            // update selected popup
            PopulateSelectionPopup(null);
        }

        private void OpenItemInfo() {
            // Closing first also clears any confirmation; selectedEntity is kept, so the lines
            // below still read it.
            CloseSelectionPopup();
            // set selected chain element
            UIDataContext.SetSelectedChainElement(selectedEntity.gameObject.id);
            // When the object is in no chain, the selected discovery chain in the UI keeps its
            // previous value.
            DiscoveryChain chain = IsSelectedObjectPartOfChain();
            if(chain != null) {
                UIDataContext.SetSelectedDiscoveryChain(chain);
            }
            draneDex.ChangeState("discovery_journal_object_details");
        }

        private void PopulateSelectionPopup(Entity entity) {
            // Needs both a gameObject and a grid component. An entity that has them but is not
            // ONGROUND changes nothing except closing the confirmation below.
            if(entity != null && entity.hasGameObject && entity.hasGrid) {
                ObjectDataVO objectData = dataProvider.GetObject(entity.gameObject.id);
                if(objectData.spawnType.Equals(SpawnType.ONGROUND)) {
                    // Hides the previous highlight before a new one replaces it.
                    if(selectedFX != null) {
                        selectedFX.SetActive(false);
                    }
                    selectedEntity = entity;
                    // The highlight is created only when the entity has a grid cell; without one,
                    // selection still goes ahead.
                    if(selectedEntity.hasGrid && selectedEntity.grid.cell != null) {
                        // Converts the cell's row and column to the isometric centre point where
                        // the effect is spawned.
                        Vector2 selectionCoordinates = isoTransform.CartToIsoCenter(selectedEntity.grid.cell.row, selectedEntity.grid.cell.column);
                        selectedFX = objectFactory.CreateParticleFX("selectedObjectFX", selectionCoordinates);
                    }
                    UIDataContext.SetSelectionPopupItemState(true);
                    UIDataContext.SetSelectedPopupInfo(objectData);
                    audioService.PlayEffect("select_item");
                    // Shows the info option only for objects found in a discovery chain; this must
                    // come after selectedEntity is set, because the chain lookup reads it.
                    UIDataContext.instance.SetValue("game.ui.selectionPopup.info", (IsSelectedObjectPartOfChain() != null));
                }
            }
            else {
                // Deselects only when something was selected, so repeated empty taps do not repeat
                // the state change.
                if(selectedEntity != null) {
                    selectedEntity = null;
                    // The deselect sound plays only when a highlight still exists, so deselecting
                    // after a drag or double tap is silent.
                    if(selectedFX != null) {
                        selectedFX.SetActive(false);
                        selectedFX = null;
                        audioService.PlayEffect("deselect_item");
                    }
                    UIDataContext.SetSelectionPopupItemState(false);
                }
            }
            // Runs on every call, so any new tap cancels a pending sell or trash confirmation.
            UIDataContext.SetSelectedPopupConfirmation(false);
        }

        /// <summary>
        /// Returns the first chain whose elementsId list holds the selected object's id, or null.
        /// Requires selectedEntity to be set.
        /// </summary>
        private DiscoveryChain IsSelectedObjectPartOfChain() {
            List<DiscoveryChain> chains = dataProvider.GetData<DiscoveryChainRoot>("discovery_journal_data").root;
            foreach(DiscoveryChain chain in chains) {
                if(chain.elementsId.Contains(selectedEntity.gameObject.id)) {
                    return chain;
                }
            }
            return null;
        }

        #region INPUT_INTERFACES
        /// <summary>
        /// Selecting happens on tap down; a null tapped entity deselects. All handlers here return
        /// false.
        /// </summary>
        public bool TapDown(Vector2 touchPos, Entity tapped) {
            PopulateSelectionPopup(tapped);
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped) {
            return false;
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged) {
            // Dragging hides the highlight but keeps selectedEntity, so popup actions still target
            // it.
            if(selectedFX != null) {
                selectedFX.SetActive(false);
                selectedFX = null;
            }
            return false;
        }

        public bool Drag(Vector2 touchPos, Entity dragged) {
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged) {
            return false;
        }

        public bool DoubleTap(Vector2 touchPos, Entity doubleTapped) {
            // Same as a drag start: the highlight goes, the selection stays.
            if(selectedFX != null) {
                selectedFX.SetActive(false);
                selectedFX = null;
            }
            return false;
        }
        #endregion

        public override void OnRefresh() {
        }

        public override void OnAppear() {
        }

        public override void OnDisappear() {
        }
    }
}
