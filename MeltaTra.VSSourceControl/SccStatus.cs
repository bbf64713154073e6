/*
 * Declares two node status enums: a four-state ordinal one and a bit-flag one whose states can be
 * combined.
 */
namespace MeltaTra.VSSourceControl {
    /// <summary>
    /// Constants for RegisterSourceControlledNode()
    /// </summary>
    public enum SourceControlStatus {
        scsNoWorkspace = 0,
        scsUncontrolled = 1,
        scsCheckedIn = 2,
        scsCheckedOut = 3
    }

    /// <summary>
    /// Values from CONTROLLED up are distinct bits, so CONTROLLED | CHECKEDOUT | MODIFIED gives 1 +
    /// 2 + 2048 = 2051.
    /// </summary>
    public enum __SccStatus
    {
        /// <summary>
        /// -1 has every bit set, so any flag test against it succeeds.
        /// </summary>
        SCC_STATUS_INVALID = -1,
        SCC_STATUS_NOTCONTROLLED = 0,
        SCC_STATUS_CONTROLLED = 1,
        SCC_STATUS_CHECKEDOUT = 2,
        SCC_STATUS_OUTOTHER = 4,
        SCC_STATUS_OUTEXCLUSIVE = 8,
        SCC_STATUS_OUTMULTIPLE = 16,
        SCC_STATUS_OUTOFDATE = 32,
        SCC_STATUS_DELETED = 64,
        SCC_STATUS_LOCKED = 128,
        SCC_STATUS_MERGED = 256,
        SCC_STATUS_SHARED = 512,
        SCC_STATUS_PINNED = 1024,
        SCC_STATUS_MODIFIED = 2048,
        SCC_STATUS_OUTBYUSER = 4096,
        SCC_STATUS_NOMERGE = 8192,
        SCC_STATUS_RESERVED_1 = 16384,
        SCC_STATUS_RESERVED_2 = 32768,
        SCC_STATUS_RESERVED_3 = 65536,
    }
}
