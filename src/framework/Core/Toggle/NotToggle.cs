/*
 * Holds one child toggle and keeps Value as its negation, or false once the child list is empty.
 */
namespace Quavinix
{
public class NotToggle : ToggleGroup
{
	public NotToggle(Toggle target) : base(new Toggle[]{target})
	{
	}

	protected override void Evaluate()
	{
		if (HasChildren)
		{
			Value = !Children[0].Value;
		}
		else
		{
			Value = false;
		}
	}
}
}
