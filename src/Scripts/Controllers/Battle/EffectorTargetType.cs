namespace BrataRen.MergeKingdom.Data {
    public enum EffectorTargetType {
        SELF,
        TARGET_ENEMY,
        ALL_ALLY,
        ALL_ENEMIES,
        ALLY_LOW_HP,
        ENEMY_LOW_HP
    }
}
