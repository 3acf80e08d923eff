using System;
using UnityEngine;

/// <summary>
/// Tuning values of the game. The field initializers are the settings.
/// </summary>
[Serializable]
public class GameValues {
	[Serializable]
	public class PlayerStats {
		// Level 1 values; Formula.GetStatValue adds multiplierPerLevel * base for every level above 1.
		public int baseHealth = 50;
		public int baseAttack = 8;
		public int baseMagic = 8;
		public int baseDefence = 10;
		public int baseMana = 20;
		public float healthMultiplierPerLevel = 0.2f;
		public float attackMultiplierPerLevel = 0.15f;
		public float magicMultiplierPerLevel = 0.15f;
		public float defenceMultiplierPerLevel = 0.1f;
		public float equipmentStatMultiplier = 0.25f;
		public int startingGold = 0;
		public int maxLevel = 99;
		// Experience for the next level: baseExpToNextLevel * level ^ expGrowth.
		public int baseExpToNextLevel = 20;
		public float expGrowth = 1.5f;
		// Defence refills by defenceRegenPercent of its maximum every defenceRegenTime seconds, once
		// defenceRegenDelay seconds have passed out of combat.
		public float defenceRegenTime = 1f;
		public float defenceRegenDelay = 3f;
		public float defenceRegenPercent = 0.1f;
	}

	[Serializable]
	public class MewGameConfig {
		public int numberOfLives = 9;
		public float enemyHpMultiplier = 1.5f;
		public float enemyAttackMultiplier = 1.5f;
		public float enemyMagicMultiplier = 1.5f;
		public float goldMultiplier = 1.5f;
		// A naked cat (no equipment) levels up on this share of the usual experience.
		public float nakedCatExpMultiplier = 0.5f;
	}

	[Serializable]
	public class Typography {
		public Color lightBrownTextColor = new Color32(196, 160, 120, 255);
		public Color brownTextColor = new Color32(110, 72, 42, 255);
		public Color goldTextColor = new Color32(255, 200, 40, 255);
		public Color mediumGreenTextColor = new Color32(60, 170, 70, 255);
		public Color redTextColor = new Color32(210, 50, 40, 255);
	}

	[Serializable]
	public class Tints {
		public Color buttonHighlightTint = new Color32(90, 70, 40, 255);
		public Color tabSelectedTint = new Color32(255, 230, 170, 255);
	}

	[Serializable]
	public class Materials {
		// Sprite material whose shader adds the vertex colour, so black means no tint. Missing art:
		// a plain material stands for it.
		public Material enemyBodySpriteMaterial = new Material { name = "SpriteTint" };
	}

	[Serializable]
	public class EnemyOnHitPushback {
		public float force = 0.6f;
		public float duration = 0.15f;
		// Seconds before another hit can push the enemy again.
		public float interval = 0.5f;
	}

	[Serializable]
	public class EnemyOnHitShake {
		public float duration = 0.2f;
		public float strength = 0.1f;
		public int vibrato = 20;
	}

	[Serializable]
	public class Visuals {
		public float monsterDyingFadeDuration = 1f;
		public float bossDyingFadeDuration = 4f;
		public float nonBossDyingFadeDuration = 2f;
		public float moveMarkerScaleTo = 1.25f;
		// Move speed at which the run animation plays at normal speed.
		public float referenceMoveSpeed = 3f;
		// Radius of the enemy tell circle sprite at scale 1.
		public float tellCircleRadius = 0.5f;
		// Sorting order steps per world unit of height.
		public float sortingOrdersPerUnit = 10f;
		public EnemyOnHitPushback enemyOnHitPushback = new EnemyOnHitPushback();
		public EnemyOnHitShake enemyOnHitShake = new EnemyOnHitShake();
	}

	[Serializable]
	public class PanelSystem {
		public float messagePanelShowTime = 0.3f;
		public float messagePanelHideTime = 0.2f;
	}

	[Serializable]
	public class ChestConfig {
		// KitCat shop prices, in gold.
		public int regularChestCost = 100;
		public int goldChestCost = 500;
		public int invisibleChestCost = 250;
	}

	public PlayerStats playerStats = new PlayerStats();
	public MewGameConfig mewGameConfig = new MewGameConfig();
	public Typography typography = new Typography();
	public Tints tints = new Tints();
	public Materials materials = new Materials();
	public Visuals visuals = new Visuals();
	public PanelSystem panelSystem = new PanelSystem();
	public ChestConfig chestConfig = new ChestConfig();
}
