using System;

namespace MeltaTra.Client
{
    #region WSFolder
    /// <summary>
    /// Interface to workspace folder items
    /// </summary>
    public class WSFolder : IDisposable
    {
        #region Constructors
        /// <summary>
        /// This object owns the native folder handle in tFolderInfo from here on. Dispose or the
        /// finalizer releases it once.
        /// </summary>
        internal WSFolder(Workspace oWorkspace, SDK.TWSFolderInfo tFolderInfo)
        {
            m_oWorkspace = oWorkspace;
            m_tFolderInfo = tFolderInfo;
            m_bDisposed = false;
        }
        /// <summary>
        /// Destructor for WSFolder class
        /// </summary>
        ~WSFolder()
        {
            Dispose(false);
        }
        #endregion
        #region Members
        /// <summary>
        /// Dispose of all of the resources of a WSFolder on a TServer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all of the resources of a WSFolder on a TServer
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // The flag, not the handle, guards the release, because the handle field keeps its
            // value after the release. This keeps the release to at most once.
            if (!m_bDisposed)
            {
                //Destroy the folder object
                SDK.PCM_ReleaseWSFolder(m_tFolderInfo.ptHandle);
                m_bDisposed = true;
            }
        }
        /// <summary>
        /// Finds a file in this folder
        /// </summary>
        public WSFile FindFile(string strName)
        {
            SDK.TWSFileInfo tInfo = new SDK.TWSFileInfo();
            // The returned WSFile holds its own native handle and is disposed separately from this
            // folder.
            SDK.TPCMReturnCode nResult = SDK.PCM_GetWSFolderFile(m_tFolderInfo.ptHandle, strName, ref tInfo);
            m_oWorkspace.Repository.Connection.HandleExceptions();
            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new WSFile(m_oWorkspace, tInfo);
            }
            return null;
        }
        #endregion
        #region Private Members
        private Workspace m_oWorkspace;
        internal SDK.TWSFolderInfo m_tFolderInfo;
        private bool m_bDisposed;
        #endregion
    }
    /// <summary>
    /// Interface to a workspace file object
    /// </summary>
    public class WSFile : IDisposable
    {
        #region Constructors
        /// <summary>
        /// This object owns the native file handle in tFileInfo from here on. Dispose or the
        /// finalizer releases it once.
        /// </summary>
        internal WSFile(Workspace oWorkspace, SDK.TWSFileInfo tFileInfo)
        {
            m_oWorkspace = oWorkspace;
            m_tFileInfo = tFileInfo;
            m_bDisposed = false;
        }
        /// <summary>
        /// Destructor for WSFile class
        /// </summary>
        ~WSFile()
        {
            Dispose(false);
        }
        #endregion
        #region Members
        /// <summary>
        /// Dispose of all of the resources of a WSFile on a TServer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all of the resources of a WSFile on a TServer
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // The flag guards the release because the handle field keeps its value afterwards, so
            // the handle is released at most once.
            if (!m_bDisposed)
            {
                //Destroy the file object
                SDK.PCM_ReleaseWSFile(m_tFileInfo.ptHandle);
                m_bDisposed = true;
            }
        }
        #endregion
        #region Properties
        #region IsCheckedOut
        /// <summary>
        /// Indicates whether this file is checked out in this workspace
        /// Use PCM_GetWSFileCheckOutInfo if you wish to find check out info for a file like this.
        /// </summary>
        public bool IsCheckedOut { get { return (m_tFileInfo.nStatus & (uint)SDK.TPCMFileStates.pcmFileCheckedOut) != 0; } }
        #endregion
        #region StatusFlags
        /// <summary>
        /// Combination of SDK.TPCMFileStates flags
        /// </summary>
        public uint StatusFlags { get { return m_tFileInfo.nStatus; } }
        #endregion
        #region Private Members
        internal Workspace m_oWorkspace;
        /// <summary>
        /// Bit 0 of nStatus decides IsCheckedOut: a status of 3 reads as checked out, while 2 does
        /// not.
        /// </summary>
        internal SDK.TWSFileInfo m_tFileInfo;
        private bool m_bDisposed;
        #endregion
        #endregion
    }
    #endregion
}
