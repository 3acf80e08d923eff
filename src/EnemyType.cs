// Prefixes: Cat and Dragon of StaticEnemyData.enemyPrefab names, NonBossDragonId of enemy ids.
public static class EnemyType {
	public const string Cat = "Cat";
	public const string Dragon = "Dragon";
	public const string NonBossDragonId = "dragon_minion";
}
