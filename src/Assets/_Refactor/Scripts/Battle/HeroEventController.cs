/*
 * Component on the hero's view object whose public methods forward events to the HeroController
 * that LoadCombatantPrefab assigns, so events raised on the view reach the battle logic.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle
{
    public class HeroEventController : MonoBehaviour
    {
        public HeroController HeroController { get; set;  }

        public void OnExecutionEvent()
        {
            HeroController.OnExecutionEvent();
        }

        public void OnBaseAttackTargetEffect()
        {
            HeroController.OnBaseAttackTargetEffect();
        }
    
        public void OnTargetEffect()
        {
            HeroController.OnTargetEffect();
        }
        
        public void OnHeroDead()
        {
            HeroController.OnHeroDiedAnimEvent();
        }
        /// <summary>
        /// The skill type decides in OnSkillEndEvent whether a running special skill ends.
        /// </summary>
        public void OnSkillEndEvent(Data.SkillType type)
        {
            HeroController.OnSkillEndEvent(type);
        }
    }
}
