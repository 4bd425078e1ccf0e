/*
 * A world-space UI element that follows an entity and shows its stone icon with an
 * amount-over-maximum fill bar and label.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.DataBinding.Core;
using TMPro;

public class HACK_HerosStoneHUD : MonoBehaviour
{
    public UnityEngine.UI.Image fillBar;
    public UnityEngine.UI.Image iconImage;
    public TextMeshProUGUI amountText;
    public Entitas.Entity entity;
    public string stoneId;

    public void SetFillAmount(int amount, int maxAmount)
    {
        // Example: 3 of 5 sets the fill to 0.6 and the label to "3/5".
        fillBar.fillAmount = (float)amount / (float)maxAmount;
        amountText.text = string.Format("{0}/{1}", amount, maxAmount);
    }

    public void SetImage(string iconPath)
    {
        iconImage.sprite = BrataRenAtlasManager.GetSpriteWithImageBindPath(iconPath);
    }

    void Update()
    {
        // Follows the entity's position every frame, but only while the entity still has a view.
        if (entity != null)
        {
            if (entity.hasView)
            {
                transform.position = entity.GetPosition();
            }
            
        }
        
    }
}
