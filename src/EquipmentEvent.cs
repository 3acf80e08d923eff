/// <summary>
/// EquipmentManager publishes Equipped and Unequipped, and updates the player's stats on Upgraded.
/// </summary>
public class EquipmentEvent {
	public enum EventType {
		Obtained,
		Upgraded,
		Equipped,
		Unequipped,
	}

	public EventType type;
	public Equipment equipment;
}
