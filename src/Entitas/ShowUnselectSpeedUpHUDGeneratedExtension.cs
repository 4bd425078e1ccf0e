/*
 * Exposes the ShowUnselectSpeedUpHUD flag component as a boolean property on Entity.
 */
namespace Entitas {

    public partial class Entity {

        /// <summary>
        /// One static instance is shared by every flagged entity, since only the presence of the
        /// component matters.
        /// </summary>
        static readonly BrataRen.MergeKingdom.Components.ShowUnselectSpeedUpHUD showUnselectSpeedUpHUDComponent = new BrataRen.MergeKingdom.Components.ShowUnselectSpeedUpHUD();

        public bool isShowUnselectSpeedUpHUD {
            get { return HasComponent(GameComponentIds.ShowUnselectSpeedUpHUD); }
            set {
                // The setter acts only when the value changes, so repeated sets never add or
                // remove twice.
                if (value != isShowUnselectSpeedUpHUD) {
                    if (value) {
                        AddComponent(GameComponentIds.ShowUnselectSpeedUpHUD, showUnselectSpeedUpHUDComponent);
                    } else {
                        RemoveComponent(GameComponentIds.ShowUnselectSpeedUpHUD);
                    }
                }
            }
        }
    }
}
