/*
 * Gives each manager type one static Instance, taken from the first Awake of its component, and a
 * Dispose that runs base then derived cleanup once.
 */
using UnityEngine;

namespace Quavinix
{
	public abstract class BaseManagerStub: DisposableBehaviour
	{
		protected BaseManagerStub()
		{
		}
	}

	public abstract class BaseManager<T> : BaseManagerStub where T: BaseManagerStub
	{
		public static bool Exists { get {return (Instance != null); } }

	    public static T Instance 
		{
			get; 
			protected set;
        }
 
		public static int numInstances = 0;

	    protected BaseManager()
		{
		}

        private void Awake()
        {
			numInstances++;
			// Later copies still raise numInstances but leave the first Instance in place.
			if(Instance == null)
			{
				Instance = GetComponent<T>();
			}
        }

        public void Dispose()
        {
			if (!Disposed)
			{
                // Disposed is set only after both cleanups return, so if one throws, Dispose runs
                // again.
                BaseCustomDispose();
                CustomDispose();
				Disposed = true;
			}
        }

        protected virtual void BaseCustomDispose()
        {
        }
    }

 }
