/*
 * Holds the running state of one installer operation: the operation kind, its error and numeric
 * result, install scope, last package handled, detection and installation states, the planned
 * launch action and a growing list of error records. Assigning Error also copies its numeric value
 * into Result, except for BurnFailure, where Result keeps whatever was set directly.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;
using System.Linq;

namespace InstallerUX
{
    public class OperationContext
    {
        public OperationContext()
        {
            Operation = Operation.None;
            // Writes the field rather than the property, so the setter does not run here; Result
            // is initialised on its own next.
            _Error = Error.None;
            Result = 0;
            LastPackageId = "";
            PlannedAction = LaunchAction.Unknown;
            ErrorsData = new List<InstallErrorData>();
        }

        public Operation Operation { get; set; }
        private Error _Error;
        public Error Error
        {
            get
            {
                return _Error;
            }
            set
            {
                _Error = value;
                // For BurnFailure, Result is left to the caller, so a code set before or after
                // stays unchanged.
                if (_Error != Error.BurnFailure)
                {
                    Result = (int)_Error;
                }
            }
        }
        public InstallScope InstallScope { get; set; }
        public int Result { get; set; }
        public string LastPackageId { get; set; }
        public DetectionState DetectState { get; set; }
        public InstallationState InstallState { get; set; }
        public LaunchAction PlannedAction { get; set; }
        public List<InstallErrorData> ErrorsData { get; set; }
        public InstallErrorData LastErrorData
        {
            get
            {
                // Yields null for a null or empty list, so callers must check before use.
                if (null == ErrorsData || ErrorsData.Count == 0)
                    return null;

                // Use last entry
                return ErrorsData.Last();
            }
        }
    }
}
