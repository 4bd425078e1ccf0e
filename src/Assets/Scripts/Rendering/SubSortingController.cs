/*
 * Holds a chest's glow and lid at sorting orders base + 1 and base + 2.
 */
using UnityEngine;

public class SubSortingController:MonoBehaviour
{
    public SpriteRenderer chestBase;
    public SpriteRenderer chestLid;
    public ParticleSystem glow;

    void Awake()
    {
        chestLid.sortingOrder = chestBase.sortingOrder + 2;
        glow.GetComponent<Renderer>().sortingOrder = chestBase.sortingOrder + 1;
    }


    void LateUpdate()
    {
        // Detects a changed base order through the lid's offset and reapplies both orders after
        // the frame's updates.
        if (chestLid.sortingOrder != chestBase.sortingOrder + 2)
        {
            glow.GetComponent<Renderer>().sortingOrder = chestBase.sortingOrder + 1;
            chestLid.sortingOrder = chestBase.sortingOrder + 2;
        }
    }

}
