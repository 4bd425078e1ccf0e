/*
 * IGramView that caches its Toggle in Init. RequireComponent makes Unity add a Toggle whenever
 * this component is added, so the lookup finds one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.GUI
{
    [RequireComponent(typeof(Toggle))]
    public class DraneDexToggleView : MonoBehaviour, IGramView
    {
        public string id;
        public Toggle toggle { get; private set; }

        public void Init()
        {
            toggle = GetComponent<Toggle>();
        }

        public string GetId()
        {
            return id;
        }
    }
}
