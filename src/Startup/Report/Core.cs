/*
 * Holds startup report defaults: an empty timescale range and a z-index counter.
 */
using System;

namespace Da.Startup.Report
{
    internal static class Core
    {
        internal static readonly Da.Shared.TimescaleRange emptiedTimescaleRange = new Da.Shared.TimescaleRange(DateTime.MinValue, DateTime.MinValue);

        internal static int progressTablesZIndex = 0;
    }
}
