/*
 * Base for UI elements anchored to world objects. Attach records an id, an anchor and a target.
 * The element then follows the target's position plus offset on every LateUpdate until Detach
 * clears them and hides it, either directly or after a delay.
 */
using System.Collections;
using UnityEngine;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class ContextUI : MonoBehaviour
    {
        public Vector3 offset;

        public string id { get; private set; }
        public Transform anchor { get; private set; }

        private Transform target;

        public void Attach(string id, Transform anchor, Transform target)
        {
            // Cancels any pending delayed detach, so a reused element is not hidden by an earlier
            // request.
            StopAllCoroutines();
            this.id = id;
            this.anchor = anchor;
            this.target = target;
            FollowTarget();
        }

        public void Detach()
        {
            StopAllCoroutines();
            anchor = null;
            target = null;
            gameObject.SetActive(false);
        }

        public void DisableAfter(float seconds)
        {
            StartCoroutine(DisableAfterRoutine(seconds));
        }

        private IEnumerator DisableAfterRoutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Detach();
        }

        /// <summary>
        /// LateUpdate runs after targets have moved in Update, so the element does not lag a frame
        /// behind.
        /// </summary>
        private void LateUpdate()
        {
            FollowTarget();
        }

        private void FollowTarget()
        {
            if (target != null)
            {
                transform.position = target.position + offset;
            }
        }
    }
}
