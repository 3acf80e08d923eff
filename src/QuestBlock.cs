/// <summary>
/// One step of a quest's sequence. Quest runs its blocks in order.
/// </summary>
public abstract class QuestBlock {
}
