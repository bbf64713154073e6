/*
 * Walks the changesets of a native changesets query and turns each record into a changeset object
 * of the right kind. Without a workspace, each record becomes a SubmittedChangeset tied to the
 * given stream, or to a stream looked up in the repository by the record's stream id, with lookups
 * cached per enumerator. With a workspace, the query type picks LocalChangeset or IntegChangeset.
 * Like ChangeItemEnum, it owns a copy of the query handle, fetches the first record while nothing
 * is held and the next one after that, and frees the copy on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
	// Only for internal use by the Changesets class
	public class ChangesetEnum : IEnumerator, IDisposable
	{
		// Properties
		private Stream				m_oStream;
		private Workspace			m_oWorkspace;
		private Repository			m_oRepository;
		private Changeset			m_oCurrent;
		private IntPtr				m_tChangesetsQueryHandle;
		private SDK.TPCMWSChangesType	m_tType;
		/// <summary>
		/// Cache of streams found by id during this walk, so records from the same stream cause
		/// only one repository lookup; it lives only as long as the enumerator.
		/// </summary>
		private Dictionary<UInt32, Stream> m_mapStreams;
		private bool				m_bDisposed;

		// Constructor & Destructor
		internal ChangesetEnum(Stream oStream, Workspace oWorkspace, Repository oRepos, IntPtr tChangesetsQueryHandle, SDK.TPCMWSChangesType tType)
		{
			m_oStream			= oStream;
			m_oWorkspace		= oWorkspace;
			m_oRepository		= oRepos;
			// The copy belongs to this enumerator and is destroyed in Dispose.
			m_tChangesetsQueryHandle = SDK.PCM_CopyChangesetsQueryHandle(tChangesetsQueryHandle);
			m_tType				= tType;
			m_oCurrent			= null;
			m_mapStreams		= new Dictionary<uint, Stream>();
		}

        ~ChangesetEnum()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected virtual so that derived classes can override
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangesetsQueryHandle != IntPtr.Zero)
                {
                    // The handle is service-owned 
                    SDK.PCM_DestroyChangesetsQueryHandle(m_tChangesetsQueryHandle);
                    m_tChangesetsQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        #endregion

		#region IEnumerator Members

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
			SDK.TChangeset tChangeset = new SDK.TChangeset();
			SDK.TPCMReturnCode res;

			// While no changeset is held, the walk starts from the first record; Reset relies on
			// this.
			if (m_oCurrent == null)
				res = SDK.PCM_GetFirstChangeset(Connection.Handle, m_tChangesetsQueryHandle, ref tChangeset);
			else
				res = SDK.PCM_GetNextChangeset(Connection.Handle, m_tChangesetsQueryHandle, ref tChangeset);

			Connection.HandleExceptions();

            if (res == SDK.TPCMReturnCode.pcmSuccess)
            {
                if (m_oWorkspace == null)
                {
                    // for speed reasons don't create streams on workspaces - do it for the others
                    // as they are short lived
                    Stream oStream = m_oStream;
                    if (oStream == null)
                    {
                        // Example: with no fixed stream, the first record with nStreamId 7 calls
                        // Repository.Streams.ById(7) and caches the result, and later records with
                        // id 7 take it from the map. A null lookup is not cached, so it is tried
                        // again for the next record, and the changeset is then built with a null
                        // stream.
                        if ( m_mapStreams.ContainsKey(tChangeset.nStreamId ))
                            oStream = m_mapStreams[tChangeset.nStreamId];
                        else if (m_oRepository != null)
                        {
                           oStream = m_oRepository.Streams.ById(tChangeset.nStreamId );
                           if ( oStream != null )
                              m_mapStreams.Add(tChangeset.nStreamId, oStream);
                        }
                    }
                    m_oCurrent = new SubmittedChangeset(tChangeset, oStream);
                }
                else
                {
                    // Create a local or integ changeset depending on the query type
                    switch (m_tType)
                    {
                        case SDK.TPCMWSChangesType.pcmWSLocalChanges:
                            {
                                m_oCurrent = new LocalChangeset(tChangeset, m_oWorkspace);
                                break;
                            }
                        case SDK.TPCMWSChangesType.pcmWSIntegChanges:
                            {
                                m_oCurrent = new IntegChangeset(tChangeset, m_oWorkspace);
                                break;
                            }
                    }
                }

                return (true);
            }

            return (false);
        }

        public void Reset()
        {
            m_oCurrent = null;
        }

        #endregion

		// Private properties
		private Connection Connection
		{
			get
			{
				// Takes the connection from the stream first, then the repository, then the
				// workspace's stream; with none of them set it returns null.
				if (m_oStream != null)
					return (m_oStream.Repository.Connection);
				else if (m_oRepository != null)
					return (m_oRepository.Connection);
				else if (m_oWorkspace != null)
					return (m_oWorkspace.Stream.Repository.Connection);
				else
					return null;
			}
		}
	}
}
