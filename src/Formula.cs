using UnityEngine;

/// <summary>
/// Game formulas. Tuning values come from Game.instance.staticGameData.values.
/// </summary>
public static class Formula {
	static GameValues values {
		get { return Game.instance.staticGameData.values; }
	}

	/// <summary>
	/// A stat at a level: the level 1 value grows by multiplierPerLevel times itself per level,
	/// e.g. base 50, multiplier 0.2: level 1 gives 50, level 3 gives 70. Zero stays zero.
	/// </summary>
	public static int GetStatValue(int baseValue, float multiplierPerLevel, int level) {
		return Mathf.RoundToInt(baseValue * (1f + multiplierPerLevel * (level - 1)));
	}

	/// <summary>
	/// Experience needed to go from this level to the next.
	/// </summary>
	public static int ExpToNextLevel(int level) {
		var stats = values.playerStats;
		return Mathf.RoundToInt(stats.baseExpToNextLevel * Mathf.Pow(Mathf.Max(level, 1), stats.expGrowth));
	}

	/// <summary>
	/// Experience to the next level in a mew game played as a naked cat.
	/// </summary>
	public static int MewExpToNextLevel(int level) {
		return Mathf.Max(1, Mathf.RoundToInt(ExpToNextLevel(level) * values.mewGameConfig.nakedCatExpMultiplier));
	}

	/// <summary>
	/// Defence restored per regeneration tick: a share of the maximum, at least 1.
	/// </summary>
	public static int GetDefenceRegenRate(int maxDefence) {
		return Mathf.Max(1, Mathf.CeilToInt(maxDefence * values.playerStats.defenceRegenPercent));
	}

	/// <summary>
	/// Lower on screen draws in front: world y 0 gives 0, y -10 gives 100 at 10 orders per unit.
	/// </summary>
	public static int GetSortingOrder(float y) {
		return Mathf.RoundToInt(-y * values.visuals.sortingOrdersPerUnit);
	}

	public static void SortRenderers(SpriteRenderer[] renderers, Vector3 position, int offset) {
		int order = GetSortingOrder(position.y) + offset;
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].sortingOrder = order;
		}
	}

	/// <summary>
	/// Gives the renderers the shared sprite material, on which a black colour means no tint.
	/// </summary>
	public static void UpdateRendererMaterial(ref SpriteRenderer[] renderers) {
		Material material = values.materials.enemyBodySpriteMaterial;
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].sharedMaterial = material;
		}
	}

	/// <summary>
	/// Scale that makes the tell circle cover an attack of this radius.
	/// </summary>
	public static float GetTellCircleScaleFactor(float attackRadius) {
		return attackRadius / values.visuals.tellCircleRadius;
	}

	/// <summary>
	/// Animation speed of attacks: the base attack speed raised by increasedAttackSpeed percent.
	/// </summary>
	public static float GetAttackSpeedMultiplier(CombatData combat) {
		return combat.baseAttackSpeed.Value * (1f + combat.increasedAttackSpeed.Value / 100f);
	}

	/// <summary>
	/// Animation speed of running, relative to the reference move speed.
	/// </summary>
	public static float GetMoveSpeedMultiplier(FloatStat moveSpeed) {
		return moveSpeed.Value / values.visuals.referenceMoveSpeed;
	}
}
