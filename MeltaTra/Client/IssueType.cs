/*
 * Exposes the server's issue types through the SDK. IssueTypes hands out one IssueTypeEnum per
 * enumeration; its MoveNext uses a null current type to choose the first or next SDK call and
 * builds an IssueType from each record. An IssueType keeps only the ids of its creation action and
 * display field and resolves them through new enumerators on every read. Its Actions, Fields and
 * States properties return new collections scoped to its id. Each SDK call is followed by
 * Connection.HandleExceptions.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	#region IssueTypes Enumerator
	public class IssueTypeEnum : System.Collections.IEnumerator
	{
		private Connection m_oConnection;
		private IssueType m_oCurrent;
		private IntPtr m_nPos;

		public IssueTypeEnum(Connection oConnect)
		{
			m_oConnection = oConnect;
			m_oCurrent = null;
			m_nPos = new IntPtr(0);
		}

		// get the current issue type
		public object Current
		{
			get
			{	//get the current issueType
				// Reading Current before MoveNext fetches the first type here, so the first record
				// is loaded lazily.
				if(m_oCurrent==null)
				{
					MoveNext();
				}
				return m_oCurrent;
			}	
		}

		public bool MoveNext()
		{
			SDK.TIssueType oIssueType;
			SDK.TPCMReturnCode tRetCode;

			oIssueType = new SDK.TIssueType();

			/// null is one of the valid states
			if(m_oCurrent == null)
			{
				tRetCode = SDK.PCM_GetFirstIssueType(m_oConnection.Handle, ref m_nPos, ref oIssueType);
			}
			else
			{
				tRetCode = SDK.PCM_GetNextIssueType(m_oConnection.Handle, ref m_nPos, ref oIssueType);
			}

			m_oConnection.HandleExceptions();

			// Unlike the state and view enumerators, only pcmSuccess counts as a hit here.
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new IssueType(
					oIssueType.nId, 
					oIssueType.strName,
					oIssueType.strIssueRefFormat, 
					oIssueType.nCreationAction,
					oIssueType.nDisplayField,
					oIssueType.nDefaultSubmissionAction, 
					m_oConnection
					);
				return true;
			}
			return(false);

		}
		
		/// <summary>
		/// On failure this returns a placeholder type rather than null: id 0, name "Unknown", and 0
		/// for every action and field id. Callers detect a miss by testing Id for 0.
		/// </summary>
		public IssueType GetById(UInt32 nIssueTypeId)
		{
			SDK.TIssueType oIssueType;
			SDK.TPCMReturnCode tRetCode;

			oIssueType = new SDK.TIssueType();

			tRetCode = SDK.PCM_GetIssueTypeById(m_oConnection.Handle, ref oIssueType, nIssueTypeId);
			m_oConnection.HandleExceptions();


			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				return new IssueType(
					oIssueType.nId, 
					oIssueType.strName,
					oIssueType.strIssueRefFormat, 
                    oIssueType.nCreationAction,
					oIssueType.nDisplayField,
					oIssueType.nDefaultSubmissionAction, 
					m_oConnection
					);
			} 
			else
			{
				// return pseudotype 
				return new IssueType(
					0, 
					"Unknown",
					"", 
					0, // no creation action
                    0, // not a real field
					0, // no outgoing action
					m_oConnection
					);

			}
		}

		// reset position in enumerator
		public void Reset()
		{
			// Clearing the current type makes the next MoveNext call the SDK first-type function
			// again.
			m_oCurrent = null;
			
		}
	}
	#endregion
	
	#region IssueType Class	
	public class IssueType
	{
		private UInt32 m_nId;
		private string m_strName;
		private string m_strIssueRefFormat;
		private UInt32 m_nCreationAction;
		private UInt32 m_nDisplayField;
		private UInt32 m_nDefaultSubmissionAction;
		private Connection m_oConnection;

		public IssueType(
			UInt32 nId, 
			string strName,
			string strIssueRefFormat, 
            UInt32 nCreationAction,
            UInt32 nDisplayField,
            UInt32 nDefaultSubmissionAction,
			Connection oConnection)
		{
            m_nId = nId;
            m_strName = strName;
            m_strIssueRefFormat = strIssueRefFormat;
            m_nCreationAction = nCreationAction;
            m_nDisplayField = nDisplayField;
            m_nDefaultSubmissionAction = nDefaultSubmissionAction;
            m_oConnection = oConnection;
        }

		#region Properties
		public UInt32 Id
		{
			get 
			{
				return m_nId;
			}
		}

		public string Name
		{
			get 
			{
				return m_strName;
			}
		}

		public string IssueRefFormat
		{
			get 
			{
				return m_strIssueRefFormat;
			}
		}

		public IssueAction CreationAction
		{
			get
			{
				// create action with required id directly from connection
				IssueActionEnum actionEnum = new IssueActionEnum(m_oConnection, this.Id);
				// The action enumerator is scoped to this type's id and resolves m_nCreationAction
				// through the SDK on each read.
				return actionEnum.GetById(m_nCreationAction);
			}
		}

        public IssueField DisplayField
        {
            get
            {
                IssueFieldEnum fields = new IssueFieldEnum(m_oConnection, this.Id);
                return fields.GetById(m_nDisplayField);
            }
        }

        /// <summary>
        /// Unlike CreationAction, this returns the raw action id without resolving it.
        /// </summary>
        public UInt32 DefaultSubmissionAction
        {
            get
            {
                return m_nDefaultSubmissionAction;
            }
        }

		public string XrcString
		{
			get
			{
				SDK.TIssueXRC oXRC;
				SDK.TPCMReturnCode tRetCode;

				oXRC = new SDK.TIssueXRC();

				tRetCode = SDK.PCM_GetIssueTypeXRC(m_oConnection.Handle, ref oXRC, this.Id);
				m_oConnection.HandleExceptions();

				if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				{
					return(oXRC.strXRC);
				}

				// An XRC fetch that does not succeed yields an empty string rather than null.
				return("");
			}
		}

		public IssueActions Actions
		{
			get
			{
				// Actions, Fields and States each return a new collection bound to this type's id.
				// Nothing is fetched until that collection is counted or enumerated.
				return new IssueActions(m_oConnection, this.Id);
			}
		}

		public IssueFields Fields
		{
			get
			{
				return new IssueFields(m_oConnection, this.Id);
			}
		}
		
		public IssueStates States
		{
			get 
			{
				return new IssueStates(m_oConnection, this.Id);
			}
		}		
		#endregion
	}
	#endregion

	#region IssueTypes handling Class
	//Class that handles types i.e. enumerating available types
	public class IssueTypes : ICollection
	{
		private Connection m_oConnection;
		
		public IssueTypes(Connection oConnect)
		{
			m_oConnection = oConnect;
		}

		/// <summary>
		/// Linear scan over a fresh enumeration; null when no type has the id. ByName below
		/// compares names case-sensitively the same way.
		/// </summary>
		public IssueType ById(UInt32 nId)
		{
			foreach (IssueType oType in this)
			{
				if(oType.Id==nId)
				{
					return oType;
				}
			}
            return null;
        }

		public IssueType ByName(string strName)
		{
			foreach (IssueType oType in this)
			{
				if(oType.Name==strName)
				{
					return oType;
				}
			}
			return null;
		}

		public int Count
		{
			get 
			{
				UInt32 nCount=0;

				// Queries the SDK on every read instead of counting an enumeration.
				SDK.PCM_GetIssueTypeCount(m_oConnection.Handle, ref nCount);
				m_oConnection.HandleExceptions();
			
				return((int)nCount);
			}
		}

        public void CopyTo(Array array, int index)
        {
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

		public IEnumerator GetEnumerator()
		{
			return new IssueTypeEnum(m_oConnection);
		}
	}
	#endregion
}
