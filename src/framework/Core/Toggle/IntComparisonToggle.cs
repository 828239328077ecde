/*
 * Keeps Value equal to the result of comparing an observed int against one or two bounds. It
 * re-evaluates on every observed change and on every bound assignment. Single-bound comparisons
 * read only LowValue, and the Between modes use LowValue and HighValue as the range ends.
 */
using System;
using UnityEngine;

namespace Quavinix
{
public class IntComparisonToggle : Toggle
{
	public ObservableValue<int> Observed { get; protected set; }

	public Core.NumericComparison Comparison { get; protected set; }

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

	/// <summary>
	/// The target becomes both bounds, so a Between comparison tests a single point: inclusive
	/// matches only the target, and exclusive never matches.
	/// </summary>
	public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparison comparison, int target)
	{
		Construct(observed, comparison, target, target);
	}

	public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparison comparison, int low, int high)
	{
		Construct(observed, comparison, low, high);
	}
	
	private void Construct(ObservableValue<int> observed, Core.NumericComparison comparison, int low, int high)
	{
		// Observed is assigned first because the LowValue and HighValue setters call Evaluate,
		// which reads Observed.Value.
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
			case Core.NumericComparison.Equal: 			Value = (value == LowValue); break;
			case Core.NumericComparison.NotEqual: 			Value = (value != LowValue); break;
			case Core.NumericComparison.Greater: 			Value = (value >  LowValue); break;
			case Core.NumericComparison.GreaterOrEqual: 	Value = (value >= LowValue); break;
			case Core.NumericComparison.Lesser: 			Value = (value <  LowValue); break;
			case Core.NumericComparison.LesserOrEqual: 	Value = (value <= LowValue); break;

			// For ints, !(value > HighValue) equals value <= HighValue. With low 2 and high 5,
			// inclusive accepts 2 through 5, while exclusive accepts only 3 and 4.
			case Core.NumericComparison.BetweenInclusive: 	Value = (value >= LowValue && !(value > HighValue)); break;
			case Core.NumericComparison.BetweenExclusive: 	Value = (value >  LowValue && value <  HighValue); break;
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
