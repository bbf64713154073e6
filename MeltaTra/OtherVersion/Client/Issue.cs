using System;
using System.Linq;

namespace MeltaTra.Client
{
    /// <summary>
    /// Represents a PCM issue
    /// </summary>
    public class Issue: IDisposable
    {

		#region Members

        /// <summary>
        /// Id of the issue
        /// </summary>
        private uint m_nId;

        /// <summary>
        /// Reference for the issue
        /// </summary>
        private string m_strRef;

        /// <summary>
        /// Id of the type of issue
        /// </summary>
        private uint m_nTypeId;

        /// <summary>
        /// Id of the state of the issue
        /// </summary>
        private uint m_nStateId;

        /// <summary>
        /// Id of the user associated with this issue, the owner
        /// </summary>
        private uint m_nUserId;

        /// <summary>
        /// Stays 0 for issues made by Issues.Add; otherwise it is the value given by the lookup
        /// that built this object.
        /// </summary>
        private uint m_nReviewChangeId;

        /// <summary>
        /// The repository that this issue is part of
        /// </summary>
        private Repository m_oRepository;

        /// <summary>
        /// Handle used when updating an issue
        /// </summary>
        private IntPtr m_oValuesForSave;

        /// <summary>
        /// Whether or not about to start update/create
        /// </summary>
        private bool m_bStartedUpdate;

        /// <summary>
        /// Whether or not Dispose has been called
        /// </summary>
        private bool m_bDisposed;


        /// <summary>
        /// Only PCM_CreateNewIssue reads these, when UpdateIssueValues runs on an issue whose Id is
        /// still 0; SetCreationParams sets them.
        /// </summary>
        private string m_strCreationDescription;
        private uint m_nCreationTime;

		#endregion

		#region Construct & Destruct

        /// <summary>
        /// An id of 0 marks an issue not yet stored, so UpdateIssueValues creates it instead of
        /// updating it.
        /// </summary>
        public Issue(uint nId, string strRef, uint nTypeId, uint nStateId, uint nUserId, uint nReviewChangeId, Repository oRepository)
        {
            this.m_nId = nId;
            this.m_strRef = strRef;
            this.m_nTypeId = nTypeId;
            this.m_nStateId = nStateId;
            this.m_nUserId = nUserId;
            this.m_nReviewChangeId = nReviewChangeId;
            this.m_oRepository = oRepository;
            this.m_bStartedUpdate = false;
            this.m_bDisposed = false;
        }

        /// <summary>
        /// Runs only if Dispose was never called, so a value handle left open by an unfinished
        /// update is still released.
        /// </summary>
        ~Issue()
        {
            Dispose(false);
        }

        /// <summary>
        /// Tidy up the issue
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of any resources that have been allocated 
        /// </summary>
        /// <param name="bDisposing">Whether called from Dispose rather than the finalizer</param>
        protected virtual void Dispose(bool bDisposing)
        {
            // Makes repeated calls harmless; the native value handle is destroyed at most once.
            if (!m_bDisposed)
            {
                // free the relevant pointers
                if (ValuesForSave != IntPtr.Zero)
                {
                    // ValuesForSave can be read here because m_bDisposed is set only afterwards;
                    // once it is set, that property throws.
                    DestroyIssueValueHandle();
                }

                m_bStartedUpdate = false;

                m_bDisposed = true;
            }
        }


		#endregion


        /// <summary>
        /// Gets the Id of the issue
        /// </summary>
		public uint Id
		{
			get { return m_nId; }
		}

		/// <summary>
		/// get the connection that this issue is part of
		/// </summary>
		public Connection Connection
		{
			get
			{
				return m_oRepository.Connection;
			}
		}

		/// <summary>
		/// Gets the repository that this issue is part of
		/// </summary>
		public Repository Repository
		{
			get
			{
				return m_oRepository;
			}
		}

        /// <summary>
        /// Gets the reference of the issue
        /// </summary>
        public string Ref
        {
            get { return m_strRef; }
        }

        /// <summary>
        /// Gets the type of the issue
        /// </summary>
        public IssueType Type
        {
            get
            {
                // Each read builds a new type enumerator and queries again; nothing is cached.
                IssueTypeEnum oTypes = new IssueTypeEnum(m_oRepository.Connection);

                return oTypes.GetById(m_nTypeId);
            }
        }

        /// <summary>
        /// Gets the fields of the issue
        /// </summary>
        public IssueFields Fields
        {
            get
            {
                return new IssueFields(m_oRepository.Connection, m_nTypeId);
            }
        }

        /// <summary>
        /// Gets the named field from this issue
        /// </summary>
        /// <param name="strName">The name of the field to get</param>
        /// <param name="bPopulateForIssue">Should the value of the field be populated for this issue</param>
        public IssueField FieldByName(string strName, bool bPopulateForIssue)
        {
            IssueField oField = Fields.ByName(strName);

            if (bPopulateForIssue)
            {
                // Without this the field comes back as taken from the type's field set, with no
                // value read for this issue.
                oField.PopulateForIssue(this);
            }

            return oField;
        }

        /// <summary>
        /// Gets the state of the issue
        /// </summary>
        public IssueState State
        {
            get
            {
                // State ids are looked up within this issue's type, so m_nStateId means something
                // only together with m_nTypeId.
                IssueStateEnum oStates = new IssueStateEnum(m_oRepository.Connection, m_nTypeId);

                return oStates.GetById(m_nStateId);
            }
        }

        public uint ReviewChangeId
        {
            get { return m_nReviewChangeId; }
        }

        /// <summary>
        /// Gets the values for all the fields in the issue
        /// </summary>
        public IssueValues Values
        {
            get
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return new IssueValues(this);
            }
        }

        /// <summary>
        /// Gets the field from the issue that is the Display field
        /// </summary>
        public IssueField DisplayField
        {
            get
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                // get the display field ref for this issue's type
                IssueField oField = Type.DisplayField;

                // populate the field with the correct value for this issue
                oField.PopulateForIssue(this);

                return oField;
            }
        }

        /// <summary>
        /// Gets the user/group associated with this issue
        /// </summary>
        public UserOrGroup Owner
        {
            get
            {
                return new UserOrGroup(m_nUserId, m_oRepository.Connection);
            }
        }

        public uint OwnerId
        {
            get { return m_nUserId; }
        }

        /// <summary>
        /// Add the issue value to the issue
        /// </summary>
        /// <param name="oIssueValue">The value to add</param>
        public bool AddIssueValueForUpdate(IssueValue oIssueValue)
        {
            // The first value opens a native value set; later values go into the same handle until
            // UpdateIssueValues or AbortUpdate releases it.
            if (!m_bStartedUpdate)
            {
                ValuesForSave = StartValueSave();
            }

            SDK.TIssueValue tIssueValue = new SDK.TIssueValue();
			tIssueValue.nFieldValueId = oIssueValue.Id;
			tIssueValue.strFieldValue = oIssueValue.Value;

            SDK.TPCMReturnCode rc = SDK.PCM_AddIssueValueForUpdate(ValuesForSave, ref tIssueValue);
            // Any error from the call is raised before the return code is checked.
            m_oRepository.Connection.HandleExceptions(); 

            if (rc == SDK.TPCMReturnCode.pcmSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Finish updating issue values
        /// </summary>
        public bool UpdateIssueValues()
        {
            // With no values added nothing is sent to the server and the result is false.
            if (!m_bStartedUpdate)
            {
                return false;
            }

            // perform the update or create
            SDK.TPCMReturnCode rc = SDK.TPCMReturnCode.pcmFailure;
            
            
            // Id 0 means the issue came from Issues.Add; the create call writes the new id into
            // m_nId, so later saves take the update path.
            if (Id > 0)
            {
                rc = SDK.PCM_UpdateIssueValues(m_oRepository.Connection.Handle,
                                                            m_oRepository.Id,
                                                            m_nId,
                                                            ValuesForSave);
                m_oRepository.Connection.HandleExceptions(); 

            }
            else
            {
                rc = SDK.PCM_CreateNewIssue(m_oRepository.Connection.Handle,
                                                                    m_oRepository.Id,
                                                                    m_nTypeId,
                                                                    ValuesForSave,
                                                                    m_nUserId,
                                                                    m_strCreationDescription,
                                                                    m_nCreationTime,
                                                                    ref m_nId);
                m_oRepository.Connection.HandleExceptions();

            }
        

            // The value handle is released whether the save succeeded or not, so after a failure
            // the values must be added again.
            DestroyIssueValueHandle();
            m_oRepository.Connection.HandleExceptions();


            // The next AddIssueValueForUpdate then opens a fresh value set.
            m_bStartedUpdate = false;

            if (rc == SDK.TPCMReturnCode.pcmSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Discards the values added so far without sending them; does nothing if no update was
        /// started.
        /// </summary>
        public void AbortUpdate()
        {
            if (m_bStartedUpdate == true)
            {
                DestroyIssueValueHandle();

                m_bStartedUpdate = false;
            }
        }

        /// <summary>
        /// Start a value save for this issue
        /// </summary>
        private IntPtr StartValueSave()
        {
            // Set before the native call, so the flag is already true if that call fails.
            m_bStartedUpdate = true;

            IntPtr oValuesForSave = SDK.PCM_StartIssueSave();
            m_oRepository.Connection.HandleExceptions();

            return oValuesForSave;
        }

        /// <summary>
        /// Invalidate the handle for the issue
        /// </summary>
        private void DestroyIssueValueHandle()
        {
            SDK.PCM_DestroyIssueValuesHandle(ValuesForSave);

            // Zeroed so Dispose does not destroy the same handle again.
            ValuesForSave = IntPtr.Zero;
        }

        /// <summary>
        /// The value to save
        /// </summary>
        public IntPtr ValuesForSave
        {
            // Throws after disposal, for internal callers as well.
            get
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                return m_oValuesForSave;
            }

            set
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(this.ToString());
                }

                m_oValuesForSave = value;
            }
        }

        /// <summary>
        /// Only stores the values; they are sent when UpdateIssueValues creates the issue.
        /// </summary>
        protected internal void SetCreationParams(string strActionDescription, uint nActionTime)
        {
            m_strCreationDescription = strActionDescription;
            m_nCreationTime = nActionTime;
        }

        /// <summary>
        /// Performs the given action on this issue. If the given new owner is null then the first valid user is assumed
        /// </summary>
        /// <param name="oAction">The action to perform</param>
        /// <param name="oNewOwner">The new user to own the action, any actions that require a new owner</param>
        /// <param name="strActionDescription">The description to attach to the action performed</param>
        /// <param name="nActionTime">The time for which the action should be recorded</param>
        /// <returns>Success or failure</returns>
        public bool PerformAction(IssueAction oAction, UserOrGroup oNewOwner, string strActionDescription, uint nActionTime)
        {
            // if not new owner has been supplied then get the first valid end user
            if (oNewOwner == null && oAction.ValidEndUsers.Count > 0)
            {
                // With no owner given, the first valid end user of the action becomes the new
                // owner; an action with none keeps the current owner.
                oNewOwner = oAction.ValidEndUsers[0];
            }

            SDK.TPCMReturnCode rc = SDK.PCM_PerformIssueAction(m_oRepository.Connection.Handle,
                                                                m_oRepository.Id,
                                                                m_nId,
                                                                oAction.Id,
                                                                oNewOwner != null ? oNewOwner.Id : m_nUserId,
                                                                strActionDescription,
                                                                nActionTime);
            m_oRepository.Connection.HandleExceptions(); 

            return (rc == SDK.TPCMReturnCode.pcmSuccess);
        }
    }
}
