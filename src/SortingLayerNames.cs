/// <summary>
/// Names of three Unity sorting layers, each referred to by a string.
/// </summary>
public static class SortingLayerNames {
	public const string Roads = "Roads";
	public const string WorldAssets = "WorldAssets";
	public const string VFX = "VFX";
}
