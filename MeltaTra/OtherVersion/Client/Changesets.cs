/*
 * Exposes a native changesets query as a collection. Each constructor builds the query handle from
 * a different scope: all changesets of a stream, a change name in a stream's repository or in a
 * repository, a change id in a repository, or a workspace's changes of one type. Each raises any
 * connection error at once. Enumeration passes the stream, workspace, repository and type to
 * ChangesetEnum, which copies the handle, so ById, ByName, GetLast and Default each run a full
 * walk of the query. Dispose destroys the handle, after which ChangesetsQueryHandle throws
 * ObjectDisposedException.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	public class Changesets : ICollection, IDisposable
	{
		// Properties
		private Stream				m_oStream;
		private Workspace			m_oWorkspace;
		private Repository			m_oRepository;
		private IntPtr				m_tChangesetsQueryHandle;
		/// <summary>
		/// Set only by the workspace constructor. The other constructors leave the default, which
		/// ChangesetEnum ignores because it uses the type only when a workspace is set.
		/// </summary>
		private SDK.TPCMWSChangesType m_tType;
		private bool				m_bDisposed;

		// Constructors & Destructor
		protected internal Changesets(Stream oStream)
		{
			m_bDisposed = false;
			m_oStream = oStream;
			m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetsQueryHandle(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, m_oStream.Id);
			m_oStream.Repository.Connection.HandleExceptions();
		}
		protected internal Changesets(Stream oStream, string strChangeName)
		{
			m_bDisposed = false;
			m_oStream = oStream;
			// The name query is scoped by the stream's repository id, not by the stream itself.
			m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForName(m_oStream.Repository.Connection.Handle, m_oStream.Repository.Id, strChangeName);
			m_oStream.Repository.Connection.HandleExceptions();
		}
		protected internal Changesets(Repository oRepos, string strChangeName)
		{
			m_bDisposed = false;
			m_oRepository = oRepos;
			m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForName(m_oRepository.Connection.Handle, m_oRepository.Id, strChangeName);
			m_oRepository.Connection.HandleExceptions();
		}
		protected internal Changesets(Repository oRepos, UInt32 nChangeId)
		{
			m_bDisposed = false;
			m_oRepository = oRepos;
			m_tChangesetsQueryHandle = SDK.PCM_CreateChangesetQueryHandleForId(m_oRepository.Connection.Handle, m_oRepository.Id, nChangeId);
			m_oRepository.Connection.HandleExceptions();
		}
		
        internal Changesets(Workspace oWorkspace, SDK.TPCMWSChangesType tType)
		{
			m_oWorkspace = oWorkspace;
			m_tType = tType;
			m_bDisposed = false;
			m_tChangesetsQueryHandle = SDK.PCM_CreateWSChangesetsQueryHandle(oWorkspace.Stream.Repository.Connection.Handle, 
				oWorkspace.Handle, tType);
			oWorkspace.Stream.Repository.Connection.HandleExceptions();
		}

        ~Changesets()
        {
            Dispose(false);
        }

        // Public Methods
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

		// General properties
		public Connection Connection
		{
			get
			{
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

		// Overloaded properties
		public Changeset ById(UInt32 nId)
		{
			foreach (Changeset oChangeset in this)
			{
				// Returns the first changeset with a matching Id, or null. foreach disposes the
				// enumerator and its handle copy even on early return.
				if (oChangeset.Id == nId)
					return (oChangeset);
			}
			
			return null;
		}
		
		public Changeset ByName(string strName)
		{
			foreach (Changeset oChangeset in this)
			{
				// Exact, case-sensitive comparison of IdString with the given name.
				if (oChangeset.IdString == strName)
					return (oChangeset);
			}
			
			return null;
		}

        public Changeset GetLast()
        {
            Changeset oChangeset = null;

            // Walks the whole query to keep the final changeset, and returns null when the query
            // yields none.
            foreach (Changeset oChangeTmp in this)
            {
                oChangeset = oChangeTmp;
            }

            return (oChangeset);
        }
		
		public LocalChangeset Default
		{
			get
			{
				// The foreach casts each element to LocalChangeset, so this is meant for a
				// collection of local workspace changes; any element that is not a LocalChangeset
				// throws InvalidCastException. Returns the first default changeset, or null.
				foreach (LocalChangeset oChange in this)
				{
					if (oChange.IsDefault)
						return (oChange);
				}
					
				return null;
			}
		}

		// Other public members
		public int Count 
		{
			get
			{
				uint nChangesetCount = 0;
				// The count comes straight from the SDK rather than from enumeration.
				SDK.PCM_GetChangesetCount(Connection.Handle, ChangesetsQueryHandle, ref nChangesetCount);
				Connection.HandleExceptions();
				
				return ((int) nChangesetCount);
			}
		}
		
		public void CopyTo(Array array, int index)
		{
		}
		
		public bool IsSynchronized 
		{
			get
			{
				return false;
			}
		}
		
		public object SyncRoot 
		{
			get
			{
				return this;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Reading ChangesetsQueryHandle here makes a disposed collection throw instead of
			// handing out a zero handle.
			return (new ChangesetEnum(m_oStream, m_oWorkspace, m_oRepository, ChangesetsQueryHandle, m_tType));
		}


		// Private properties
		private IntPtr ChangesetsQueryHandle
		{
			get
			{
				if (m_bDisposed) 
				{
					throw new ObjectDisposedException(this.ToString());
				}
				else
				{
					return m_tChangesetsQueryHandle;
				}
			}								
			set
			{
				if (m_bDisposed) 
				{
					throw new ObjectDisposedException(this.ToString());
				}
				else
				{
					m_tChangesetsQueryHandle = value;
				}
			}								
		}
	}
} //MeltaTra.Client
