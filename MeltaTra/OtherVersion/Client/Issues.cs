using System;
using System.Collections.Generic;
using System.Collections;

namespace MeltaTra.Client
{
    /// <summary>
    /// Represents a set of issues in a PCM repository
    /// </summary>
    public class Issues: ICollection, IEnumerable, IDisposable
    {
        #region Members

        /// <summary>
        /// The pointer to the issue query handle
        /// </summary>
        private IntPtr m_tIssueQueryHandle;

        /// <summary>
        /// The repository this issues set is for
        /// </summary>
        private Repository m_oRepository;

        /// <summary>
        /// The id of the view to use
        /// </summary>
        private uint m_nViewId;

        /// <summary>
        /// Whether or not Dispose has been called
        /// </summary>
        private bool m_bDisposed;

        #endregion

        #region Construct/Destruct

        /// <summary>
        /// Empty constructor that should not be used explicitly
        /// </summary>
        public Issues()
        {
            // No repository is set; ByView returns a set built this way when it cannot find the
            // named view.
            m_tIssueQueryHandle = IntPtr.Zero;
            m_oRepository = null;
            m_bDisposed = false;
        }

        /// <summary>
        /// Contructor for conneting to the given view in the given repository
        /// </summary>
        /// <param name="oRepository">The repository to get issues from</param>
        /// <param name="nIssueView">The id of the view to use</param>
        public Issues(Repository oRepository, uint nIssueView)
        {
            m_tIssueQueryHandle = IntPtr.Zero;
            m_oRepository = oRepository;
            m_nViewId = nIssueView;
            m_bDisposed = false;
        }

        /// <summary>
        /// Constructor for the Issues object, takes the repository to get issues from
        /// and uses the standard all issues view
        /// </summary>
        /// <param name="oRepository">The repository to get issues from</param>
        public Issues(Repository oRepository)
        {
            m_tIssueQueryHandle = IntPtr.Zero;
            m_oRepository = oRepository;
            // View id 0 makes IssueQueryHandle build an all-issues query instead of a view query.
            m_nViewId = 0;
            m_bDisposed = false;
        }

        /// <summary>
        /// Make sure that we free any resources we own
        /// </summary>
        ~Issues()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clean up the issues set, removing any handles
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        /// <param name="bDisposing">Whether called from Dispose rather than the finalizer</param>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                // free pointers
                if (m_tIssueQueryHandle != IntPtr.Zero)
                {
                    // This set owns the query handle, and enumerators from GetEnumerator receive
                    // that same handle.
                    SDK.PCM_DestroyIssueQueryHandle(m_tIssueQueryHandle);

                    m_tIssueQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Returns null if the creation action needs a description or a time, or if the user may
        /// not own the issue. The issue is not stored until its values are saved with
        /// UpdateIssueValues, and it belongs to oRepository, not to this set's repository.
        /// </summary>
        public Issue Add(IssueType oType, Repository oRepository, UserOrGroup oUser, string strActionDescription, uint nActionTime)
        {
            // first make sure that there is not a description or time
            IssueAction oAction = oType.CreationAction;
            if (oAction.NeedsDescription == true ||
                oAction.RequiresTime == true)
            {
                return null;
            }
            // make sure that the action has the given valid user or a suitable alternative
            if (oUser == null)
            {
                // then just take the first user
                oUser = oAction.ValidEndUsers[0];
            }
            else
            {
                // just check that the action can go to that user
                bool bCanGo = false;

                // A user is accepted on a matching id, on an Everyone entry, or, for a user that
                // is not a group, when one of its group ids matches a group entry whose user type
                // is unknown.
                foreach (UserOrGroup oCheckUser in oAction.ValidEndUsers)
                {
                    // A match found in one pass ends the loop at the start of the next.
                    if (bCanGo)
                    {
                        break;
                    }

                    if (oUser.Id == oCheckUser.Id)
                    {
                        // matched
                        bCanGo = true;
                    }
                    else if (oCheckUser.UserType == SDK.TPCMUserType.pcmuserEveryone)
                    {
                        bCanGo = true;
                    }
                    else if (oCheckUser.UserType == SDK.TPCMUserType.pcmuserUnknown &&
                                oCheckUser.IsGroup &&
                                oUser.IsGroup == false)
                    {
                        // checking that this user is in the other group
                        foreach (uint nGroupId in oUser.Groups)
                        {
                            if (oCheckUser.Id == nGroupId)
                            {
                                bCanGo = true;
                                break;
                            }
                        }
                    }
                }

                if (!bCanGo)
                {
                    return null;
                }
            }


            // if it did not fail then create the issue
            Issue oIssue = new Issue(0, "", oType.Id, 0, oUser.Id, 0, oRepository);
            // The description and time are kept for the create call.
            oIssue.SetCreationParams(strActionDescription, nActionTime);

            return oIssue;
        }

        /// <summary>
        /// Get the issues set that includes all issues
        /// </summary>
        public Issues All()
        {
            // This ignores this set's view and returns a new set with its own query handle.
            return new Issues(m_oRepository);
        }

        /// <summary>
        /// Get the named issue in the repository, based on the id
        /// </summary>
        /// <param name="nIssueId">The id of the issue</param>
        public Issue ById(uint nIssueId)
        {
            SDK.TIssue tIssue = new SDK.TIssue();

			// Errors are raised first; a non-success code gives null rather than an exception.
			SDK.TPCMReturnCode rc = SDK.PCM_GetIssueById(m_oRepository.Connection.Handle, ref tIssue, m_oRepository.Id, nIssueId);
			m_oRepository.Connection.HandleExceptions(); 

			Issue oIssue = null;
			if (rc == SDK.TPCMReturnCode.pcmSuccess)
			{
				oIssue = new Issue(tIssue.nId,
					tIssue.strRef,
					tIssue.nTypeId,
					tIssue.nStateId,
					tIssue.nUserId,
                    tIssue.nReviewChangeId,
					m_oRepository);
			}

			return oIssue;
        }

        /// <summary>
        /// Get the named issue in the repository, based on the reference
        /// </summary>
        /// <param name="strIssueRef">The reference of the issue</param>
        public Issue ByRef(string strIssueRef)
        {
            SDK.TIssue tIssue = new SDK.TIssue();

            // Same rule as ById: a non-success code gives null.
            SDK.TPCMReturnCode rc = SDK.PCM_GetIssueByRef(m_oRepository.Connection.Handle, ref tIssue, m_oRepository.Id, strIssueRef);
            m_oRepository.Connection.HandleExceptions(); 

            Issue oIssue = null;
            if (rc == SDK.TPCMReturnCode.pcmSuccess)
            {
                oIssue = new Issue(tIssue.nId,
                    tIssue.strRef,
                    tIssue.nTypeId,
                    tIssue.nStateId,
                    tIssue.nUserId,
                    tIssue.nReviewChangeId,
                    m_oRepository);
            }

            return oIssue;
        }

        /// <summary>
        /// Find the view that matches the given view name and get the issues set for that view
        /// </summary>
        public Issues ByView(string strViewName)
        {

            // get the set of views
            if (m_oRepository != null)
            {
                IssueViewEnum oViews = new IssueViewEnum(m_oRepository, 0);
                // find the right view
                IssueView oView = oViews.GetByName(strViewName);

                // A view id of 0 counts as not found.
                if (oView != null && oView.Id > 0)
                {
                    return new Issues(m_oRepository, oView.Id);
                }
            }

            // failed to find the named view, return empty set of issues
            return new Issues();
        }

        /// <summary>
        /// Get the requested Issue
        /// </summary>
        public Issue this[String strIssueRef]
        {
            get
            {
                // may be null if the issueref can not be found
                return this.ByRef(strIssueRef);
            }
        }

        /// <summary>
        /// Get the Requested Issue
        /// </summary>
        public Issue this[uint nIssueId]
        {
            get
            {
                // may be null if the issue id can not be found
                return this.ById(nIssueId);
            }
        }

        #region ICollection Implementation

        /// <summary>
        /// Get the number of issues in the set
        /// </summary>
        public int Count
        {
            get
            {
                uint nCount = 0;
                // The empty set from ByView has no repository and no issues.
                if (m_oRepository == null)
                    return 0;

                // The return code is ignored; the count comes back through the ref argument, which
                // starts at 0.
                SDK.PCM_GetIssueCount(m_oRepository.Connection.Handle, IssueQueryHandle, ref nCount);
                m_oRepository.Connection.HandleExceptions(); 

                // In an unchecked context a count above int.MaxValue would come out negative.
                return (int)nCount;
            }
        }

        /// <summary>
        /// Copying the set of issues to an array is not supported; does nothing
        /// </summary>
        /// <param name="array">Ignored</param>
        /// <param name="index">Ignored</param>
        public void CopyTo(Array array, int index)
        {
        }

        /// <summary>
        /// Get whether or not the set is thread safe
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Get the object to use for thread synchronisation
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Get an enumerator for the issues
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // The enumerator gets this set's own query handle, which is destroyed when this set is
            // disposed, and keeps this set alive.
            return m_oRepository == null ? new IssueEnum() : new IssueEnum(m_oRepository, IssueQueryHandle, this);
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Get the current issue handle
        /// </summary>
        private IntPtr IssueQueryHandle
        {
            get
            {
                // Count and GetEnumerator both come through here, so they throw once the set is
                // disposed.
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                // The query is created on first use and reused afterwards.
                if (m_tIssueQueryHandle == IntPtr.Zero)
                {
                    if (m_nViewId != 0)
                    {
                        m_tIssueQueryHandle = SDK.PCM_CreateIssueQueryHandle(m_oRepository.Connection.Handle,
                                                                                m_oRepository.Id,
                                                                                m_nViewId);
                    }
                    else
                    {
                        m_tIssueQueryHandle = SDK.PCM_CreateAllIssuesQueryHandle(m_oRepository.Connection.Handle,
                                                                                    m_oRepository.Id);
                    }

                    m_oRepository.Connection.HandleExceptions(); 
                }

                return m_tIssueQueryHandle;
            }
        }
        #endregion
    }
}
