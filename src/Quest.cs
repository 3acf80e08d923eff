using System.Linq;
using System.Xml.Serialization;
using UniRx;

/// <summary>
/// A quest read from Database/Quests: a sequence of blocks run one at a time. Running a block
/// publishes the quest events QuestManager handles; a finished block publishes
/// QUEST_BLOCK_COMPLETE (object blocks are completed by QuestManager), and QuestManager answers
/// with Next or End.
/// </summary>
public class Quest {
	public class Prereq {
		[XmlAttribute("level")]
		public int level;
		// Id of a quest that must be complete first; empty for none
		[XmlAttribute("quest")]
		public string quest;
	}

	public class Reward {
		[XmlAttribute("exp")]
		public int exp;
		[XmlAttribute("gold")]
		public int gold;
		// Id of the next main quest; empty at the end of the storyline
		[XmlAttribute("next")]
		public string next;
	}

	[XmlAttribute("id")]
	public string id;
	public LocalizedString title;
	public Prereq prereq = new Prereq();
	public Reward reward = new Reward();

	[XmlArray("sequence")]
	[XmlArrayItem("dialog", typeof(DialogBlock))]
	[XmlArrayItem("message", typeof(MessageBlock))]
	[XmlArrayItem("objective", typeof(ObjectiveBlock))]
	[XmlArrayItem("object", typeof(ObjectBlock))]
	public QuestBlock[] sequence = new QuestBlock[0];

	[XmlIgnore]
	public string questId { get { return id; } }

	// Block being run, and the speaker reached inside a dialog block (-1 before the first)
	[XmlIgnore]
	public int index { get; private set; }
	[XmlIgnore]
	public int subIndex { get; private set; }
	[XmlIgnore]
	public bool isComplete { get; private set; }

	[XmlIgnore]
	public bool isUnlocked {
		get {
			if (string.IsNullOrEmpty(prereq.quest)) {
				return true;
			}
			Quest required;
			return Game.instance.gameData.world.quests.TryGetValue(prereq.quest, out required) && required.isComplete;
		}
	}

	[XmlIgnore]
	public bool isLevelPrereqMet {
		get { return Game.instance.gameData.player.progression.level.Value >= prereq.level; }
	}

	// Subscriptions waiting for the running block to finish
	CompositeDisposable blockSubs = new CompositeDisposable();
	// The block at index has published its events and not yet finished or been stopped
	bool isRunning;
	// The block at index has finished; End completes the quest only then
	bool blockDone;
	bool isPaused;

	public void Init() {
		index = 0;
		subIndex = -1;
		isComplete = false;
	}

	public void Start() {
		StartAt(0);
	}

	/// <summary>
	/// Runs the block at index from its beginning, cancelling whatever block was running.
	/// </summary>
	public void StartAt(int index) {
		Stop();
		this.index = index;
		subIndex = -1;
		isPaused = false;
		Run();
	}

	public bool HasNext() {
		return index + 1 < sequence.Length;
	}

	public void Next() {
		Stop();
		index++;
		subIndex = -1;
		Run();
	}

	/// <summary>
	/// Stops the quest. Only a quest whose last block has finished completes and publishes
	/// QUEST_COMPLETE; ending it earlier (abandoning) gives no reward.
	/// </summary>
	public void End() {
		bool finished = blockDone && !HasNext();
		Stop();
		isPaused = false;
		if (finished) {
			isComplete = true;
			Game.gameStream.Publish(new QuestEvent { type = QuestEvent.EventType.QUEST_COMPLETE, questId = id });
		}
	}

	/// <summary>
	/// Stops the running block and keeps its place; Resume runs it again.
	/// </summary>
	public void Pause() {
		Stop();
		isPaused = true;
	}

	public void Resume() {
		isPaused = false;
		Load();
		Run();
	}

	/// <summary>
	/// Puts the quest objects in the state the blocks before index left them, without events.
	/// The current block is then run by StartAt or Resume.
	/// </summary>
	public void Load() {
		for (int i = 0; i < index && i < sequence.Length; i++) {
			var block = sequence[i] as ObjectBlock;
			if (block != null) {
				Game.instance.questManager.LoadObjects(block);
			}
		}
	}

	/// <summary>
	/// Stops the quest and rewinds it to its first block, hiding the objects it has shown. A paused
	/// quest keeps its objects, since it resumes later.
	/// </summary>
	public void Reset() {
		Stop();
		if (!isPaused) {
			for (int i = 0; i <= index && i < sequence.Length; i++) {
				var block = sequence[i] as ObjectBlock;
				if (block != null && block.type == ObjectBlock.ActionType.Show) {
					Game.gameStream.Publish(new QuestEvent { type = QuestEvent.EventType.RESET_OBJECT, questId = id, block = block });
				}
			}
		}
		index = 0;
		subIndex = -1;
	}

	/// <summary>
	/// Places the quest at a saved position without running it.
	/// </summary>
	public void SetIndex(int index, int subIndex) {
		Stop();
		this.index = index;
		this.subIndex = subIndex;
	}

	public void SetIsComplete(bool isComplete) {
		this.isComplete = isComplete;
	}

	void Run() {
		if (isPaused || index < 0 || index >= sequence.Length) {
			return;
		}
		var block = sequence[index];
		isRunning = true;
		blockDone = false;

		if (block is ObjectiveBlock) {
			RunObjective((ObjectiveBlock)block);
		} else if (block is ObjectBlock) {
			RunObject((ObjectBlock)block);
		} else if (block is DialogBlock) {
			ShowSpeaker((DialogBlock)block, subIndex < 0 ? 0 : subIndex);
		} else if (block is MessageBlock) {
			ShowMessage(block, ((MessageBlock)block).lines.Select(l => l.ToString()).ToArray(), () => Complete(block));
		}
	}

	void RunObjective(ObjectiveBlock block) {
		var stream = Game.gameStream;
		switch (block.type) {
		case ObjectiveType.SPAWNER:
			stream.EventsOfType<EnemySpawnerEvent>()
				.Where(e => e.type == EnemySpawnerEvent.EventType.CLEARED && e.spawner.spawnerId == block.spawnerId)
				.Take(1)
				.Subscribe(_ => Complete(block))
				.AddTo(blockSubs);
			SetSpawnerActive(block, true);
			break;
		case ObjectiveType.CAVE:
			stream.EventsOfType<SaveEvent>()
				.Where(e => e.type == SaveEvent.EventType.CAVE_COMPLETED && IsCaveCompleted(block))
				.Take(1)
				.Subscribe(_ => Complete(block))
				.AddTo(blockSubs);
			break;
		default:
			// GOTO and EVENT finish when the player enters the objective's trigger
			stream.EventsOfType<QuestEvent>()
				.Where(e => e.type == QuestEvent.EventType.OBJECTIVE_TRIGGER_ENTER && e.triggerId == block.triggerId)
				.Take(1)
				.Subscribe(_ => Complete(block))
				.AddTo(blockSubs);
			break;
		}
		stream.Publish(ObjectiveEvent(QuestEvent.EventType.OBJECTIVE_START, block));
	}

	void RunObject(ObjectBlock block) {
		// QuestManager shows or hides the objects and publishes QUEST_BLOCK_COMPLETE itself. The same
		// count is kept here, subscribed first, so that End knows the block has finished.
		var done = block.type == ObjectBlock.ActionType.Show ? QuestEvent.EventType.OBJECT_SHOWN : QuestEvent.EventType.OBJECT_HIDDEN;
		if (block.nowait || block.gameObjectIds.Length == 0) {
			blockDone = true;
		} else {
			Game.gameStream.EventsOfType<QuestEvent>()
				.Where(e => e.type == done)
				.Take(block.gameObjectIds.Length)
				.Subscribe(_ => {}, () => blockDone = true)
				.AddTo(blockSubs);
		}
		Game.gameStream.Publish(new QuestEvent {
			type = block.type == ObjectBlock.ActionType.Show ? QuestEvent.EventType.SHOW_OBJECT : QuestEvent.EventType.HIDE_OBJECT,
			questId = id,
			block = block
		});
	}

	void ShowSpeaker(DialogBlock block, int speaker) {
		if (speaker >= block.speakers.Length) {
			Complete(block);
			return;
		}
		subIndex = speaker;
		var s = block.speakers[speaker];
		var messages = s.lines.Select(l => string.IsNullOrEmpty(s.name) ? l.ToString() : s.name + ": " + l).ToArray();
		ShowMessage(block, messages, () => ShowSpeaker(block, speaker + 1));
	}

	/// <summary>
	/// Publishes SHOW_MESSAGE and calls onHidden when the message panel has been closed.
	/// </summary>
	void ShowMessage(QuestBlock block, string[] messages, System.Action onHidden) {
		var stream = Game.gameStream;
		stream.Publish(new QuestEvent { type = QuestEvent.EventType.SHOW_MESSAGE, questId = id, block = block, messages = messages });
		// Subscribed after the publish, so a panel hiding an older message on this one's arrival
		// does not count.
		if (isRunning && sequence[index] == block) {
			stream.EventsOfType<PanelSystemEvent>()
				.Where(e => e.type == PanelSystemEvent.EventType.MESSAGE_HIDDEN)
				.Take(1)
				.Subscribe(_ => onHidden())
				.AddTo(blockSubs);
		}
	}

	void Complete(QuestBlock block) {
		if (!isRunning || sequence[index] != block) {
			return;
		}
		blockDone = true;
		Stop();
		Game.gameStream.Publish(new QuestEvent { type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId = id, block = block });
	}

	/// <summary>
	/// Drops the running block's subscriptions; a running objective publishes OBJECTIVE_END (its
	/// trigger box and tracker turn off) and a quest spawner is deactivated.
	/// </summary>
	void Stop() {
		blockSubs.Clear();
		if (!isRunning) {
			return;
		}
		isRunning = false;
		var objective = index >= 0 && index < sequence.Length ? sequence[index] as ObjectiveBlock : null;
		if (objective != null) {
			if (objective.type == ObjectiveType.SPAWNER) {
				SetSpawnerActive(objective, false);
			}
			Game.gameStream.Publish(ObjectiveEvent(QuestEvent.EventType.OBJECTIVE_END, objective));
		}
	}

	QuestEvent ObjectiveEvent(QuestEvent.EventType type, ObjectiveBlock block) {
		return new QuestEvent {
			type = type,
			questId = id,
			block = block,
			objectiveType = block.type,
			triggerId = block.triggerId,
			spawnerId = block.spawnerId
		};
	}

	void SetSpawnerActive(ObjectiveBlock block, bool active) {
		var spawner = Game.instance.enemyManager.GetSpawner(block.spawnerId);
		if (spawner == null) {
			return;
		}
		if (active) {
			spawner.Activate();
		} else {
			spawner.Deactivate();
		}
	}

	/// <summary>
	/// The cave is the one behind the objective's cave trigger; without such a trigger any completed
	/// cave counts.
	/// </summary>
	bool IsCaveCompleted(ObjectiveBlock block) {
		var trigger = string.IsNullOrEmpty(block.triggerId) ? null : Game.instance.questManager.GetTrigger(block.triggerId) as CaveTrigger;
		if (trigger == null) {
			return true;
		}
		return Game.instance.gameData.player.meta.cavesCompleted.Any(c => c.id == trigger.caveId);
	}
}
