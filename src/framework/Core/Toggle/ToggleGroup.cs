/*
 * Base for toggles derived from a list of child toggles. It subscribes to each child's
 * ChangedEvent, and every add, remove, clear and child change calls Evaluate, so the subclass
 * recomputes Value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quavinix
{
public abstract class ToggleGroup : Toggle
{
	protected List<Toggle> _children;

	public override List<Toggle> Children { get { return _children; } }

	public virtual void Add(Toggle toggle)
	{
		// Adding the same toggle twice stores and subscribes it twice; Remove then drops one entry
		// and one subscription.
		_children.Add(toggle);
		toggle.ChangedEvent += OnChildValueChanged;
		Evaluate();
	}

	public virtual void Remove(Toggle toggle)
	{
		toggle.ChangedEvent -= OnChildValueChanged;
		_children.Remove(toggle);			
		Evaluate();
	}

	public virtual void Add(params Toggle[] list)
	{
		for (int i = 0; i < list.Length; i++)
		{
			_children.Add(list[i]);
			list[i].ChangedEvent += OnChildValueChanged;
		}

		Evaluate();
	}

	public virtual void Clear()
	{
		for (int i = 0; i < _children.Count; i++)
		{
			_children[i].ChangedEvent -= OnChildValueChanged;	
		}

		_children.Clear();
		Evaluate();
	}

	protected ToggleGroup()
	{
		_children = new List<Toggle>();	
	}

	protected ToggleGroup(List<Toggle> list)
	{
		_children = new List<Toggle>();	
		// The list is copied into an array and added as a batch, so Evaluate runs once.
		Add(list.ToArray());
	}
	
	protected ToggleGroup(params Toggle[] list)
	{
		_children = new List<Toggle>();
		Add(list);
	}

	protected virtual void OnChildValueChanged(Toggle Toggle)
	{
		Evaluate();
	}

	
	protected override void CustomDispose()
	{
		// Active is turned off before Clear, so the final Evaluate on the emptied list does not
		// notify listeners during disposal.
		Active = false;
		Clear();
	}
}
}
