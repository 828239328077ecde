/*
 * Keeps Value equal to the result of comparing an observed float against one or two bounds. It
 * re-evaluates whenever the observed value changes or either bound is assigned. Single-bound
 * comparisons use only LowValue, and the two Between modes use LowValue as the lower and HighValue
 * as the upper bound.
 */
using System;
using UnityEngine;

namespace Quavinix
{
public class FloatComparisonToggle : Toggle
{
	public ObservableValue<float> Observed { get; protected set; }

	public Core.NumericComparison Comparison { get; protected set; }

	protected float _lowValue;
	public float LowValue
	{
		get { return _lowValue; }
		set { _lowValue = value; Evaluate(); }
	}

	protected float _highValue;
	public float HighValue
	{
		get { return _highValue; }
		set { _highValue = value; Evaluate(); }
	}

	/// <summary>
	/// Passing target as both bounds makes HighValue equal LowValue, so BetweenInclusive is true
	/// only at the target and BetweenExclusive is never true.
	/// </summary>
	public FloatComparisonToggle(ObservableValue<float> observed, Core.NumericComparison comparison, float target)
	{
		Construct(observed, comparison, target, target);
	}

	public FloatComparisonToggle(ObservableValue<float> observed, Core.NumericComparison comparison, float low, float high)
	{
		Construct(observed, comparison, low, high);
	}
	
	private void Construct(ObservableValue<float> observed, Core.NumericComparison comparison, float low, float high)
	{
		// Observed must be set before the bounds, because each bound setter calls Evaluate, which
		// reads Observed.Value.
		Observed = observed;
		Comparison = comparison;
		LowValue = low;
		HighValue = high;

		// This subscription is removed again in CustomDispose.
		Observed.ChangedEvent += HandleObservedChanged;

		Evaluate();
	}

	protected override void Evaluate()
	{
		float value = Observed.Value;
		// A Comparison value not listed below leaves Value as it was.
		switch (Comparison)
		{
			// Equal and NotEqual compare exact float values with no tolerance.
			case Core.NumericComparison.Equal: 			Value = (value == LowValue); break;
			case Core.NumericComparison.NotEqual: 			Value = (value != LowValue); break;
			case Core.NumericComparison.Greater: 			Value = (value >  LowValue); break;
			case Core.NumericComparison.GreaterOrEqual: 	Value = (value >= LowValue); break;
			case Core.NumericComparison.Lesser: 			Value = (value <  LowValue); break;
			case Core.NumericComparison.LesserOrEqual: 	Value = (value <= LowValue); break;

			// With low 2 and high 5, inclusive gives true at 2 and at 5, while exclusive gives
			// false at both and true at 3.5.
			case Core.NumericComparison.BetweenInclusive: 	Value = (value >= LowValue && value <= HighValue); break;
			case Core.NumericComparison.BetweenExclusive: 	Value = (value >  LowValue && value <  HighValue); break;
		}
	}

	private void HandleObservedChanged(float newValue, float oldValue)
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
