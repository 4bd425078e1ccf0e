/*
 * Sets up a reserve hero card: it lights star icons up to the hero's level and shows the frame for
 * the side the hero fights on.
 */
using BrataRen.MergeKingdom.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI
{
    public class ReserveHeroCardController : MonoBehaviour
    {
        public long uniqueId = -1;
        public Image reserveHeroCardImage;
        public GameObject[] stars;
        public GameObject playerFrame;
        public GameObject enemyFrame;

        public void SetStarLevelForHero(int starLevel)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                // For example, starLevel 2 with five icons shows the first two; a value above the
                // icon count shows all of them.
                stars[i].SetActive(i < starLevel);
            }
        }

        public void SetBattleSide(BattleSide side)
        {
            playerFrame.SetActive(side == BattleSide.PLAYER);
            enemyFrame.SetActive(side == BattleSide.ENEMY);
        }
    }
}
