using System;

namespace InstallerUX
{
    /// <summary>
    ///  Action together with its execution context.
    /// </summary>
    public struct ScheduledAction
    {
        /// <summary>
        /// Tells the scheduler when Action runs; Action receives a bool supplied at execution time.
        /// </summary>
        public FinalActionScheduler.ExecuteOn ExecuteOn;   // Defines when the Action must be performed
        public Action<bool> Action;   // Action to be performed
    }
}
