using UniRx;
using UnityEngine;

/// <summary>
/// An observable float stat: Value is baseValue kept inside [min, max], and subscribers hear
/// every change of Value.
/// </summary>
public class FloatStat : FloatReactiveProperty
{
	private float _baseValue;
	private readonly float min;
	private readonly float max;

	public FloatStat(float value) : this(value, float.MinValue, float.MaxValue)
	{
	}

	public FloatStat(float value, float min, float max) : base(Mathf.Clamp(value, min, max))
	{
		this.min = min;
		this.max = max;
		_baseValue = value;
	}

	public float baseValue
	{
		get { return _baseValue; }
		set
		{
			_baseValue = value;
			Value = Mathf.Clamp(value, min, max);
		}
	}
}
