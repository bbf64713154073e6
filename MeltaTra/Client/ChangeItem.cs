/*
 * Wraps the file and folder changes of a changeset, read row by row from a native change query.
 * ChangeItems creates the query handle from either the changeset's stream and change id string, or
 * its workspace, change type and number. Each enumeration gets a ChangeItemEnum that holds its own
 * handle from PCM_CopyChangeQueryHandle, walks the rows with first/next calls and wraps each row
 * in a ChangeItem. ChangeItem only reads the row it was given, and goes back to the changeset's
 * stream, or its workspace's stream, to resolve revisions, file types and the connection. Both
 * handle-owning classes release their handle on Dispose or on finalization.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
    /// <summary>
    /// The position lives in the native query: a null m_oCurrent means not started, so the next
    /// MoveNext asks for the first row, otherwise for the next one.
    /// </summary>
    public class ChangeItemEnum : IEnumerator, IDisposable
    {
        private ChangeItem m_oCurrent;
        private Changeset m_oChangeset;
        private IntPtr m_tChangeQueryHandle;
        private bool m_bDisposed;

        /// <summary>
        /// Takes its own handle through PCM_CopyChangeQueryHandle, so this enumerator's Dispose
        /// destroys that handle and not the one ChangeItems holds.
        /// </summary>
        protected internal ChangeItemEnum(Changeset oChangeset, IntPtr tChangeQueryHandle)
        {
            m_oChangeset = oChangeset;
            m_tChangeQueryHandle = SDK.PCM_CopyChangeQueryHandle(tChangeQueryHandle);
            m_oCurrent = null;
        }

        ~ChangeItemEnum()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// bDisposing is not consulted: the native handle is released whether this is called from
        /// Dispose or the finalizer, and m_bDisposed turns any later call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangeQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyChangeQueryHandle(m_tChangeQueryHandle);
                    m_tChangeQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Reading Current before any MoveNext fetches the first row itself; if that fetch fails,
        /// null is returned.
        /// </summary>
        public object Current
        {
            get
            {
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        public bool MoveNext()
        {
            SDK.TChangeItem tItem = new SDK.TChangeItem();
            SDK.TPCMReturnCode tRet;

            // A null current item, at the start or after Reset, restarts from the first row; the
            // native cursor carries the position used by the next-row call.
            if (m_oCurrent == null)
                tRet = SDK.PCM_GetFirstChangeItem(Connection.Handle, m_tChangeQueryHandle, ref tItem);
            else
                tRet = SDK.PCM_GetNextChangeItem(Connection.Handle, m_tChangeQueryHandle, ref tItem);

            // Connection errors are handled before the return code is looked at; any code other
            // than pcmSuccess, including the end of the rows, ends the enumeration with false.
            Connection.HandleExceptions();
            if (tRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new ChangeItem(m_oChangeset, tItem);

                return true;
            }

            return false;
        }

        public void Reset()
        {
            // Clearing the current item is all Reset needs, because MoveNext treats null as the
            // start and asks the query for its first row again.
            m_oCurrent = null;
        }

        /// <summary>
        /// Prefers the changeset's own stream; a workspace changeset has none, so the workspace's
        /// stream supplies the repository connection.
        /// </summary>
        private Connection Connection
        {
            get
            {
                if (m_oChangeset.Stream != null)
                    return m_oChangeset.Stream.Repository.Connection;
                else
                    return m_oChangeset.Workspace.Stream.Repository.Connection;
            }
        }
    }

    public class ChangeItem
    {
        private SDK.TChangeItem m_tItem;
        private Changeset m_oChangeset;
        /// <summary>
        /// Numbered to match SDK.TPCMChangeItemType values so that ImagePath can cast the row's
        /// type to it.
        /// </summary>
        private enum TItemType
        {
            itemtypeAdd = 0,
            itemtypeEdit = 1,
            itemtypeAddFolder = 2,
            itemtypeDelete = 3,
            itemtypeDeleteFolder = 4
        }

        internal ChangeItem(Changeset oChangeset, SDK.TChangeItem tChangeItem)
        {
            m_oChangeset = oChangeset;
            m_tItem = tChangeItem;
        }

        public uint ChangeID { get { return m_tItem.nChangeID; } }
        public string ChangeIDString { get { return m_tItem.strChangeID; } }
        public uint Item { get { return m_tItem.nItem; } }
        public SDK.TPCMChangeItemType Type { get { return m_tItem.nType; } }
        public uint FolderID { get { return m_tItem.tFolderID; } }
        public uint FileID { get { return m_tItem.tFileID; } }
        public string Path { get { return m_tItem.strPath; } }
        public string RenamePath { get { return m_tItem.strRenamePath; } }

        /// <summary>
        /// A server revision of 0 means there is none. Otherwise the file is looked up by path in
        /// the changeset's stream (a workspace changeset's: the workspace's), and null comes back
        /// if no file has that path.
        /// </summary>
        public StreamFileRev ServerBaseRevision
        {
            get
            {
                if (m_tItem.nServerBaseRevision == 0)
                    return null;

                StreamFile oFile = (Changeset.Stream ?? Changeset.Workspace.Stream).FileByPath(m_tItem.strPath);
                if (oFile != null)
                {
                    return oFile.Revisions.ByRevision(m_tItem.nServerBaseRevision);
                }

                return null;
            }
        }

        /// <summary>
        /// Same path lookup as ServerBaseRevision, using the server new revision number; 0 or a
        /// path with no file gives null.
        /// </summary>
        public StreamFileRev ServerNewRevision
        {
            get
            {
                if (m_tItem.nServerNewRevision == 0)
                    return null;

                StreamFile oFile = (Changeset.Stream ?? Changeset.Workspace.Stream).FileByPath(m_tItem.strPath);
                if (oFile != null)
                {
                    return oFile.Revisions.ByRevision(m_tItem.nServerNewRevision);
                }

                return null;
            }
        }
        public uint LocalBaseRevision { get { return m_tItem.nLocalBaseRevision; } }
        public uint LocalNewRevision { get { return m_tItem.nLocalNewRevision; } }

        public DateTime Timestamp 
        { get 
            { 
                // Only file items carry a timestamp, and a zero year is treated as none; both
                // cases return default DateTime (year 1), which DisplayTime still formats for a
                // file item.
                if ( m_tItem.bFileType && m_tItem.oTimestamp.nYear > 0 )
                    return new DateTime(m_tItem.oTimestamp.nYear, m_tItem.oTimestamp.nMonth, m_tItem.oTimestamp.nDay, m_tItem.oTimestamp.nHour, m_tItem.oTimestamp.nMinute, m_tItem.oTimestamp.nSecond);
                return new DateTime();
            } 
        }

        public string DisplayTime { get { if ( m_tItem.bFileType ) return Timestamp.ToString(); return string.Empty; } }

        public FileType FileType 
        { 
            get 
            {
                // An empty MIME type means no file type; otherwise the lookup goes to the
                // repository of the changeset's stream, or of its workspace's stream.
                if (m_tItem.strMIMEType.Length == 0)
                    return null;

                return (Changeset.Stream ?? Changeset.Workspace.Stream).Repository.LookupFileType(m_tItem.strMIMEType);
            } 
        }

        public bool Reinstate { get { return m_tItem.bReinstate; } }
        public bool Merge { get { return m_tItem.bMerge; } }
        public uint LockFlags { get { return m_tItem.dwLockFlags; } }
        public bool IsFileType { get { return m_tItem.bFileType; } }

        public string DisplayRevision 
        { 
            get 
            {
                // For files the local new revision wins and the local base revision is the
                // fallback: new 0 and base 5 gives "5", new 7 and base 5 gives "7"; folders, or
                // both 0, give an empty string.
                if (m_tItem.bFileType)
                {
                    if (m_tItem.nLocalNewRevision > 0)
                        return m_tItem.nLocalNewRevision.ToString();
                    else if (m_tItem.nLocalBaseRevision > 0)
                        return m_tItem.nLocalBaseRevision.ToString();
                }
                  
                return string.Empty;
            } 
        }

        public string ImagePath
        {
            get
            {
                // Starts from the delete-folder image, so a type value with no matching case still
                // maps to it.
                string strImagePath = "images/itemtypeDeleteFolder.GIF";

                switch ( (TItemType) m_tItem.nType)
                {
                    case TItemType.itemtypeAdd:            strImagePath = "images/itemtypeAdd.GIF";                break;
                    case TItemType.itemtypeEdit:           strImagePath = "images/itemtypeEdit.GIF";               break;
                    case TItemType.itemtypeDelete:         strImagePath = "images/itemtypeDelete.GIF";             break;
                    case TItemType.itemtypeAddFolder:      strImagePath = "images/itemtypeAddFolder.GIF";          break;
                    case TItemType.itemtypeDeleteFolder:   strImagePath = "images/itemtypeDeleteFolder.GIF";       break;                   
                }

                return strImagePath;
            }
        }

        public Changeset Changeset { get { return m_oChangeset; } }
    }


    /// <summary>
    /// Collection view over one native change query; its own handle stays open for Count, and each
    /// enumerator works on a copy of it.
    /// </summary>
    public class ChangeItems : ICollection, IEnumerable, IDisposable
    {
        private Changeset m_oChangeset;
        private IntPtr m_tChangeQueryHandle;		// the underlying ChangeQuery handle
        private bool m_bDisposed;

        internal ChangeItems(Changeset oChangeset, string strChangeId)
        {
            m_oChangeset = oChangeset;
            m_bDisposed = false;
            // This form needs the changeset's Stream, whose repository id, together with the
            // change id string, selects the change.
            m_tChangeQueryHandle = SDK.PCM_CreateChangeQueryHandle(Connection.Handle, m_oChangeset.Stream.Repository.Id, strChangeId);
            Connection.HandleExceptions();
        }

        internal ChangeItems(Changeset oChangeset, SDK.TPCMWSChangesType tType, uint nChangeID)
        {
            m_oChangeset = oChangeset;
            m_bDisposed = false;
            // Workspace form: the change is picked by workspace handle, change type and a number;
            // Changeset.Items passes the id for local changes and the reference number for
            // integration changes.
            m_tChangeQueryHandle = SDK.PCM_CreateWSChangeQueryHandle(Connection.Handle, oChangeset.Workspace.Handle, tType, nChangeID);
            Connection.HandleExceptions();
        }

        ~ChangeItems()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangeQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyChangeQueryHandle(m_tChangeQueryHandle);
                    m_tChangeQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Linear search over a fresh enumeration that matches the item number, not ChangeID;
        /// foreach disposes the enumerator and its copied handle, even on the early return. Null if
        /// nothing matches.
        /// </summary>
        public ChangeItem ById(uint nId)
        {
            foreach (ChangeItem oItem in this)
            {
                if (oItem.Item == nId)
                    return oItem;
            }

            return null;
        }

        // ICollection
        public int Count
        {
            get
            {
                uint nCount = 0;
                // Asks the native query on every read; nothing is cached.
                SDK.PCM_GetChangeItemCount(Connection.Handle, ChangeQueryHandle, ref nCount);
                Connection.HandleExceptions();
                return (int)nCount;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
        }

        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        // IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Goes through ChangeQueryHandle, so enumerating a disposed collection throws
            // ObjectDisposedException.
            return new ChangeItemEnum(m_oChangeset, ChangeQueryHandle);
        }

        private Connection Connection
        {
            get
            {
                if (m_oChangeset.Stream != null)
                    return m_oChangeset.Stream.Repository.Connection;
                else
                    return m_oChangeset.Workspace.Stream.Repository.Connection;
            }
        }

        /// <summary>
        /// Guards every use of the raw handle after Dispose, where the field itself has already
        /// been reset to zero.
        /// </summary>
        private IntPtr ChangeQueryHandle
        {
            get
            {
                if (m_bDisposed)
                    throw new ObjectDisposedException(ToString());

                return m_tChangeQueryHandle;
            }
            set
            {
                if (m_bDisposed)
                    throw new ObjectDisposedException(ToString());

                m_tChangeQueryHandle = value;
            }
        }

    }
}
