/*
 * Base view for a zone object. Initialize stores the model, Setup caches the first Animator among
 * the object and its children, and Reset runs its hook. Each calls an Internal_ hook that
 * subclasses override. LoadAnimation returns false unless overridden.
 */
using UnityEngine;

namespace Quavinix.DecoratorMetaGame
{
	public class ZoneObjectView : MonoBehaviour {

		public ZoneObjectModel Model { get; private set; }
		public Animator Animator { get; private set; }

		public void Initialize(ZoneObjectModel model)
		{
			Model = model;
			Internal_Initialize(model);
		}

		public virtual void Internal_Initialize(ZoneObjectModel model)
		{

		}
		
		public virtual void Setup (HugoPlayerModel info)
		{
			Animator = gameObject.GetComponentInChildren<Animator>();

			Internal_Setup(info);
		}
		
		protected virtual void Internal_Setup (HugoPlayerModel model)
		{
			
		}

		public virtual void Reset(HugoPlayerModel info)
		{
			Internal_Reset(info);
		}

		protected virtual void Internal_Reset(HugoPlayerModel model)
		{
			
		}

		public virtual bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
		{
			return false;
		}
	}
}
