/*
 * Base for observable boolean values. Subclasses compute Value in Evaluate, and each actual change
 * raises ChangedEvent while Active, so groups and other listeners can react. The operators let a
 * Toggle be used where a bool is expected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
public abstract class Toggle : DisposableObject
{
	public event System.Action<Toggle> ChangedEvent;
	public bool HasObservers { get { return !(ChangedEvent == null); } }

	/// <summary>
	/// Active starts true; while false, Value still changes but ChangedEvent is not raised.
	/// </summary>
	public bool Active { get; set; }

	protected bool _value;
	public bool Value 
	{ 
		get { return _value; } 
		protected set { InternalSetValue(value); }
	}

	protected Toggle() 
	{
		Active = true;
	}

	protected abstract void Evaluate();
	
	protected virtual void InternalSetValue(bool value)
	{
		// Writing the current value again raises no event, so listeners only see transitions.
		if (_value == value)
		{
			return;
		}

		_value = value;

		if (Active && HasObservers)
		{
			ChangedEvent(this);
		}
	}

	/// <summary>
	/// Null marks a leaf toggle; HasChildren treats null and empty lists alike.
	/// </summary>
	public virtual List<Toggle> Children { get { return null; } }
	public bool HasChildren { get { return (Children != null && Children.Count > 0); } }

	//Dispose

	protected override void CustomDispose()
	{

	}

	public bool ReferenceEquals(Toggle target)
	{
		return object.ReferenceEquals(this, target);
	}

	// Overriding all possible operators makes our toggles behave like true boolean values.

	// Returns T/F
	public static implicit operator bool(Toggle x)
	{
		// x must not be null, because the conversion reads x.Value.
		return x.Value;
	}

	public static bool operator ==(Toggle x, bool y)
	{
		return x.Value == y;
	}

	public static bool operator !=(Toggle x, bool y)
	{
		return x.Value != y;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return 	false;
		}
		// A boxed bool is compared with Value, a Toggle is compared by its Value, and anything
		// else is unequal.
		if (obj.GetType() == typeof(bool))
		{
			return Value == (bool)obj;
		}

		Toggle boolToggle = obj as Toggle;
		return !ReferenceEquals(boolToggle, null) && Value == boolToggle.Value;
	}

	public override int GetHashCode()
	{
		// Hashing by Value keeps equal toggles hashing alike, but the hash changes whenever Value
		// flips.
		return Value.GetHashCode();
	}

	public override string ToString()
	{
		return GetType().Name + "(" + Value + ")";
	}

	public static bool operator !(Toggle x)
	{
		return !x.Value;
	}
}
}
