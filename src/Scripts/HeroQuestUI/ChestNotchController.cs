/*
 * Shows a chest marker as closed or open by activating one of two objects and hiding the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public class ChestNotchController : MonoBehaviour
    {
        public Image closedState;
        public GameObject openState;

        public ChestStates state = ChestStates.CLOSED;
        
        /// <summary>
        /// Only the visuals change here; the public state field keeps its value, and any value
        /// other than CLOSED or OPEN leaves both objects untouched.
        /// </summary>
        public void SetState(ChestStates state)
        {
            switch (state)
            {
                case ChestStates.CLOSED:
                    closedState.gameObject.SetActive(true);
                    openState.gameObject.SetActive(false);
                    break;

                case ChestStates.OPEN:
                    closedState.gameObject.SetActive(false);
                    openState.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
