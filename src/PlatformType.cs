/// <summary>
/// One value per target platform: PC, Switch or PS4.
/// </summary>
public enum PlatformType {
	PC,
	Switch,
	PS4,
}
