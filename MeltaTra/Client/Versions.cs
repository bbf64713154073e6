using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Interface to an version object in the src.PCM repository system
    /// </summary>
    public class Version : ProjectItem
    {
        #region Properties
        /// <summary>
        /// Access to the version object
        /// </summary>
        public override Version GetVersion { get { return this; } }
        #endregion
        #region Constructors
        /// <summary>
        /// A version passes null as its own version to the base, and GetVersion returns the object
        /// itself instead.
        /// </summary>
        internal Version(SDK.TStreamType tVersion, ProjectItem oItem)
            : base(tVersion, oItem.Project, null, oItem)
        {
        }
        #endregion
    }
    /// <summary>
    /// Provides access to list of versions
    /// </summary>
    public class Versions : ProjectItems
    {
        #region Constructors
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a list of the versions held below a project or version item
        /// </summary>
        protected internal Versions(ProjectItem oItem)
            : base(oItem, 976u, 0u)
        {
        }
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a recursive list of the versions held below a project or version item
        /// </summary>
        protected internal Versions(ProjectItem oItem, uint nFlags, uint nRecurseFlags)
            : base(oItem, nFlags, nRecurseFlags)
        {
        }
        #endregion
        #region Members
        public Version AddVersion(string strName, Version oParentVersion)
        {
            // A new stream is created only when oParentVersion is given, with nStreamParentId set
            // to that version's stream. With null, no stream is created and nStreamParentId stays
            // unset.
            SDK.TStreamType tVersion = new SDK.TStreamType();
            tVersion.pszName = strName;
            tVersion.nParentId = base.ParentId;
            tVersion.tType = SDK.TStreamDataType.pcmStreamTypeVersion;
            tVersion.bIsActive = true;
            tVersion.bInheritOwnerFromParent = true;
            tVersion.bCreateNewStream = oParentVersion != null;
            if (oParentVersion != null)
                tVersion.nStreamParentId = oParentVersion.StreamId;

            // HandleExceptions runs before the result is tested. Any code other than OK returns
            // null; otherwise the Version is built from tVersion as the call updated it.
            SDK.TPCMReturnCode nResult = SDK.PCM_CreateStreamType(m_oParent.Repository.Connection.Handle, GetQueryHandle(), ref tVersion);
            m_oParent.Repository.Connection.HandleExceptions();
            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new Version(tVersion, m_oParent);
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
