/// <summary>
/// Marks an entity whose animator state callbacks (its public On...Animation... methods) are
/// delivered by the animator, by name.
/// </summary>
public interface ICombatAnimationHandler
{
}
