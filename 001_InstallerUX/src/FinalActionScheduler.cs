using System;
using System.Collections.Generic;

namespace InstallerUX
{
    /// <summary>
    /// Ordered list of actions run when the installer exits, each under its own condition.
    /// </summary>
    public class FinalActionScheduler
    {
        /// <summary>
        /// When a scheduled action runs, given the outcome of the operation.
        /// </summary>
        public enum ExecuteOn
        {
            Always,
            Success,
            Failure
        }

        private LinkedList<ScheduledAction> mActions = new LinkedList<ScheduledAction>();

        public void PushBack(ExecuteOn executeOn, Action<bool> action)
        {
            mActions.AddLast(new ScheduledAction { ExecuteOn = executeOn, Action = action });
        }

        public void PushFront(ExecuteOn executeOn, Action<bool> action)
        {
            mActions.AddFirst(new ScheduledAction { ExecuteOn = executeOn, Action = action });
        }

        /// <summary>
        /// Runs, in order, the actions whose condition holds for this outcome, passing it on.
        /// </summary>
        public void Execute(bool success)
        {
            foreach (var scheduled in mActions)
            {
                if (scheduled.ExecuteOn == ExecuteOn.Always
                    || (scheduled.ExecuteOn == ExecuteOn.Success) == success)
                {
                    scheduled.Action(success);
                }
            }
        }
    }
}
