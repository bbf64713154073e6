/*
 * Reads changesets from a native changesets query and wraps each row as a typed changeset.
 * Changesets builds the query for a stream, a stream or repository plus a change name, a
 * repository plus a change id, or a workspace plus a change type. GetEnumerator hands the stream,
 * workspace, repository and type to a ChangesetEnum that owns a copy of the handle. The enumerator
 * turns rows into SubmittedChangeset when no workspace is set, and into LocalChangeset or
 * IntegChangeset by type otherwise. Each Changeset then reaches its items, linked project items
 * and connection through the stream or workspace it was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MeltaTra.Client
{
    /// <summary>
    /// Like ChangeItemEnum, a null current changeset means the next MoveNext asks the query for its
    /// first row.
    /// </summary>
    public class ChangesetEnum : IEnumerator, IDisposable
    {
        private Changeset m_oCurrent;
        private Stream m_oStream;
        private Workspace m_oWorkspace;
        private Repository m_oRepository;
        private IntPtr m_tChangesetsQueryHandle;
        private SDK.TPCMWSChangesType m_tType;
        /// <summary>
        /// Streams resolved by id during this enumeration, so repository-wide rows from the same
        /// stream need one Streams.ById lookup; only found streams are stored, so an unknown id is
        /// looked up again on every row.
        /// </summary>
        private Dictionary<uint, Stream> m_mapStreams;
        private bool m_bDisposed;

        internal ChangesetEnum(Stream oStream, Workspace oWorkspace, Repository oRepos, IntPtr tChangesetsQueryHandle, SDK.TPCMWSChangesType tType)
        {
            m_oStream = oStream;
            m_oWorkspace = oWorkspace;
            m_oRepository = oRepos;
            // The enumerator owns this copied handle and destroys it in its own Dispose, apart
            // from the collection's handle.
            m_tChangesetsQueryHandle = SDK.PCM_CopyChangesetsQueryHandle(tChangesetsQueryHandle);
            m_tType = tType;
            m_oCurrent = null;
            m_mapStreams = new Dictionary<uint,Stream>();
        }

        ~ChangesetEnum()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// bDisposing is not checked; the handle is released on both paths, and m_bDisposed makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangesetsQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyChangesetsQueryHandle(m_tChangesetsQueryHandle);
                    m_tChangesetsQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        public object Current
        {
            get
            {
                // Reading Current first triggers MoveNext when nothing has been read; null if no
                // row could be read.
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        public bool MoveNext()
        {
            SDK.TChangeset tChange = new SDK.TChangeset();
            SDK.TPCMReturnCode tRet;

            if (m_oCurrent == null)
                tRet = SDK.PCM_GetFirstChangeset(Connection.Handle, m_tChangesetsQueryHandle, ref tChange);
            else
                tRet = SDK.PCM_GetNextChangeset(Connection.Handle, m_tChangesetsQueryHandle, ref tChange);

            // Errors are handled before the code is tested; any other return code, including the
            // end of the rows, ends iteration with false.
            Connection.HandleExceptions();
            if (tRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                // No workspace means a stream or repository query. If no stream was given, each
                // row's stream is resolved from the repository by its stream id and may stay null
                // if the repository has no such stream.
                if (m_oWorkspace == null)
                {
                    Stream oStream = m_oStream;
                    if (oStream == null)
                    {
                        if (m_mapStreams.ContainsKey(tChange.nStreamId))
                        {
                            oStream = m_mapStreams[tChange.nStreamId];
                        }
                        else if (m_oRepository != null)
                        {
                            oStream = m_oRepository.Streams.ById(tChange.nStreamId);
                            if (oStream != null)
                                m_mapStreams.Add(tChange.nStreamId, oStream);
                        }
                    }

                    m_oCurrent = new SubmittedChangeset(tChange, oStream);
                }
                else
                {
                    // Only the local and integration types produce a changeset here; a workspace
                    // row is wrapped with the workspace and no stream.
                    switch (m_tType)
                    {
                        case SDK.TPCMWSChangesType.pcmWSLocalChanges:
                            {
                                m_oCurrent = new LocalChangeset(tChange, m_oWorkspace);
                                break;
                            }
                        case SDK.TPCMWSChangesType.pcmWSIntegChanges:
                            {
                                m_oCurrent = new IntegChangeset(tChange, m_oWorkspace);
                                break;
                            }
                    }
                }

                return true;
            }

            return false;
        }

        public void Reset()
        {
            // MoveNext then restarts from the first row.
            m_oCurrent = null;
        }

        /// <summary>
        /// Tried in the order stream, repository, workspace; with none set this yields null.
        /// </summary>
        private Connection Connection
        {
            get
            {
                if (m_oStream != null)
                    return m_oStream.Repository.Connection;
                else if (m_oRepository != null)
                    return m_oRepository.Connection;
                else if (m_oWorkspace != null)
                    return m_oWorkspace.Stream.Repository.Connection;
                else
                    return null;
            }
        }
    }

    /// <summary>
    /// Holds one row plus where it came from: submitted changesets have a stream and no workspace,
    /// workspace changesets the reverse; m_tType picks how Items queries the change.
    /// </summary>
    public class Changeset
    {
        internal SDK.TChangeset m_tChange;
        private SDK.TPCMWSChangesType m_tType;
        private Stream m_oStream;
        private Workspace m_oWorkspace;
        
        internal Changeset(SDK.TChangeset tChange, Stream oStream, Workspace oWorkspace, SDK.TPCMWSChangesType tType)
        {
            m_tChange = tChange;
            m_oStream = oStream;
            m_oWorkspace = oWorkspace;
			m_tType = tType;
        }

        public uint Id           { get { return m_tChange.nId; } }
        public string IdString   { get { return m_tChange.strId; } }
        public uint ClientId     { get { return m_tChange.nClientId; } }
        public uint RefNo        { get { return m_tChange.nRefNo; } }
        public Stream Stream     { get { return m_oStream; } }
        public Workspace Workspace { get { return m_oWorkspace; } }
        /// <summary>
        /// Built straight from the row; unlike ChangeItem.Timestamp nothing checks for a zero date,
        /// so a zero year, month or day makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime Timestamp { get { return new DateTime(m_tChange.oTimestamp.nYear, m_tChange.oTimestamp.nMonth, m_tChange.oTimestamp.nDay, m_tChange.oTimestamp.nHour, m_tChange.oTimestamp.nMinute, m_tChange.oTimestamp.nSecond); } }
        public string Description { get { return m_tChange.strDescription; } }
        public string BriefDescription { get { return m_tChange.strBriefDescription; } }
        public string ClientName { get { return m_tChange.strClientName; } }

        /// <summary>
        /// A mapping id of 0 marks the change that created the stream.
        /// </summary>
        public bool IsStreamCreationChange { get { return m_tChange.nMappingId == 0; } }

		public bool IsMergeChange { get { return m_tChange.bIsMergeChange; } }

        public ChangeItems Items
        {
            get
            {
                if ( m_oWorkspace == null )  // otherwise the ChangeItems constructor blows up
                    return new ChangeItems(this, m_tChange.strId);

                // Workspace changesets pass the id for local changes and the reference number for
                // integration changes; any other type returns null. Each read creates a new
                // ChangeItems holding a native handle until it is disposed or finalized.
                switch (m_tType)
                {
                    case SDK.TPCMWSChangesType.pcmWSLocalChanges:
                        return new ChangeItems(this, m_tType, m_tChange.nId);
                    case SDK.TPCMWSChangesType.pcmWSIntegChanges:
                        return new ChangeItems(this, m_tType, m_tChange.nRefNo);
                }

                return null;
            }
        }

        public ProjectItems LinkedProjectItems
        {
            get
            {
                // A new ProjectItems is built on every read.
                return new ProjectItems(this);
            }
        }

        /// <summary>
        /// Stream first, then the workspace's stream; LocalChangeset's submit methods handle errors
        /// through this.
        /// </summary>
        internal Connection Connection
        {
            get
            {
                if (m_oStream != null)
                    return m_oStream.Repository.Connection;
                else if (m_oWorkspace != null)
                    return m_oWorkspace.Stream.Repository.Connection;
                else
                    return null;
            }
        }
    }

    /// <summary>
    /// Owns one changesets query; the constructor chosen fixes which of stream, repository or
    /// workspace is set, which in turn decides the kind of changeset the enumeration yields.
    /// </summary>
    public class Changesets : ICollection, IEnumerable, IDisposable
    {
        private Stream m_oStream;
        private Workspace m_oWorkspace;
        private Repository m_oRepository;
        private IntPtr m_tChangesetsQueryHandle;		// the underlying ChangesetsQuery handle
        private SDK.TPCMWSChangesType m_tType;
        private bool m_bDisposed;

        protected internal Changesets(Stream oStream)
        {
            m_bDisposed = false;
            m_oStream = oStream;
            // All changesets of one stream, selected by repository id and stream id; with no
            // workspace set, rows become SubmittedChangeset objects carrying this stream.
            m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetsQueryHandle(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, m_oStream.Id);
            m_oStream.Repository.Connection.HandleExceptions();
        }

        protected internal Changesets(Stream oStream, string strChangeName)
        {
            m_bDisposed = false;
            m_oStream = oStream;
            // Name lookup within the stream's repository; rows are given this stream rather than
            // one resolved from their own stream id.
            m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForName(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, strChangeName);
            m_oStream.Repository.Connection.HandleExceptions();
        }

        protected internal Changesets(Repository oRepos, string strChangeName)
        {
            m_bDisposed = false;
            m_oRepository = oRepos;
            // Repository form: no stream is set, so each row's stream is resolved from its stream
            // id while enumerating.
            m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForName(m_oRepository.Connection.Handle, m_oRepository.Id, strChangeName);
            m_oRepository.Connection.HandleExceptions();
        }

        protected internal Changesets(Repository oRepos, uint nChangeId)
        {
            m_bDisposed = false;
            m_oRepository = oRepos;
            // Same as the name form but selects the change by numeric id.
            m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForId(m_oRepository.Connection.Handle, m_oRepository.Id, nChangeId);
            m_oRepository.Connection.HandleExceptions();
        }

        internal Changesets(Workspace oWorkspace, SDK.TPCMWSChangesType tType)
        {
            m_oWorkspace = oWorkspace;
            m_tType = tType;
            m_bDisposed = false;
            // Workspace form; m_tType decides whether rows become local or integration changesets,
            // and the other constructors leave it at its default because the enumerator reads it
            // only when a workspace is set.
            m_tChangesetsQueryHandle = SDK.PCM_CreateWSChangesetsQueryHandle(oWorkspace.Stream.Repository.Connection.Handle, oWorkspace.Handle, tType);
            oWorkspace.Stream.Repository.Connection.HandleExceptions();
        }

        ~Changesets()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Releases the native handle on Dispose and on finalization; later calls are no-ops, and
        /// ChangesetsQueryHandle then throws.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangesetsQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyChangesetsQueryHandle(m_tChangesetsQueryHandle);
                    m_tChangesetsQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Same resolution order as the enumerator's: stream, repository, then workspace; null if
        /// none is set.
        /// </summary>
        public Connection Connection
        {
            get
            {
                if (m_oStream != null)
                    return m_oStream.Repository.Connection;
                else if ( m_oRepository != null )
                    return m_oRepository.Connection;
                else if ( m_oWorkspace != null )
                    return m_oWorkspace.Stream.Repository.Connection;
                else
                    return null;
            }
        }

        /// <summary>
        /// Each lookup below runs a full fresh enumeration of the native query; foreach disposes
        /// the enumerator and its copied handle, even on an early return. Null when no Id matches.
        /// </summary>
        public Changeset ById(uint nId)
        {
            foreach (Changeset oChange in this)
            {
                if (oChange.Id == nId)
                    return oChange;
            }

            return null;
        }

        /// <summary>
        /// Compares IdString with ordinal string equality, so case matters; null when nothing
        /// matches.
        /// </summary>
        public Changeset ByName(string strName)
        {
            foreach (Changeset oChange in this)
            {
                if (oChange.IdString == strName)
                    return oChange;
            }

            return null;
        }

        /// <summary>
        /// Walks every row and keeps the last one; null for an empty query.
        /// </summary>
        public Changeset GetLast()
        {
            Changeset oChangeset = null;

            foreach (Changeset oChangeTmp in this)
            {
                oChangeset = oChangeTmp;
            }

            return oChangeset;
        }

        public LocalChangeset Default
        {
            get
            {
                // The foreach casts each element to LocalChangeset, so this fits only a workspace
                // local-changes collection; any other element type throws InvalidCastException.
                // Returns the first row flagged as default, or null.
                foreach (LocalChangeset oChange in this)
                {
                    if (oChange.IsDefault)
                        return oChange;
                }

                return null;
            }
        }

        // ICollection
        public int Count
        {
            get
            {
                uint nCount = 0;
                // Queried afresh on each read and converted from the SDK's unsigned count.
                SDK.PCM_GetChangesetCount(Connection.Handle, ChangesetsQueryHandle, ref nCount);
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
            // Through ChangesetsQueryHandle this throws ObjectDisposedException after Dispose;
            // otherwise it passes all the context the enumerator needs to pick changeset types.
            return new ChangesetEnum(m_oStream, m_oWorkspace, m_oRepository, ChangesetsQueryHandle, m_tType);
        }

        private IntPtr ChangesetsQueryHandle
        {
            get
            {
                if (m_bDisposed)
                    throw new ObjectDisposedException(ToString());

                return m_tChangesetsQueryHandle;
            }
            set
            {
                if (m_bDisposed)
                    throw new ObjectDisposedException(ToString());

                m_tChangesetsQueryHandle = value;
            }
        }
    }

    /// <summary>
    /// Wrapper around a changeset holding local changes in a workspace
    /// </summary>
    public class LocalChangeset : Changeset
    {
        /// <summary>
        /// Called by changeset constructor, not to be used directly
        /// </summary>
        /// <param name="tChange">Change structure, normalised and provided byt server</param>
        /// <param name="oWorkspace">Workspace that provied the changesets</param>
        internal LocalChangeset(SDK.TChangeset tChange, Workspace oWorkspace)
            : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSLocalChanges) { }

        /// <summary>
        /// Submit back onto the stream of origin
        /// </summary>
        /// <param name="strDescription">Description of the submit</param>
        /// <returns>True if successful</returns>
        public bool Submit(string strDescription)
        {
            // Success means the pcmSuccess code; HandleExceptions runs afterwards whatever the
            // result.
            bool bReturn = SDK.PCM_SubmitChanges(
                Workspace.Handle,
                IdString,
                strDescription) == SDK.TPCMReturnCode.pcmSuccess;
            Connection.HandleExceptions();
            return bReturn;
        }

        /// <summary>
        /// Submit a changeset with the date/time and user of the orignal submit.
        /// </summary>
        /// <param name="strDescription">Description of the submit</param>
        /// <param name="strUser">The user for the orignal submit</param>
        /// <param name="tDateTime">The date and time for the orignal submit</param>
        /// <returns>True if successful</returns>
        public bool SubmitAsImport(string strDescription, string strUser, DateTime tDateTime)
        {
            // The DateTime is converted into the SDK's date struct before the call.
            SDK.TDateTime tNewDateTime = new SDK.TDateTime(tDateTime);
            bool bReturn = SDK.PCM_SubmitImportChanges(
                Workspace.Handle,
                IdString,
                strDescription,
                strUser,
                tNewDateTime) == SDK.TPCMReturnCode.pcmSuccess;
            Connection.HandleExceptions();
            return bReturn;
        }

        /// <summary>
        /// Is this a default changeset
        /// </summary>
        public bool IsDefault
        {
            get { return m_tChange.bIsDefault; }
        }
    }

    /// <summary>
    /// Workspace changeset for integration changes; its Items query uses the reference number.
    /// </summary>
    public class IntegChangeset : Changeset
    {
        internal IntegChangeset(SDK.TChangeset tChange, Workspace oWorkspace)
            : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSIntegChanges) { }
    }

    public class SubmittedChangeset : Changeset
    {
        /// <summary>
        /// Carries the local-changes type value, but with no workspace Items takes the stream query
        /// by id string, so the type is never read.
        /// </summary>
        internal SubmittedChangeset(SDK.TChangeset tChange, Stream oStream)  : base(tChange, oStream, null, SDK.TPCMWSChangesType.pcmWSLocalChanges) { }
    }
}
