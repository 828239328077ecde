using System.Collections.Generic;

namespace Quavinix
{
public class AndToggle : ToggleGroup
{
	public AndToggle() 
	{

	}

	public AndToggle(List<Toggle> list) : base(list)
	{

	}

	public AndToggle(params Toggle[] list) : base(list)
	{

	}

	/// <summary>
	/// A false child settles the AND at once. A true child needs a full scan, because another child
	/// may still be false.
	/// </summary>
	protected override void OnChildValueChanged(Toggle Toggle)
	{
		if (Toggle.Value == false)
		{
			Value = false;
		}
		else
		{	
			// Verify that all children are true.
			Evaluate();
		}
	}

	protected override void Evaluate()
	{
		int len = Children.Count;
		for (int i = 0; i < len; i++)
		{
			if (Children[i].Value == false) 
			{
				Value = false;
				return;
			}
		}
		
		// An empty group evaluates to false, not the vacuous true.
		Value = (Children.Count > 0);	// If there are no children, it's false.
	}
}
}
