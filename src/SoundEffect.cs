// Sound group ids played through AudioManager.
public static class SoundEffect {
	/// <summary>
	/// The constant names do not always follow the ids: InteractChestTrigger holds
	/// sfx_interact_chest and InteractGeneral holds sfx_interact.
	/// </summary>
	public const string ButtonPress = "sfx_button_press";
	public const string ButtonNavigate = "sfx_button_navigate";
	public const string ButtonSelect = "sfx_button_select";
	public const string CatnapHeal = "sfx_catnap_heal";
	public const string DragonDeath = "sfx_dragon_death";
	public const string EnemyDeath = "sfx_enemy_death";
	public const string InteractChestTrigger = "sfx_interact_chest";
	public const string InteractGeneral = "sfx_interact";
	public const string Teleport = "sfx_teleport";
}
