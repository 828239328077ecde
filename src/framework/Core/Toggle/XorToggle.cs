/*
 * Value is true only when exactly one child toggle is true; two or more true children, or none at
 * all, give false.
 */
using System.Collections.Generic;

namespace Quavinix
{
public class XorToggle: ToggleGroup
{
	public XorToggle()
	{

	}

	public XorToggle(List<Toggle> list) : base(list)
	{

	}

	public XorToggle(params Toggle[] list) : base (list)
	{

	}

	protected override void OnChildValueChanged(Toggle Toggle)
	{
		Evaluate();
	}

	protected override void Evaluate()
	{
		bool firstTrue = false;
		int len = Children.Count;
		for (int i = 0; i < len; i++)
		{
			if (Children[i].Value == true) 
			{
				// A second true child ends the scan with false: for children true, false, true,
				// the scan stops at index 2.
				if (firstTrue)
				{
					Value = false;
					return;
				}
				
				firstTrue = true;
			}
		}

		Value = firstTrue;
	}
}
}
