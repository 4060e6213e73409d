/*
 * Holds a parallelism limit of ten per processor (80 on eight cores) and a mutable shared integer,
 * both hidden from debugger views.
 */
using System.Diagnostics;

namespace Da.Startup {
    internal static class ExternalsProject {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int parallelism = 10 * System.Environment.ProcessorCount; [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int sharedValue;
    }
}
