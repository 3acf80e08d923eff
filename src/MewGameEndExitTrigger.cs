/// <summary>
/// The exit of the bonus game's end scene; pressing its button ends the scene
/// (WorldMapHUD publishes MewGameEvent ExitEndScene).
/// </summary>
public class MewGameEndExitTrigger : GameTrigger
{
}
