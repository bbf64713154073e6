namespace MeltaTra.Client
{
    /// <summary>
    /// Provides access to list of releases
    /// </summary>
    public class Releases : ProjectItems
    {
        #region Constructors
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a list of the releases held below a project or release item
        /// </summary>
        protected internal Releases(ProjectItem oParent)
            : base(oParent, 968u, 0u)
        {
        }
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a recursive list of the releases held below a project or release item
        /// </summary>
        protected internal Releases(ProjectItem oParent, uint nFlags)
            : base(oParent, nFlags, 0u)
        {
        }
        #endregion
        #region Members
        /// <summary>
        /// Adds a new release below the current project or release
        /// </summary>
        public Release AddRelease(string strName)
        {
            // The release gets its own new stream, and that stream's parent is the stream of the
            // item the release sits under.
            SDK.TStreamType tRelease = new SDK.TStreamType();
            tRelease.pszName = strName;
            tRelease.nParentId = base.ParentId;
            tRelease.tType = SDK.TStreamDataType.pcmStreamTypeRelease;
            tRelease.bIsActive = true;
            tRelease.bInheritOwnerFromParent = true;
            tRelease.bCreateNewStream = true;
            tRelease.nStreamParentId = m_oParent.StreamId;

            // tRelease is passed by ref, so the Release is built from the struct as this call left
            // it. HandleExceptions runs before the return code is tested, and any code other than
            // OK gives null.
            SDK.TPCMReturnCode nResult = SDK.PCM_CreateStreamType(m_oParent.Repository.Connection.Handle, GetQueryHandle(), ref tRelease);
            m_oParent.Repository.Connection.HandleExceptions();
            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                Release oNew = new Release(tRelease, m_oParent);
                oNew.CreateStream();
                return oNew;
            }
            return null;
        }
        #endregion
    }
}
