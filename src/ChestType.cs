public enum ChestType {
	Regular,
	Gold,
	Invisible,
}
