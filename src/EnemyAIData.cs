/// <summary>
/// State the enemy AI keeps between frames. currentBehaviour is the id of the behaviour it runs
/// (StaticEnemyData.behaviourLowLOD or behaviourHighLOD).
/// </summary>
public class EnemyAIData
{
	public string currentBehaviour;
	public float attackTimeElapsed;
	public float wanderTime;
	public float wanderTimeMin;
	public float wanderTimeMax;
	public float wanderTimeElapsed;
	public float[] castTimers;
	public bool hasSensedPlayer;
}
