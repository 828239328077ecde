using UnityEngine;

namespace Quavinix
{
	/// <summary>
	/// Base for MonoBehaviours that release their resources once: Dispose runs CustomDispose the first time, later calls do nothing.
	/// </summary>
	public abstract class DisposableBehaviour : MonoBehaviour
	{
		public bool Disposed { get; protected set; }

		public virtual void Dispose()
		{
			if (!Disposed)
			{
				CustomDispose();
				Disposed = true;
			}
		}

		protected virtual void CustomDispose()
		{
		}
	}
}
