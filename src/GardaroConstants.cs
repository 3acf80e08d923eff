// Scene names; each is listed in Resources/Database/Scenes.
public static class GardaroConstants {
	public const string MainWorldMap = "WorldMap";
	public const string MewGameEnd = "Subscene_MewGameEnd";
}
