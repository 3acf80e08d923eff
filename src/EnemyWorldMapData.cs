/*
 * The reactive movement state of an enemy; EnemyManager sets position when it spawns one.
 */
using UniRx;

public class EnemyWorldMapData
{
	public Vector3ReactiveProperty lastPosition;
	public Vector3ReactiveProperty position;
	public Vector3ReactiveProperty facing;
	public FloatStat moveSpeed;
	public BoolReactiveProperty isMoving;
}
