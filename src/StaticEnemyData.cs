using System;
using UnityEngine;

/// <summary>
/// Static definition of one kind of enemy, keyed by enemyId (EnemySpawner.enemyId). Stats at a
/// level come from Formula.GetStatValue(base, multiplierPerLevel, level). The behaviours are the
/// ids of the AI behaviours it runs far from (LowLOD) and near (HighLOD) the player; skills are
/// skill ids.
/// </summary>
[Serializable]
public class StaticEnemyData
{
	public string enemyId;
	public GameObject enemyPrefab;

	public int baseHealth;
	public int baseDefence;
	public int baseAttack;
	public int baseMagic;
	public float healthMultiplierPerLevel;
	public float defenceMultiplierPerLevel;
	public float attackMultiplierPerLevel;
	public float magicMultiplierPerLevel;

	public int basePhysicalResistance;
	public int baseMagicalResistance;
	public float baseAttackSpeed;
	public int increasedAttackSpeed;
	public float baseAttackTime;
	public float moveSpeed;

	public string[] skills = new string[0];
	public string behaviourLowLOD;
	public string behaviourHighLOD;
}
