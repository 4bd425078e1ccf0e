namespace BrataRen.MergeKingdom.Rendering
{
	public enum HighlightType
	{
		None,
		Heal,
		InvalidDrag,
		Merging,
		Obstacle
	}
}
