using UniRx;
using UnityEngine;

/// <summary>
/// An observable int stat: Value is baseValue plus modifier (e.g. worn equipment), kept inside
/// [min, max], and subscribers hear every change of Value.
/// </summary>
public class IntStat : IntReactiveProperty
{
	private int _baseValue;
	private int _modifier;
	private readonly int min;
	private readonly int max;

	public IntStat(int value) : this(value, int.MinValue, int.MaxValue)
	{
	}

	public IntStat(int value, int min, int max) : base(Mathf.Clamp(value, min, max))
	{
		this.min = min;
		this.max = max;
		_baseValue = value;
	}

	public int baseValue
	{
		get { return _baseValue; }
		set
		{
			_baseValue = value;
			Refresh();
		}
	}

	public int modifier
	{
		get { return _modifier; }
		set
		{
			_modifier = value;
			Refresh();
		}
	}

	private void Refresh()
	{
		Value = Mathf.Clamp(_baseValue + _modifier, min, max);
	}
}
