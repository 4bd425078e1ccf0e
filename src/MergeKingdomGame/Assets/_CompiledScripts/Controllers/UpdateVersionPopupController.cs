/*
 * Wires the "update_version" panel's "close" button to open the app's store page through
 * Application.OpenURL. ServerVersion only holds a version string.
 */
using UnityEngine;
using Entitas;

using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ServerVersion
    {
        public string version;
    }

    public class UpdateVersionPopupController
    {
        private DraneDex draneDex;

        public UpdateVersionPopupController()
        {
            draneDex = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView popup = draneDex.GetPanelView("update_version");
            // The constructor looks up the panel directly, so it must be registered in DraneDex
            // when the controller is created.
            popup.GetView<DraneDexButtonView>("close").AddListener(RedirectTheStore);
        }
        private void OpenUpdatePanel(){
            draneDex.OpenPanelView("update_version", false);
        }
        
        private void RedirectTheStore()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.brataren.london.mergekingdom");
        }
    }
}
