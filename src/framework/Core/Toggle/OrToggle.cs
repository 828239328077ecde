/*
 * Value is true when at least one child toggle is true, and false when none is true or there are
 * no children.
 */
using System.Collections.Generic;

namespace Quavinix
{
public class OrToggle : ToggleGroup
{
	public OrToggle() 
	{

	}

	public OrToggle(List<Toggle> list) : base(list)
	{

	}

	public OrToggle(params Toggle[] list) : base (list)
	{

	}

	protected override void OnChildValueChanged(Toggle Toggle)
	{
		// A child turning true settles the result at once. A child turning false needs a full
		// scan, because another child may still be true.
		if (Toggle.Value == true)
		{
			Value = true;
		}
		else
		{
			Evaluate();
		}
	}

	protected override void Evaluate()
	{
		int len = Children.Count;
		for (int i = 0; i < len; i++)
		{
			if (Children[i].Value == true) 
			{
				Value = true;
				return;
			}
		}

		Value = false;
	}
}
}
