using System;
using System.Collections;

namespace MeltaTra.Client
{
    /// <summary>
    /// Live .NET wrapper, immutable information about a file revision
    /// </summary>
    public class StreamFileRev
    {
        #region Properties
        /// <summary>
        /// Access the file object
        /// </summary>
        public StreamFile File { get { return m_oFile; } }
        /// <summary>
        /// Access the revision number
        /// </summary>
        public uint Revision { get { return m_tRev.nRevision; } }
        /// <summary>
        /// Access the file type
        /// </summary>
        public FileType FileType { get { return m_oFile.Stream.Repository.LookupFileType(m_tRev.pszFileType); } }
        /// <summary>
        /// Access the content of this file revision
        /// </summary>
        public unsafe FileRevStream Content
        {
            get
            {
                // Each read opens a new native read stream, so every access returns a separate
                // FileRevStream. The result is null when the call gives back no handle.
                IntPtr hReadStream = SDK.PCM_OpenStreamFileRev(m_oFile.Stream.Repository.Connection.Handle, m_oFile.Stream.Repository.Id, m_oFile.Stream.Id, m_tRev.nFileID, m_tRev.nRevision);
                m_oFile.Stream.Repository.Connection.HandleExceptions();

                if (hReadStream != IntPtr.Zero)
                {
                    return new FileRevStream(hReadStream);
                }

                return null;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The revision record is stored as received and is never reassigned.
        /// </summary>
        internal StreamFileRev(StreamFile oFile, SDK.TPCMStreamFileRev tRev)
        {
            m_oFile = oFile;
            m_tRev = tRev;
        }
        #endregion
        #region Private Members
        private StreamFile m_oFile;
        private SDK.TPCMStreamFileRev m_tRev;
        #endregion
    }
    /// <summary>
    /// Provides access to history of a file in a stream
    /// </summary>
    public class StreamFileRevs : IEnumerable, IEnumerator, IDisposable
    {
        #region Properties
        /// <summary>
        /// Access the head revision of this file in the specified stream
        /// </summary>
        public StreamFileRev Head
        {
            get
            {
                // foreach uses this object's shared cursor. The enumerator is this IDisposable
                // object, so leaving the loop disposes it and releases the query handle, even on
                // the early return. One Revisions object therefore serves a single lookup or pass.
                foreach (StreamFileRev oRev in this)
                {
                    // HeadRevNo is an int and Revision is a uint, and both widen to long for this
                    // test. A negative HeadRevNo therefore never matches.
                    if (oRev.Revision == m_oFile.HeadRevNo)
                    {
                        return oRev;
                    }
                }
                return null;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// This object owns tQueryHandle from here on, and Dispose or the finalizer destroys it. A
        /// null m_oCurrent marks a cursor that has not fetched anything yet.
        /// </summary>
        internal StreamFileRevs(StreamFile oFile, IntPtr tQueryHandle)
        {
            m_oFile = oFile;
            m_tQueryHandle = tQueryHandle;
            m_oCurrent = null;
        }
        /// <summary>
        /// Stream file revisions destructor
        /// </summary>
        ~StreamFileRevs()
        {
            // If Dispose was never called, this path still releases the native query handle.
            Dispose(false);
        }
        #endregion
        #region Members
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        public void Dispose()
        {
          Dispose(true);
          GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // The handle is zeroed after it is destroyed, so a second Dispose does nothing.
            if (m_tQueryHandle != IntPtr.Zero)
            {
                //Destroy the query object
                SDK.PCM_DestroyStreamFileRevQueryHandle(m_tQueryHandle);
                m_tQueryHandle = IntPtr.Zero;
            }
        }
        #endregion
        #region IEnumerable Implementation
        /// <summary>
        /// Access to the IEnumerator for this object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // This returns the object itself rather than a new enumerator. All loops over one
            // object share one cursor, and a nested loop advances the outer one.
            return this;
        }
        #endregion
        #region IEnumerator Implementation
        /// <summary>
        /// Returns the item at the current index, will move onto the first if the query has never been executed
        /// </summary>
        public object Current
        {
            get
            {
                // Null means either not started or past the end, and in both cases this fetches
                // the first revision again.
                if (m_oCurrent == null)
                {
                    MoveNext();
                }
                return m_oCurrent;
            }
        }
        /// <summary>
        /// Moves to the next item, returns false if there are no more items
        /// </summary>
        public bool MoveNext()
        {
            SDK.TPCMReturnCode nResult;

            SDK.TPCMStreamFileRev tRev = new SDK.TPCMStreamFileRev();

            // A null current item selects GetFirst. After the last revision MoveNext leaves it
            // null, so the next call starts over from the first revision instead of staying at the
            // end.
            if (m_oCurrent == null)
            {
                nResult = SDK.PCM_GetFirstStreamFileRev(m_oFile.Stream.Repository.Connection.Handle, m_tQueryHandle, ref tRev);
            }
            else
            {
                // The current item is cleared before fetching, so any result other than OK leaves
                // none and MoveNext returns false.
                m_oCurrent = null;
                nResult = SDK.PCM_GetNextStreamFileRev(m_oFile.Stream.Repository.Connection.Handle, m_tQueryHandle, ref tRev);
            }
            // HandleExceptions runs whatever the return code, before the result is tested.
            m_oFile.Stream.Repository.Connection.HandleExceptions();
            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new StreamFileRev(m_oFile, tRev);
            }

            return m_oCurrent != null;
        }
        /// <summary>
        /// Resets the enumerator, calling Current on the next pass will return the first object
        /// </summary>
        public void Reset()
        {
            // Only the cursor is cleared. The query handle is kept, and the next MoveNext calls
            // GetFirst on it.
            m_oCurrent = null;
        }
        #endregion
        #region Members
        /// <summary>
        /// Find a file revision by revision number
        /// </summary>
        public StreamFileRev ByRevision(uint nRevision)
        {
            // This is the same shared-cursor foreach as Head, so it also disposes this object when
            // the loop ends. It returns null if no revision matches.
            foreach (StreamFileRev oRev in this)
            {
                if (oRev.Revision == nRevision)
                {
                    return oRev;
                }
            }
            return null;
        }
        #endregion
        #region Private Members
        private StreamFile m_oFile;
        private IntPtr m_tQueryHandle;
        private StreamFileRev m_oCurrent;
        #endregion
    }
    /// <summary>
    /// Interface to a folder in a stream
    /// </summary>
    public class StreamFolder
    {
        #region Properties
        #region Stream
        private readonly Stream m_oStream;

        /// <summary>
        /// Where this folder is located
        /// </summary>
        public Stream Stream { get { return m_oStream; } }
        #endregion
        #region Path
        private readonly string m_strPath;

        /// <summary>
        /// Gets the fully-qualified path of the folder
        /// </summary>
        public string Path { get { return m_strPath; } }
        #endregion
        #region SubFolders
        /// <summary>
        /// Gets a sub-folder query object for the child folders of this folder
        /// </summary>
        public unsafe StreamFolders SubFolders
        {
            get
            {
                // Each access creates a new native query handle owned by the returned
                // StreamFolders, which should be disposed after use. The result is null when no
                // handle comes back.
                IntPtr hQuery = SDK.PCM_CreateStreamFolderQueryHandle(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, m_oStream.Id, m_strPath);
                m_oStream.Repository.Connection.HandleExceptions();

                if (hQuery != IntPtr.Zero)
                {
                    return new StreamFolders(m_oStream, m_strPath, hQuery);
                }

                return null;
            }
        }
        #endregion
        #region Files
        /// <summary>
        /// Gets a file query object for the child files of this folder
        /// </summary>
        public unsafe StreamFiles Files
        {
            get
            {
                // As with SubFolders, each access returns a new StreamFiles with its own query
                // handle, or null.
                IntPtr hQuery = SDK.PCM_CreateStreamFileQueryHandle(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, m_oStream.Id, m_strPath);
                m_oStream.Repository.Connection.HandleExceptions();

                if (hQuery != IntPtr.Zero)
                {
                    return new StreamFiles(m_oStream, m_strPath, hQuery);
                }

                return null;
            }
        }
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// strPath is the folder's full path in the stream. Children build their paths by appending
        /// "/" and their own name to it.
        /// </summary>
        protected internal StreamFolder(Stream oStream, string strPath)
        {
            m_oStream = oStream;
            m_strPath = strPath;
        }
        #endregion
    }
    /// <summary>
    /// Collections of StreamFolder items as returned by StreamFolder.SubFolders
    /// </summary>
    public class StreamFolders : IEnumerable, IEnumerator, IDisposable
    {
        #region Constructors
        /// <summary>
        /// This object owns tQueryHandle from here on. strPath is the parent folder's path and is
        /// used to build the child paths.
        /// </summary>
        protected internal StreamFolders(Stream oStream, string strPath, IntPtr tQueryHandle)
        {
            m_oStream = oStream;
            m_strPath = strPath;
            m_tQueryHandle = tQueryHandle;
            m_oCurrent = null;
        }
        /// <summary>
        /// Stream folders destructor
        /// </summary>
        ~StreamFolders()
        {
            Dispose(false);
        }
        #endregion
        #region Members
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_tQueryHandle != IntPtr.Zero)
            {
                //Destroy the query object
                SDK.PCM_DestroyStreamFolderQueryHandle(m_tQueryHandle);
                m_tQueryHandle = IntPtr.Zero;
            }
        }
        #endregion
        #region IEnumerable Implementation
        /// <summary>
        /// Access to the IEnumerator for this object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // This returns itself, so loops share one cursor, and foreach disposes this object and
            // its query handle when the loop ends.
            return this;
        }
        #endregion
        #region IEnumerator Implementation
        /// <summary>
        /// Returns the item at the current index, will move onto the first if the query has never been executed
        /// </summary>
        public object Current
        {
            get
            {
                if (m_oCurrent == null)
                {
                    MoveNext();
                }
                return m_oCurrent;
            }
        }
        /// <summary>
        /// Moves to the next item, returns false if there are no more items
        /// </summary>
        public bool MoveNext()
        {
            SDK.TPCMReturnCode nResult;

            SDK.TPCMStreamFolder tFolder = new SDK.TPCMStreamFolder();

            // A null current item selects GetFirst, so after the last folder the next MoveNext
            // begins again from the first.
            if (m_oCurrent == null)
            {
                nResult = SDK.PCM_GetFirstStreamFolder(m_oStream.Repository.Connection.Handle, m_tQueryHandle, ref tFolder);
            }
            else
            {
                // The current item is cleared first, so a result other than OK ends the sequence.
                m_oCurrent = null;
                nResult = SDK.PCM_GetNextStreamFolder(m_oStream.Repository.Connection.Handle, m_tQueryHandle, ref tFolder);
            }

            m_oStream.Repository.Connection.HandleExceptions();

            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                // The child path is the parent path, "/", then the name: "/src" and "lib" give
                // "/src/lib". An empty parent path gives "/lib".
                string strPath = String.Format("{0}/{1}", m_strPath, tFolder.pszName);
                m_oCurrent = new StreamFolder(m_oStream, strPath);
            }

            return m_oCurrent != null;
        }
        /// <summary>
        /// Resets the enumerator, calling Current on the next pass will return the first object
        /// </summary>
        public void Reset()
        {
            m_oCurrent = null;
        }
        #endregion
        #region Private Members
        private readonly Stream m_oStream;
        private readonly string m_strPath;
        private IntPtr m_tQueryHandle;
        private StreamFolder m_oCurrent;
        #endregion
    }
    /// <summary>
    /// Provides access to information about a file
    /// </summary>
    public class StreamFile
    {
        #region Properties
        #region Stream
        /// <summary>
        /// Provides access to the stream this file object belongs to
        /// </summary>
        public Stream Stream { get { return m_oStream; } }
        #endregion
        #region Name
        /// <summary>
        /// Gets the name of this file
        /// </summary>
        public string Name { get { return m_tFile.pszName; } }
        #endregion
        #region Path
        /// <summary>
        /// Gets the fully-qualified path of this file in the stream
        /// </summary>
        public string Path { get { return m_strPath; } }
        #endregion
        #region HeadRevNo
        /// <summary>
        /// Access to the current revision number in the specified stream
        /// </summary>
        public int HeadRevNo { get { return (int)m_tFile.nHeadRev; } }
        #endregion
        #region Timestamp
        /// <summary>
        /// Gets the time that the file was last changed in the specified stream
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                // The value is built from the record's separate fields with
                // DateTimeKind.Unspecified. An out-of-range field, such as a zero month or day,
                // makes the DateTime constructor throw ArgumentOutOfRangeException.
                return new DateTime(m_tFile.tModTime.nYear, m_tFile.tModTime.nMonth, m_tFile.tModTime.nDay,
                                    m_tFile.tModTime.nHour, m_tFile.tModTime.nMinute, m_tFile.tModTime.nSecond);
            }
        }
        #endregion
        #region Revisions
        /// <summary>
        /// Access to the revisions query object for this file in the specified stream
        /// </summary>
        public unsafe StreamFileRevs Revisions
        {
            get
            {
                // Each access creates a new revision query owned by the returned StreamFileRevs,
                // which should be disposed after use. The result is null when no handle comes
                // back.
                IntPtr hQuery = SDK.PCM_CreateStreamFileRevQueryHandle(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, m_oStream.Id, m_tFile.nId);
                m_oStream.Repository.Connection.HandleExceptions();

                if (hQuery != IntPtr.Zero)
                {
                    return new StreamFileRevs(this, hQuery);
                }

                return null;
            }
        }
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// strPath is the file's full path, which StreamFiles builds from the folder path and the
        /// file name.
        /// </summary>
        internal StreamFile(Stream oStream, string strPath, SDK.TPCMStreamFile tFile)
        {
            m_oStream = oStream;
            m_strPath = strPath;
            m_tFile = tFile;
        }
        #endregion
        #region Private Members
        private Stream m_oStream;
        private string m_strPath;
        private SDK.TPCMStreamFile m_tFile;
        #endregion
    }
    /// <summary>
    /// Collections of StreamFile items as returned by StreamFolder.Files
    /// </summary>
    public class StreamFiles : IEnumerable, IEnumerator, IDisposable
    {
        #region Constructors
        internal StreamFiles(Stream oStream, string strPath, IntPtr tQueryHandle)
        {
            m_oStream = oStream;
            m_strPath = strPath;
            m_tQueryHandle = tQueryHandle;
            m_oCurrent = null;
        }
        /// <summary>
        /// Stream files destructor
        /// </summary>
        ~StreamFiles()
        {
            Dispose(false);
        }
        #endregion
        #region Members
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of all of the resources of a query on a TServer
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_tQueryHandle != IntPtr.Zero)
            {
                //Destroy the query object
                SDK.PCM_DestroyStreamFileQueryHandle(m_tQueryHandle);
                m_tQueryHandle = IntPtr.Zero;
            }
        }
        #endregion
        #region IEnumerable Implementation
        /// <summary>
        /// Access to the IEnumerator for this object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // This returns itself, so loops share one cursor, and foreach disposes this object and
            // its query handle when the loop ends.
            return this;
        }
        #endregion
        #region IEnumerator Implementation
        /// <summary>
        /// Returns the item at the current index, will move onto the first if the query has never been executed
        /// </summary>
        public object Current
        {
            get
            {
                if (m_oCurrent == null)
                {
                    MoveNext();
                }
                return m_oCurrent;
            }
        }
        /// <summary>
        /// Moves to the next item, returns false if there are no more items
        /// </summary>
        public bool MoveNext()
        {
            SDK.TPCMReturnCode nResult;

            SDK.TPCMStreamFile tFile = new SDK.TPCMStreamFile();

            // A null current item selects GetFirst, so after the last file the next MoveNext
            // restarts from the first.
            if (m_oCurrent == null)
            {
                nResult = SDK.PCM_GetFirstStreamFile(m_oStream.Repository.Connection.Handle, m_tQueryHandle, ref tFile);
            }
            else
            {
                m_oCurrent = null;
                nResult = SDK.PCM_GetNextStreamFile(m_oStream.Repository.Connection.Handle, m_tQueryHandle, ref tFile);
            }
            m_oStream.Repository.Connection.HandleExceptions();

            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                // The full path is the folder path, "/", then the name: "/src" and "a.cs" give
                // "/src/a.cs".
                string strPath = string.Format("{0}/{1}", m_strPath, tFile.pszName);
                m_oCurrent = new StreamFile(m_oStream, strPath, tFile);
            }

            return m_oCurrent != null;
        }
        /// <summary>
        /// Resets the enumerator, calling Current on the next pass will return the first object
        /// </summary>
        public void Reset()
        {
            m_oCurrent = null;
        }
        #endregion

        #region Private Members
        private Stream m_oStream;
        private string m_strPath;
        private IntPtr m_tQueryHandle;
        private StreamFile m_oCurrent;
        #endregion
    }
}
