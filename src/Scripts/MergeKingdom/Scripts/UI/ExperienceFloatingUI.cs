/*
 * Animates an experience reward that appears at a position and flies into a UI element. Display
 * sets the duration, parent, amount text and position, then Animate picks one of two sequences
 * from a DataProvider flag. The first pops and fades the object in, then moves it to the player
 * level bar and deactivates it. The second shows a start effect, spawns pieces and hands the
 * flight to ObjectUITweenController; on arrival it destroys the pieces, shows an end effect, then
 * deactivates. Awake must run before Display, which uses rect, canvasGroup and dataProvider.
 */
using System.Collections.Generic;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using TMPro;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class ExperienceFloatingUI : MonoBehaviour
    {
        [SerializeField] public string targetPanelId;
        [SerializeField] public string targetPanelViewComponentId;
        [SerializeField] public GameObject startVFX;
        [SerializeField] public float startVFXTime;
        [SerializeField] public GameObject endVFX;
        [SerializeField] public float endVFXTime;
        [SerializeField] public TextMeshProUGUI amountText;
        [SerializeField] public GameObject piecePrefab;
        [SerializeField] public GameObject defaultVariantContainer;

        /// <summary>
        /// Pieces created by SpawnPieces, owned here until DestroyPieces destroys them and empties
        /// the list.
        /// </summary>
        private List<GameObject> spawnedPieces = new List<GameObject>();
        private RectTransform rect;
        private CanvasGroup canvasGroup;
        private float animationTime;
        public float verticalBounceDistance;
        public float horizontalBounceDistance;

        private int amount;
        private DataProvider dataProvider;

        private void Awake()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            rect = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Display(Vector2 anchoredPosition, GameObject parent, int amount, float animationTime = -1)
        {
            // Any non-positive value, including the default -1, falls back to 1.4 seconds.
            this.animationTime = animationTime > 0 ? animationTime : 1.4f;
            // worldPositionStays false keeps local layout values, so the anchoredPosition set
            // below is relative to the new parent.
            transform.SetParent(parent.transform, false);

            this.amount = amount;
            amountText.text = amount.ToString();
            rect.anchoredPosition = anchoredPosition;
            Animate();
        }

        private void Animate()
        {
            // A true flag selects the amount-text sequence, and false selects the piece-and-VFX
            // sequence.
            if (dataProvider.GetIsPre_1_29_0_ExperienceFloatingUISystem()) FirstVariantSequence();
            else SecondVariantSequence();
        }

        //  AMOUNT-TEXT-VARIANT
        private void FirstVariantSequence()
        {
            // Clears tweens left on this object from an earlier use before it is reset to zero
            // scale and alpha.
            LeanTween.cancel(gameObject);
            defaultVariantContainer.SetActive(true);
            amountText.gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            canvasGroup.alpha = 0;
            LeanTween.value(0, 1, 0.4f).setOnUpdate(value => { canvasGroup.alpha = value; });
            // The duration is split 30/70 between the pop and the flight; with 1.4 seconds that is
            // 0.42 s of scaling, then 0.98 s of movement. The fade always takes 0.4 s.
            LeanTween.scale(gameObject, Vector3.one, animationTime * 0.3f).setEase(LeanTweenType.easeOutBack)
                .setOnComplete(() =>
                {
                    DraneDex gui = ServiceLocator.Instance.GetService<DraneDex>();
                    DraneDexPanelView panel = gui.GetPanelView("top_bar");
                    RectTransform levelBar = panel.GetView<DraneDexRectView>("player_level_bar").rectTransform;
                    // Converts the bar's rect centre to a world point, because LeanTween.move on a
                    // GameObject targets world position.
                    Vector3 levelBarCenter = levelBar.TransformPoint(levelBar.rect.center);
                    LeanTween.move(gameObject, levelBarCenter, animationTime * 0.7f)
                        .setEase(LeanTweenType.easeInQuint)
                        .setOnComplete(() => { gameObject.SetActive(false); });
                });
        }

        private void SpawnPieces()
        {
            // The loop runs while i < pieceAmount, so fractions round up: amount 250 gives 2.5,
            // which yields 3 pieces, 50 gives 1, and 5000 is capped at 15.
            float pieceAmount = Mathf.Clamp(amount / 100.0f, 1, 15);
            for (int i = 0; i < pieceAmount; i++)
            {
                GameObject piece = Instantiate(piecePrefab);
                // Parented with zero local position, so each piece starts at the centre and
                // travels with this object.
                piece.transform.SetParent(transform, false);
                piece.transform.localPosition = Vector3.zero;
                spawnedPieces.Add(piece);
            }
        }

        private void DestroyPieces()
        {
            foreach (var piece in spawnedPieces)
            {
                // Cancels any tweens on a piece before destroying it.
                LeanTween.cancel(piece);
                Destroy(piece);
            }

            spawnedPieces.Clear();
        }

        //  FEEDBACK-VARIANT
        private void SecondVariantSequence()
        {
            // The delays summed and passed to the nested DelayedCalls below are all zero, and the
            // flight lasts the whole animationTime.
            float verticalDelayTime = 0;
            float horizontalDelayTime = 0;
            float delayTime = 0;
            float moveToUI = animationTime;

            startVFX.gameObject.SetActive(true);
            MergeKingdomUtils.DelayedCall(startVFXTime, () => { startVFX.gameObject.SetActive(false); }, false);
            SpawnPieces();
            MergeKingdomUtils.DelayedCall(verticalDelayTime + horizontalDelayTime, () =>
            {
                MergeKingdomUtils.DelayedCall(delayTime, () =>
                {
                    DraneDex gui = ServiceLocator.Instance.GetService<DraneDex>();
                    // The target is resolved when the flight starts, from the inspector-set panel
                    // and view ids.
                    DraneDexPanelView panel = gui.GetPanelView(targetPanelId);
                    RectTransform targetTransform =
                        panel.GetView<DraneDexRectView>(targetPanelViewComponentId).rectTransform;

                    ObjectUITweenController.instance.MoveToUI(transform.transform, targetTransform, string.Empty, 10,
                        0, moveToUI, MovementType.Bezier, () =>
                        {
                            DestroyPieces();
                            // On arrival, endVFX stays visible for endVFXTime before it and this
                            // object are switched off.
                            endVFX.gameObject.SetActive(true);
                            MergeKingdomUtils.DelayedCall(endVFXTime, () =>
                            {
                                endVFX.gameObject.SetActive(false);
                                gameObject.SetActive(false);
                                LeanTween.cancel(gameObject);
                            }, false);
                        });
                }, false);
            }, false);
        }
    }
}
