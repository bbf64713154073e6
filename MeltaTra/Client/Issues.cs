/*
 * Wraps an SDK issue query. An Issues list is bound to a repository and either one view id or 0
 * for all issues. It creates its query handle only when Count or an enumeration first needs it,
 * and destroys that handle in Dispose or the finalizer. SDK work on the handle runs under a lock
 * on the repository's connection, so lists sharing a connection do not use it at the same time.
 * Lookups by id or ref bypass the handle and ask the SDK directly. Add builds a new Issue locally
 * after checking the creation action and user.
 */
namespace MeltaTra.Client
{
	using System;
	using System.Collections;
	
	public class Issues : ICollection, IDisposable
	{
		/// <summary>
		/// Zero means no handle has been created yet. IssueQueryHandle creates it, and only Dispose
		/// destroys it.
		/// </summary>
		private IntPtr m_tIssueQueryHandle;
		private Repository m_oRepository;
		private UInt32 m_nViewId;
		private bool m_bDisposed;

		#region Constructors 
        /// <summary>
        /// An empty list with no repository. Count returns 0, enumeration yields nothing, and
        /// Dispose only sets the flag.
        /// </summary>
        public Issues()
		{
            m_tIssueQueryHandle = IntPtr.Zero;
			m_oRepository = null;
			m_bDisposed = false;

		}

		public Issues(Repository oRepository, UInt32 nIssueView)
		{
            m_tIssueQueryHandle = IntPtr.Zero;
			m_oRepository = oRepository;
			m_nViewId = nIssueView;
			m_bDisposed = false;

		}

		public Issues(Repository oRepository)
		{
            m_tIssueQueryHandle = IntPtr.Zero;
			m_oRepository = oRepository;
			m_nViewId=0;
			m_bDisposed = false;
		}
		#endregion
	
		#region Destructor and Dispose
		~Issues()
		{
			// The finalizer path still takes the connection lock inside Dispose before it destroys
			// the handle.
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			// an empty list has no connection and never created a query handle
			if (m_oRepository == null)
			{
				m_bDisposed = true;
				return;
			}

			// thread safe dispose of PCM data
			lock (m_oRepository.Connection)
			{
				if (!m_bDisposed)
				{
                    if (m_tIssueQueryHandle != IntPtr.Zero)
					{
                        SDK.PCM_DestroyIssueQueryHandle(m_tIssueQueryHandle);
                        m_tIssueQueryHandle = IntPtr.Zero;
					}

				    m_bDisposed = true;
				}
			}
		}
		#endregion
		
		#region Operations
		public Issue Add(IssueType oType, Repository oRepository, UserOrGroup oUser, string strActionDescription, UInt32 nActionTime)
		{
            IssueAction oCreationAction = oType.CreationAction;

			// bail if the creation action needs a note or the time field to be filled in... not yet implemented in this sample
			if(oCreationAction.NeedsDescription || oCreationAction.RequiresTime)
			{
				return null;
			}

			if(oUser==null)
			{
				// A null user defaults to the first valid end user of the creation action.
				oUser=oCreationAction.ValidEndUsers[0];
			}
			else
			{
				bool bValidUser = false;

				// The user passes on an exact id match, on any "everyone" entry, or, if not a
				// group, on belonging to a real group in the list. The check at the top ends the
				// loop on the pass after a match.
				foreach(UserOrGroup oValidUser in oCreationAction.ValidEndUsers)
				{
					if(bValidUser)
					{
						break;
					}

					if(oUser.Id == oValidUser.Id)
					{
						bValidUser = true;
					}
					else if(oValidUser.UserType == SDK.TPCMUserType.pcmuserEveryone)
					{
						bValidUser = true;
					}
					else if(oValidUser.UserType == SDK.TPCMUserType.pcmuserReal && oValidUser.IsGroup && !oUser.IsGroup)
					{
						// a user is valid when it belongs to a valid group
						foreach(UInt32 nGroupId in oUser.Groups)
						{
							if(oValidUser.Id == nGroupId)
							{
								bValidUser = true;
								break;
							}
						}
					}
				}

				if(!bValidUser)
				{
					return null;
				}
			}
			
            // The new Issue has id 0, an empty ref, state 0 and review change 0. The description
            // and time are stored on it by SetCreationParams; this method does not submit it to
            // the repository.
            Issue oIssue = new Issue(0, "", oType.Id, 0, oUser.Id, 0, oRepository);
            oIssue.SetCreationParams(strActionDescription, nActionTime);
            return oIssue;
        }

        public Issues All()
        {
            // Returns a fresh list over every issue in the repository, whatever view this list was
            // built on. The new list has its own handle to dispose.
            return new Issues(m_oRepository);
        }

        public Issue ById(UInt32 nIssueId)
        {
            SDK.TIssue oIssue;

            SDK.TPCMReturnCode tRetCode;

            // Locking the shared connection keeps this SDK call from overlapping with other Issues
            // objects that use the same connection.
            lock (m_oRepository.Connection)
            {
                oIssue = new SDK.TIssue();

                tRetCode = SDK.PCM_GetIssueById(m_oRepository.Connection.Handle, ref oIssue, m_oRepository.Id, nIssueId);

                m_oRepository.Connection.HandleExceptions();

                if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
                {
                    return new Issue(
                        oIssue.nId,
                        oIssue.strRef,
                        oIssue.nTypeId,
                        oIssue.nStateId,
                        oIssue.nUserId,
                        oIssue.nReviewChangeId,
                        m_oRepository);
                }
                return null;

            }
        }

        public Issue ByRef(string strIssueRef)
        {
            SDK.TIssue oIssue;
            SDK.TPCMReturnCode tRetCode;

            lock (m_oRepository.Connection)
            {
                oIssue = new SDK.TIssue();

                tRetCode = SDK.PCM_GetIssueByRef(m_oRepository.Connection.Handle, ref oIssue, m_oRepository.Id, strIssueRef);

                m_oRepository.Connection.HandleExceptions();

                if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
                {
                    return new Issue(
                        oIssue.nId,
                        oIssue.strRef,
                        oIssue.nTypeId,
                        oIssue.nStateId,
                        oIssue.nUserId,
                        oIssue.nReviewChangeId,
                        m_oRepository);
                }
                return null;
            }
        }

        // Get an Issues object containing all the issues in the <strViewName> view
        public Issues ByView(string strViewName)
        {
            if(m_oRepository!=null)
            {
                // Parent 0 is passed, but GetByName does not use it, so the view name is matched
                // across the repository.
                IssueViewEnum oIssueViewEnum = new IssueViewEnum(m_oRepository, 0);
                IssueView oView = oIssueViewEnum.GetByName(strViewName);

                // A missing view, or one with id 0, gives an empty Issues with no repository
                // rather than null, so callers can still count and enumerate the result.
                if(oView!=null && oView.Id>0)
                {
                    return new Issues(m_oRepository, oView.Id);
                }
            }
            return new Issues();
        }
		#endregion
		
		#region Properties
		/// indexer allows bracket access to find a issue of any type by ref
		public Issue this[string strIssueRef]
		{
		   get {return ByRef(strIssueRef);}
		}
		
		public Issue this[UInt32 nIssueId]
		{
		   get {return ById(nIssueId);}
		}
    	        
		public int Count
		{
			get {
				Int32 nCount;
				
				if (m_oRepository == null)
				{
					return 0;
				}

				lock( m_oRepository.Connection )
				{
					UInt32 nTempCount = 0;
					// Reading IssueQueryHandle here creates the handle on first use. Monitor locks
					// are reentrant, so its nested lock on the same connection does not block this
					// thread.
					SDK.PCM_GetIssueCount(
						                     m_oRepository.Connection.Handle
						                     , IssueQueryHandle
						                     , ref nTempCount
						                    );
					m_oRepository.Connection.HandleExceptions();
					nCount = (Int32)nTempCount;	
				}
				
				return nCount;
			}
		}
		#endregion
		
		#region ICollection Implementation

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

		/// <summary>
		/// The enumerator shares this list's query handle and keeps the list alive, so only
		/// disposing the list destroys the handle it reads from.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_oRepository == null ? new IssueEnum() : new IssueEnum(m_oRepository, IssueQueryHandle, this);
		}

		#endregion
		
		#region MISC
		unsafe private IntPtr IssueQueryHandle
		{
			get {
				lock( m_oRepository.Connection )
				{
					// After Dispose, every use of the handle, including Count and enumeration,
					// throws ObjectDisposedException.
					if(m_bDisposed==true)
					{
						throw new ObjectDisposedException(this.ToString());
					}

                    if (m_tIssueQueryHandle == IntPtr.Zero)
					{
						// A view id of 0, set by the repository-only constructor, selects the
						// all-issues query.
						if(m_nViewId != 0)
						{
                            m_tIssueQueryHandle = SDK.PCM_CreateIssueQueryHandle(m_oRepository.Connection.Handle, m_oRepository.Id, m_nViewId);
						}
						else
						{
                            m_tIssueQueryHandle = SDK.PCM_CreateAllIssuesQueryHandle(m_oRepository.Connection.Handle, m_oRepository.Id);
						}
				
						m_oRepository.Connection.HandleExceptions();
					}
					return m_tIssueQueryHandle;
				}
			}
		}
		#endregion
	}
}
