/*
 * Represents one issue in a repository and stages field value changes for it in a native value
 * handle. AddIssueValueForUpdate opens that handle on its first call and appends to it.
 * UpdateIssueValues sends the batch, either as an update of an existing issue or as a new issue,
 * and then destroys the handle; AbortUpdate and Dispose destroy it without sending.
 * m_bStartedUpdate and the handle field together mark whether a batch is open. Type, State, Fields
 * and DisplayField query the shared Connection afresh on each read, and UpdateIssueValues and
 * PerformAction lock that Connection object around their SDK calls.
 */
using System;

namespace MeltaTra.Client
{
    public class Issue : IDisposable
    {
        /// <summary>
        /// Zero marks an issue not yet created: UpdateIssueValues takes the create path while this
        /// is zero and the update path once it is above zero.
        /// </summary>
        private uint m_nId;
        private string m_strRef;
        private uint m_nTypeId;
        private uint m_nStateId;
        private uint m_nUserId;
        private uint m_nReviewChangeId;
        private Repository m_oRepository;
        /// <summary>
        /// Handle of the open value batch, or IntPtr.Zero when none is open; m_bStartedUpdate tells
        /// whether a batch was started.
        /// </summary>
        private IntPtr m_oValuesForSave;
        private bool m_bStartedUpdate;
        private bool m_bDisposed;
        private string m_strCreationDescription;
        private uint m_nCreationTime;

        //---------------------------------------------------------------
        public Issue( uint	nId, 		
                string		strRef,	
                uint 		nTypeId,
                uint 		nStateId,
                uint		nUserId,
                uint		nReviewChangeId,
                Repository	oRepository )
        {
            m_nId = nId;
            m_strRef = strRef;
            m_nTypeId = nTypeId;
            m_nStateId = nStateId;
            m_nUserId = nUserId;
            m_nReviewChangeId = nReviewChangeId;
            m_oRepository = oRepository;
            m_bStartedUpdate = false;
            m_bDisposed = false;
        }

        //---------------------------------------------------------------
        ~Issue()
        {
            Dispose(false);
        }

        //---------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //---------------------------------------------------------------
        protected virtual void Dispose(bool bDisposing)
        {
            // Runs from both Dispose and the finalizer, so an open batch handle is destroyed even
            // if the issue is never disposed explicitly. The handle is read before m_bDisposed is
            // set because ValuesForSave throws once it is.
            if (!m_bDisposed)
            {
                if (ValuesForSave != IntPtr.Zero)
                {
                    DestroyIssueValueHandle();
                }

                m_bStartedUpdate = false;
                m_bDisposed = true;
            }
        }

        //---------------------------------------------------------------
        public uint Id
        {
            get { return m_nId; }
        }

        //---------------------------------------------------------------
        public Connection Connection
        {
            get { return m_oRepository.Connection; }
        }

        //---------------------------------------------------------------
        public Repository Repository
        {
            get { return m_oRepository; }
        }

        //---------------------------------------------------------------
        public string Ref
        {
            get { return m_strRef; }
        }

        //---------------------------------------------------------------
        public IssueType Type
        {
            get 
            {
                // Type, State and Fields each build a new enumerator or collection per read and
                // ask the connection again, so repeated reads cost a lookup each time and never
                // return a cached value.
                IssueTypeEnum oTypes = new IssueTypeEnum(m_oRepository.Connection);
                return oTypes.GetById(m_nTypeId);
            }
        }

        //---------------------------------------------------------------
        public IssueFields Fields
        {
            get 
            {
                return new IssueFields(m_oRepository.Connection, m_nTypeId);
            }
        }

        //---------------------------------------------------------------
        public IssueField FieldByName(string strName, bool bPopulateForIssue)
        {
            // Fields is a new collection on every call, so the returned field is a fresh object,
            // and binding it to this issue does not affect fields handed out elsewhere.
            IssueField oField = this.Fields.ByName(strName);
            if (bPopulateForIssue)
            {
                oField.PopulateForIssue(this);
            }
            return oField;
        }
    
        //---------------------------------------------------------------
        public IssueState State
        {
            get
            {
                IssueStateEnum oStates = new IssueStateEnum(m_oRepository.Connection, m_nTypeId);
                return oStates.GetById(m_nStateId);
            }
        }

        //---------------------------------------------------------------
        public uint ReviewChangeId
        {
            get  { return m_nReviewChangeId;  }
        }

        //---------------------------------------------------------------
        public IssueValues Values
        {
            get 
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException( ToString() );
                }
                return new IssueValues(this);
            }
        }

        //---------------------------------------------------------------
        public IssueField DisplayField
        {
            get 
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException( ToString() );
                }

                // Binding here makes the field's Value and IssueValue read this issue's values.
                IssueField oField = Type.DisplayField;
                oField.PopulateForIssue(this);
                return oField;
            }
        }
    
        //---------------------------------------------------------------
        public UserOrGroup Owner
        {
            get 
            {
                // Looks the stored owner id up, as a user first, then as a group.
                return new UserOrGroup(m_nUserId, m_oRepository.Connection);
            }
        }

        //---------------------------------------------------------------
        public uint OwnerId
        {
            get { return m_nUserId; }
        }

        //---------------------------------------------------------------
        public bool AddIssueValueForUpdate(IssueValue oIssueValue)
        {
            // The first value of a batch opens the handle; later calls append to the same handle
            // until UpdateIssueValues or AbortUpdate closes it.
            if (!m_bStartedUpdate)
            {
                ValuesForSave = StartValueSave();
            }

            // Only the field value id and the text are copied into the SDK struct. The return code
            // decides the result only after HandleExceptions has had its chance to throw.
            SDK.TIssueValue tIssueValue = new SDK.TIssueValue();
            tIssueValue.nFieldValueId = oIssueValue.Id;
            tIssueValue.strFieldValue = oIssueValue.Value;

            SDK.TPCMReturnCode errCode = SDK.PCM_AddIssueValueForUpdate(ValuesForSave, ref tIssueValue);
            m_oRepository.Connection.HandleExceptions();

            if (errCode == SDK.TPCMReturnCode.pcmSuccess )
            {
                return true;
            }


            return false;
        }

        //---------------------------------------------------------------
        public bool UpdateIssueValues()
        {
            lock (m_oRepository.Connection)
            {
                // With no batch open there is nothing to send, so false is returned and no SDK
                // call is made.
                if (!m_bStartedUpdate)
                {
                    return false;
                }

                SDK.TPCMReturnCode errCode = SDK.TPCMReturnCode.pcmFailure;

                // Example: an issue built with id 0 takes the create path, which passes m_nId by
                // reference so the SDK can write the new id back. A later batch goes to the update
                // path only if that id is now above zero.
                if (Id > 0)
                {
                    errCode = SDK.PCM_UpdateIssueValues(m_oRepository.Connection.Handle, m_oRepository.Id, m_nId, ValuesForSave);
                    m_oRepository.Connection.HandleExceptions();
                }
                else
                {
                    errCode = SDK.PCM_CreateNewIssue(m_oRepository.Connection.Handle, m_oRepository.Id, m_nTypeId, ValuesForSave,
                        m_nUserId, m_strCreationDescription, m_nCreationTime, ref m_nId);
                    m_oRepository.Connection.HandleExceptions();
                }

                // The handle is destroyed whether the send succeeded or failed, so a failed batch
                // must be rebuilt from scratch. If HandleExceptions threw above, this step is
                // skipped and the batch stays open for AbortUpdate or Dispose.
                DestroyIssueValueHandle();
                m_oRepository.Connection.HandleExceptions();

                m_bStartedUpdate = false;
                if (errCode == SDK.TPCMReturnCode.pcmSuccess)
                {
                    return true;
                }

                return false;
            }
        }

        //---------------------------------------------------------------
        public void AbortUpdate()
        {
            // Drops a staged batch without sending it; with no batch open this does nothing.
            if (m_bStartedUpdate)
            {
                DestroyIssueValueHandle();
                m_bStartedUpdate = false;
            }
        }

        //---------------------------------------------------------------
        private IntPtr StartValueSave()
        {
            // Set before the native call, so a throw from HandleExceptions still leaves the update
            // marked as started, with its handle kept for AbortUpdate or Dispose to destroy.
            m_bStartedUpdate = true;
            IntPtr hIssueUpdate = SDK.PCM_StartIssueSave();
            ValuesForSave = hIssueUpdate;
            m_oRepository.Connection.HandleExceptions();
            return hIssueUpdate;
        }

        //---------------------------------------------------------------
        private void DestroyIssueValueHandle()
        {
            // Zeroing the field afterwards keeps Dispose from destroying the same handle a second
            // time.
            SDK.PCM_DestroyIssueValuesHandle(ValuesForSave);
            ValuesForSave = IntPtr.Zero;
        }

        //---------------------------------------------------------------
        public IntPtr ValuesForSave
        {
            get 
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                return m_oValuesForSave;
            }
            set 
            {
                if (m_bDisposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                m_oValuesForSave = value; 
            }
        }

        //---------------------------------------------------------------
        protected internal void SetCreationParams(string strActionDescription, uint nActionTime)
        {
            // Only stored here; the values take effect when UpdateIssueValues creates the issue
            // and are ignored on the update path.
            m_strCreationDescription = strActionDescription;
            m_nCreationTime = nActionTime;
        }

        //---------------------------------------------------------------
        public bool PerformAction(IssueAction oAction, UserOrGroup oNewOwner, string strActionDescription, uint nActionTime)
        {
            lock (m_oRepository.Connection)
            {
                // A null owner becomes the action's first valid end user. If the action lists
                // none, the issue keeps its current owner.
                if (oNewOwner == null)
                {
                    if (oAction.ValidEndUsers.Count > 0)
                    {
                        oNewOwner = oAction.ValidEndUsers[0];
                    }
                }


                // The id sent is the chosen owner's, or the current owner's when none was chosen.
                // m_nStateId and m_nUserId on this object are left unchanged, so State and Owner
                // still report the values read when the issue was built.
                SDK.TPCMReturnCode tPCMReturnCode = SDK.PCM_PerformIssueAction(m_oRepository.Connection.Handle, m_oRepository.Id, m_nId, oAction.Id,
                    oNewOwner != null ? oNewOwner.Id : m_nUserId, strActionDescription, nActionTime);
                m_oRepository.Connection.HandleExceptions();

                return (tPCMReturnCode == SDK.TPCMReturnCode.pcmSuccess);
            }
        }

        //---------------------------------------------------------------
        public SubmittedChangeset Changeset()
        {
            // Null is returned when the SDK call fails or when Streams.ById gives null for the
            // changeset's stream id.
            SDK.TChangeset tChangeset = new SDK.TChangeset();
            SDK.TPCMReturnCode errCode = SDK.PCM_GetIssueChangeset(m_oRepository.Connection.Handle, m_oRepository.Id, m_nId, ref tChangeset);
            if (errCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                Stream oStream = m_oRepository.Streams.ById(tChangeset.nStreamId);
                if (oStream != null)
                {
                    return new SubmittedChangeset(tChangeset, oStream);
                }
            }

            return null;
        }

        //---------------------------------------------------------------
        public uint TypeId
        {
            get	{ return m_nTypeId; }
        }

        //---------------------------------------------------------------
        public uint StateId
        {
            get {	return m_nStateId; }
        }
    }
}
