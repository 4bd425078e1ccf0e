/*
 * Sums hero power across every hero entity on the board and shows the total on the top-bar HUD
 * whenever that panel appears or refreshes. Each hero's power comes from DataProvider, using its
 * object type, experience, promotion level, star level and gear ids.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Logger;

namespace BrataRen.MergeKingdom.Controllers
{
    public class TotalPowerIndicatorHUDController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private WorldController worldController;

        public TotalPowerIndicatorHUDController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            DraneDexPanelView topView = draneDex.GetPanelView("top_bar");
            
            topView.AssignController(this);
        }

        public override void OnRefresh()
        {
            RefreshTotalPower();
        }

        public override void OnAppear()
        {
            RefreshTotalPower();
        }

        public override void OnDisappear()
        {

        }

        
        public void RefreshTotalPower()
        {
            int totalPower = 0;
            // Uses the same entity filter as the team-selection lists, so the total covers every
            // hero, whether on the team or not.
            Entity[] objectEntities = Pools.sharedInstance.game.GetEntities(
                        Matcher.AllOf(GameMatcher.View, GameMatcher.GameObject, GameMatcher.GearHolder, GameMatcher.HeroLevel));
            foreach (var entity in objectEntities)
            {
                // A hero inside a hut is looked up by the hut's harvester id; otherwise it is
                // looked up by its own game object id.
                string objectId = entity.hasHut ? entity.hut.harvestersId : entity.gameObject.id;
                ObjectDataVO objectData = dataProvider.GetObject(objectId);
                int heroPower = dataProvider.GetHeroPower(objectData.objectType,
                    entity.heroLevel.experience, entity.heroLevel.promotionLevel,
                    entity.heroLevel.starLevel, entity.gearHolder.GetAllGearsId());
                totalPower += heroPower ;
            }
            UIDataContext.instance.SetValue("game.ui.heroPower.HUD.value", totalPower);
        }
    }
}
