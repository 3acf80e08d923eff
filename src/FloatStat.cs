using UniRx;

/// <summary>
/// An observable float stat (an enemy's move speed): subscribers hear every change of Value.
/// </summary>
public class FloatStat : FloatReactiveProperty
{
	public FloatStat(float value) : base(value)
	{
	}
}
