/*
 * Restarts the animName state from normalized time 0 on the object's Animator every time the
 * object is enabled.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom
{
    public class ResetAnimatorAnim : MonoBehaviour
    {
        public string animName;
        private Animator animator;

        void Start()
        {
            
        }

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            animator.Play(animName, -1,0);
        }
    }
}
