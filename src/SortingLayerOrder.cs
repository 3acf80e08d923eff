// Orders below zero draw behind every character, whose orders come from Formula.GetSortingOrder
// and are never negative on the world map.
public static class SortingLayerOrder {
	public const int EnemyTell = -20;
	public const int SkillRange = -10;
}
