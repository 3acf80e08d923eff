/// <summary>
/// Data that does not change while the game runs.
/// </summary>
public class StaticGameData {
	public GameValues values = new GameValues();
}
