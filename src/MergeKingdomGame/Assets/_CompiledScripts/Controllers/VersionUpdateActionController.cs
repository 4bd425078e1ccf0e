/*
 * Replays stored actions: Initialize fetches DataProvider and ObjectFactory from the service
 * locator, then ExecuteStoredActions passes each stored ActionData, in list order, to the
 * ActionController given at construction. Initialize must run before ExecuteStoredActions.
 */
using System.Collections.Generic;

using Entitas;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Controllers
{
    public class VersionUpdateActionController : IInitializeSystem
    {
        DataProvider dataProvider;

        ObjectFactory objectFactory;
        ActionController actionController;

        public VersionUpdateActionController(ActionController actionController)
        {
            this.actionController = actionController;
        }

        public void Initialize()
        {
            dataProvider = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<ObjectFactory>();
        }

        public void ExecuteStoredActions()
        {
            List<ActionData> actionDatas = dataProvider.GetStoredActionData();
            foreach (ActionData actionData in actionDatas)
            {
                actionController.HandleAction(actionData);
            }

            // Clearing happens only after every action is handled, so if HandleAction throws, the
            // clear is skipped and the stored list stays for a later call.
            dataProvider.ClearStoredActionData();
        }
    }
}
