/*
 * Models an expedition item read from JSON, whose parameter and modifier lists are paired into a
 * name-to-value lookup right after deserialization. Listeners subscribe to OnItemActivatedEvent,
 * and ExecuteEvent raises it with the item id, the given hero and the controller attached after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Controllers.Battle.ExpeditionItems;
using BrataRen.MergeKingdom.Battle;
using Newtonsoft.Json;

namespace BrataRen.MergeKingdom.Data
{
    public class ExpeditionItem
    {
        public string id;
        public string uiText = string.Empty;
        public List<string> validEffectorTargets;
        public List<string> parameter;
        public List<float> modifier;
        public string itemType;

        public event OnItemActivatedDelegate OnItemActivatedEvent;

        public delegate void OnItemActivatedDelegate(string expeditionItemId
            , HeroController heroController
            , BattleExpeditionItemController itemController
        );

        [JsonIgnore] public BattleExpeditionItemController itemController;
        [JsonIgnore] public Dictionary<string, float> valueLookUp;

        [System.Runtime.Serialization.OnDeserialized]
        public void Init(System.Runtime.Serialization.StreamingContext context)
        {
            // Zip stops at the shorter list, so extra names or values are dropped; parameters [a,
            // b] with modifiers [2] give {a: 2}. A repeated parameter name makes ToDictionary
            // throw.
            valueLookUp = parameter.Zip(modifier, (k, v) => new { k, v }).ToDictionary(x => x.k, x => x.v);
        }

        public void ExecuteEvent(HeroController heroController)
        {
            OnItemActivatedEvent?.Invoke(id, heroController, itemController);
        }
    }

    [Serializable]
    public class ExpeditionItemRoot
    {
        public List<ExpeditionItem> root;
    }
}
