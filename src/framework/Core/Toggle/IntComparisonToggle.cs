using System;
using UnityEngine;

namespace Quavinix
{
public class IntComparisonToggle : Toggle
{
	public ObservableValue<int> Observed { get; protected set; }

	public Core.NumericComparision Comparison { get; protected set; }

	protected int _lowValue;
	public int LowValue
	{
		get { return _lowValue; }
		set { _lowValue = value; Evaluate(); }
	}

	protected int _highValue;
	public int HighValue
	{
		get { return _highValue; }
		set { _highValue = value; Evaluate(); }
	}

	public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparision comparison, int target)
	{
		Construct(observed, comparison, target, target);
	}

	public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparision comparison, int low, int high)
	{
		Construct(observed, comparison, low, high);
	}
	
	private void Construct(ObservableValue<int> observed, Core.NumericComparision comparison, int low, int high)
	{
		Observed = observed;
		Comparison = comparison;
		LowValue = low;
		HighValue = high;

		Observed.ChangedEvent += HandleObservedChanged;

		Evaluate();
	}

	protected override void Evaluate()
	{
		int value = Observed.Value;
		switch (Comparison)
		{
			case Core.NumericComparision.Equal: 			Value = (value == LowValue); break;
			case Core.NumericComparision.NotEqual: 			Value = (value != LowValue); break;
			case Core.NumericComparision.Greater: 			Value = (value >  LowValue); break;
			case Core.NumericComparision.GreaterOrEqual: 	Value = (value >= LowValue); break;
			case Core.NumericComparision.Lesser: 			Value = (value <  LowValue); break;
			case Core.NumericComparision.LesserOrEqual: 	Value = (value <= LowValue); break;

			case Core.NumericComparision.BetweenInclusive: 	Value = (value >= LowValue && !(value > HighValue)); break;
			case Core.NumericComparision.BetweenExclusive: 	Value = (value >  LowValue && value <  HighValue); break;
		}
	}

	private void HandleObservedChanged(int newValue, int oldValue)
	{
		Evaluate();
	}

	protected override void CustomDispose()
	{
		Observed.ChangedEvent -= HandleObservedChanged;
		Observed = null;
	}
}
}
