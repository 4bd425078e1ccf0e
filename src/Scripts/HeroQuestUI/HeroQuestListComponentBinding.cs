/*
 * Declares a hero quest list binding with no members of its own, so it behaves as
 * ListComponentBinding under a separate type.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.DataBinding;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services;
using TMPro;
using Context = BrataRen.MergeKingdom.UI.Context;
using BrataRen.MergeKingdom.UI;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.Battle;
using BrataRen.Framework.Services.GameBackend;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public class HeroQuestListComponentBinding : ListComponentBinding
    {
    
    }
}
