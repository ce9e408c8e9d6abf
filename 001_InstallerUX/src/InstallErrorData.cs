/*
 * Holds one installation error: package id, numeric code, type, message and extra data strings.
 * XLSTATBA.Log formats these fields as an error block.
 */
using System;
using System.Collections.Generic;

namespace InstallerUX
{
    public class InstallErrorData
    {
        public string PackageId { get; set; }
        public int Code { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public List<string> Data { get; set; }
    }
}
