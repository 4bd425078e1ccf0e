/*
 * Switches a Unity Button between named visual states, each listing child objects to show, objects
 * to hide and whether the button is interactable. On Awake, the binding records which descendants
 * are currently active, stores this as an extra state named default, and appends it to
 * buttonStates before the base setup runs. Each non-empty value first restores that recorded
 * default and then applies the state with the matching id. This means objects changed by an
 * earlier state are reset. ButtonToggleBinding maps a bool straight onto interactable.
 */
using BrataRen.MergeKingdom;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    [System.Serializable]
    public class State
    {
        public string              stateId;
        public bool                isInteractable;

        public System.Collections.Generic.List<GameObject> enabledState  = new System.Collections.Generic.List<GameObject>();
        public System.Collections.Generic.List<GameObject> disabledState = new System.Collections.Generic.List<GameObject>();
    }

    public class ButtonStateBinding : ComponentBinding<Button, string>
    {
        public System.Collections.Generic.List<State> buttonStates;
        private State defaultState;

        public string lastStateId    = string.Empty;
        public string currentStateId = string.Empty;

        protected override void Awake()
        {
            defaultState           = new State();
            defaultState.stateId   = "default";
            // Passing true includes inactive children; the result also holds this object's own
            // Transform, which is skipped below.
            Transform[] components = GetComponentsInChildren<Transform>(true);
            foreach (Transform component in components)
            {
                if (component == transform)
                    continue;

                if (!component.gameObject.activeSelf)
                {
                    defaultState.disabledState.Add(component.gameObject);
                }
                else
                {
                    defaultState.enabledState.Add(component.gameObject);
                }
            }

            // Appended after the inspector-set states, so Find returns an earlier entry if one
            // also uses the id default.
            buttonStates.Add(defaultState);

            base.Awake();
        }

        protected override void OnValueChanged(string value)
        {
            // Null or empty values change nothing, leaving the previous state shown.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            SetState("default");
            SetState(value);
        }

        private void SetActiveObjects(System.Collections.Generic.List<GameObject> targets, bool active)
        {
            foreach (GameObject target in targets)
            {
                target.SetActive(active);
            }
        }

        private void SetState(string stateId)
        {
            // Recorded even when no state has this id; after OnValueChanged it holds the requested
            // id.
            lastStateId        = stateId;
            State buttonState  = GetStateData(stateId);
            // An unknown id leaves objects and interactable as the default state set them.
            if(buttonState != null)
            {
                SetActiveObjects(buttonState.enabledState , true);
                SetActiveObjects(buttonState.disabledState, false);
                component.interactable     = buttonState.isInteractable;
            }
        }

        private State GetStateData(string stateId)
        {
            return buttonStates.Find(o => o.stateId == stateId);
        }
    }

    public class ButtonToggleBinding : ComponentBinding<Button, bool>
    {
        protected override void OnValueChanged(bool enable)
        {
            component.interactable = enable;
        }
    }
}
