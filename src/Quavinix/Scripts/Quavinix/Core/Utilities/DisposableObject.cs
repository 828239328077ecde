using System;

namespace Quavinix
{
	/// <summary>
	/// Base for plain objects that release their resources once: Dispose runs CustomDispose the first time, later calls do nothing.
	/// </summary>
	public abstract class DisposableObject : IDisposable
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
