using UnityEngine;

/// <summary>
/// Scene settings (on the object tagged "SceneSettings"): the scene's triggers, quest objects,
/// collectible and enemy spawners. Tells QuestManager and EnemyManager when they arrive and leave.
/// </summary>
public class SceneInfo : MonoBehaviour {
	public GameTrigger[] gameTriggers = new GameTrigger[0];
	public QuestObject[] questObjects = new QuestObject[0];
	public CollectibleSpawner[] collectibleTriggers = new CollectibleSpawner[0];
	public EnemySpawner[] enemySpawners = new EnemySpawner[0];

	private bool isLoaded;

	// Start, not Awake or OnEnable: it runs once, after the scene's objects are set up, and not
	// again when the scene is reactivated under a popped scene.
	void Start() {
		isLoaded = true;
		Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.SCENE_INFO_LOADED, info = this });
	}

	void OnDestroy() {
		if (isLoaded) {
			isLoaded = false;
			Game.gameStream.Publish(new SystemEvent { type = SystemEvent.EventType.SCENE_INFO_UNLOADED, info = this });
		}
	}
}
