/*
 * Gives a Button a string id. Init must run before button or AddListener is used, because it
 * caches the Button that RequireComponent keeps on the object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.Framework.GUI
{
    [RequireComponent(typeof(Button))]
    public class DraneDexButtonView : MonoBehaviour, IGramView
    {
        public string id;
        public Button button { get; private set; }

        public void Init()
        {
            button = GetComponent<Button>();
        }

        public string GetId()
        {
            return id;
        }

        public void AddListener(UnityAction callback)
        {
            button.onClick.AddListener(callback);
        }
    }
}
