// Read by name from the <type> elements of Resources/Database/Scenes.
public enum SceneType {
	None,
	Overworld,
	Subscene,
	Cave,
	IceCave,
	Dungeon,
	Cutscene,
	Loader,
	Menu,
	KitCat,
	Temple,
	MewGameEnd,
}
