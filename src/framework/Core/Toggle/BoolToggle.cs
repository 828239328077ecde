using UnityEngine;

namespace Quavinix
{

public class BoolToggle : Toggle
{
	public bool DefaultValue { get; set; }

	/// <summary>
	/// Writes _value directly, so construction never fires ChangedEvent and never reaches an
	/// InternalSetValue override.
	/// </summary>
	public BoolToggle(bool defaultValue = false) 
	{
		DefaultValue = defaultValue;
		_value = defaultValue;
	}

	public void SetValue(bool value)
	{
		Value = value;	
	}

	protected override void Evaluate()
	{

	}

	/// <summary>
	/// Shared instances. SetValue on them only logs a warning, because InternalSetValue is
	/// overridden below.
	/// </summary>
	public static TrueFalseConstant TRUE = new TrueFalseConstant(true);
	public static TrueFalseConstant FALSE = new TrueFalseConstant(false);
		
	// True false constants are very nice. Not only can be use functions to set their values,
	// but it gives you a reference to a 'constant' instance rather than using the 'true' or 'false'
	// values.
	public class TrueFalseConstant : BoolToggle
	{
		public TrueFalseConstant(bool value) : base(value)
		{

		}

		protected override void Evaluate()
		{

		}

		/// <summary>
		/// The base constructor sets the value without calling this method, so the constant keeps
		/// its initial value.
		/// </summary>
		protected override void InternalSetValue(bool value)
		{
			Debug.LogWarning("TrueFalseConstant cannot be changed.");
		}
	}
}
}
