using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Currently releases are unimplemented, here in case we want to use them at some point
    /// </summary>
    public class Release : ProjectItem
    {
        /// <summary>
        /// The constructor mirrors the other project items.
        /// </summary>
        internal Release(SDK.TStreamType tRelease, ProjectItem oParent)
            : base(tRelease, oParent.Project, oParent.Version, oParent)
        {
        }

    }
}
