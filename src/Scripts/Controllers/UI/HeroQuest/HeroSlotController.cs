/*
 * Holds the widgets of one hero slot and switches them between an empty look and an occupied look,
 * with a selection frame and an affinity icon. isSelected is the only state. Every write through
 * IsSelected or OnClicked refreshes the frame, and Update re-applies it every frame. An empty
 * HeroSlotController behaviour is declared alongside it.
 */
using BrataRen.Framework.DataBinding.Core;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    /**
     * A simple container to hold data for a single hero in HeroSlot
     */
    public class HeroSlotContainer : MonoBehaviour
    {
        /// <summary>
        /// Position of this slot within its quest item; the quest panel stores it as its selected
        /// slot.
        /// </summary>
        public int slotNum;
        public string heroOccupantId;

        public Button button;
        public Image heroInSlot;
        public Image selectedFrame;
        public Image affinityImage;

        public TextMeshProUGUI powerText;

        public GameObject activeStateRoot;
        public GameObject emptyStateRoot;

        private bool isSelected = false;
        /// <summary>
        /// Image path that LoadSlotAffinityImage shows.
        /// </summary>
        public string slotAffinityImage
        {
            get; set;
        }

        /// <summary>
        /// Every slot starts in the empty look.
        /// </summary>
        private void Awake()
        {
            this.SetEmptyState();
        }

        /// <summary>
        /// Toggles rather than sets, so calling it twice restores the previous state.
        /// </summary>
        public void OnClicked()
        {
            this.isSelected = !this.isSelected;
            this.UpdateState();
        }

        public bool IsSelected
        {
            set
            {
                this.isSelected = value;
                this.UpdateState();
            }
            get
            {
                return this.isSelected;
            }
        }

        private void SetEmptyState()
        {
            this.heroInSlot.gameObject.SetActive(false);
            this.emptyStateRoot.SetActive(true);
            this.activeStateRoot.SetActive(false);
        }

        private void UpdateState()
        {
            this.selectedFrame.gameObject.SetActive(this.isSelected);
        }

        /// <summary>
        /// Looks up the sprite in the atlas by bind path and shows the occupied look.
        /// </summary>
        public void LoadImage(string path)
        {
            this.heroInSlot.sprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(path);
            this.heroInSlot.gameObject.SetActive(true);
            this.emptyStateRoot.SetActive(false);
            this.activeStateRoot.SetActive(true);
        }

        public void ClearImage()
        {
            this.heroInSlot.gameObject.SetActive(false);
            this.emptyStateRoot.SetActive(true);
            this.activeStateRoot.SetActive(false);
        }

        public void SetPowerText(string text)
        {
            this.powerText.text = text;
        }

        /// <summary>
        /// A null or empty path hides the icon instead of loading one.
        /// </summary>
        public void LoadAffinityImage(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                this.affinityImage.sprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(path);
                this.affinityImage.gameObject.SetActive(true);
            }
            else
            {
                this.ClearAffinityImage();
            }
        }

        /// <summary>
        /// Unlike LoadAffinityImage, an empty slotAffinityImage leaves the icon as it is.
        /// </summary>
        public void LoadSlotAffinityImage()
        {
            if (!string.IsNullOrEmpty(this.slotAffinityImage))
            {
                this.affinityImage.sprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(this.slotAffinityImage);
                this.affinityImage.gameObject.SetActive(true);
            }
        }

        public void ClearAffinityImage()
        {
            this.affinityImage.gameObject.SetActive(false);
        }

        private void Update()
        {
            this.selectedFrame.gameObject.SetActive(this.isSelected);
        }
    }
}

public class HeroSlotController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
