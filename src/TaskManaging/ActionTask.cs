using System;
using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// Executes a generic action, and marks as finished once "ExecutionComplete()" is called from the Action 
    /// invoked by the task. The action needs to be Interruptable and Cancellable. See "showSplashAction"...
    /// </summary>
	public class ActionTask : Task
	{
        /// <summary>
        /// executionProxy must eventually call ExecutionComplete on the task it receives; until
        /// then the task never finishes.
        /// </summary>
        public ActionTask( string name , Action<ActionTask> executionProxy , bool required = true , float progressWeight = 1f ) : base( name , required , progressWeight )
        {
            _executionProxy = executionProxy;
        }

        // MODIFICATION ZONE

        /// <summary>
        /// Template Method that executes the action.
        /// </summary>
        protected override void CustomExecute()
        {
            // The proxy receives this task and owns reporting the result through
            // ExecutionComplete.
            _executionProxy(this);      // take a look at the started action to get an idea...
        }

        /// <summary>
        /// Called by the above "_executionProxy" action when finished... 
        /// </summary>
        /// <param name="success">True = Action Success</param>
        /// <param name="errorMessage">"Optional and required if False"</param>
        public void ExecutionComplete( bool success , string errorMessage = "" )
        {
            // errorMessage is embedded in the failure text, e.g. "ActionTask Load failed:
            // timeout".
            if( success )
                MarkAsFinished();
            else
                Fail( string.Format( "ActionTask {0} failed: {1}" , Name , errorMessage ) );

            // Releases the proxy and anything it captures once the result is reported.
            _executionProxy = null;
        }

        /// <summary>
        /// Only logs an error and leaves the task state unchanged.
        /// </summary>
        public void Cancel()
        {
            Debug.LogErrorFormat("ActionTasks are not cancellable: {0}", Name);
        }

        public void Reset()
        {
            Debug.LogErrorFormat("ActionTasks cannot be reset: {0}", Name);
        }

		// PROTECTED

        protected Action<ActionTask> _executionProxy;
	}
}
