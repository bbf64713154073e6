/*
 * Reads the field values of one issue through the SDK. IssueValues is the entry point: it
 * enumerates with IssueValueEnum, and its two indexers fetch one value either by field value id or
 * by field name. Every call takes the connection, repository id and issue id from the stored
 * Issue, and each SDK call is followed by HandleExceptions. Values are plain id/text pairs with no
 * link back to the SDK.
 */
using System;
using System.Collections;

namespace MeltaTra.Client 
{
	#region Issue value/field enumerator
	
	public class IssueValueEnum : System.Collections.IEnumerator
	{
		private Issue m_oIssue;
		private IssueValue m_oCurrent;
		private UInt32 m_nPos;

		public IssueValueEnum(Issue oIssue)
		{
			m_oIssue = oIssue;
			m_oCurrent = null;
			m_nPos = 0;
		}

		public object Current
		{
			get
			{	//get the current IssueValue
				if(m_oCurrent==null)
				{
					MoveNext();
				}
				return m_oCurrent;
			}	
		}
		
		public bool MoveNext()
		{
			SDK.TIssueValue oIssueValue;
			SDK.TPCMReturnCode tRetCode;

			oIssueValue = new SDK.TIssueValue();

			/// null is one of the valid states
			if(m_oCurrent == null)
			{
				// The issue is addressed by its repository id and issue id, which are read from
				// the Issue on each call.
				tRetCode = SDK.PCM_GetFirstIssueValue(m_oIssue.Connection.Handle, m_oIssue.Repository.Id, m_oIssue.Id, ref m_nPos, ref oIssueValue);

			}
			else
			{
				tRetCode = SDK.PCM_GetNextIssueValue(m_oIssue.Connection.Handle, m_oIssue.Repository.Id, m_oIssue.Id, ref m_nPos, ref oIssueValue);
			}

			m_oIssue.Connection.HandleExceptions();

			// Only pcmSuccess counts as a hit. Otherwise m_oCurrent keeps the previous value and
			// false ends the loop.
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new IssueValue(
					oIssueValue.nFieldValueId,
					oIssueValue.strFieldValue
					);
				
				return true;
			}
			return false;

		}

		/// <summary>
		/// Ids are 16-bit here. A failed lookup returns null, unlike the state and type lookups,
		/// which return placeholders.
		/// </summary>
		public IssueValue GetById(UInt16 nIssueValueId)
		{
			SDK.TIssueValue oIssueValue;
			SDK.TPCMReturnCode tRetCode;

			oIssueValue = new SDK.TIssueValue();

			tRetCode = SDK.PCM_GetIssueValueById(m_oIssue.Connection.Handle, m_oIssue.Repository.Id, m_oIssue.Id, ref oIssueValue, nIssueValueId);
			m_oIssue.Connection.HandleExceptions();

			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				return new IssueValue(
						oIssueValue.nFieldValueId,
						oIssueValue.strFieldValue
						);
			} 
			
			// InValid field or issue
			return null;
		}
		
		public IssueValue GetByName(string strFieldName)
		{
			SDK.TIssueValue oIssueValue;
			SDK.TPCMReturnCode tRetCode;

			oIssueValue = new SDK.TIssueValue();

			// The field is found by name on the issue, and its id is narrowed to 16 bits before
			// the same by-id SDK call that GetById makes.
			UInt16 nIssueValueId = (UInt16)m_oIssue.FieldByName(strFieldName, false).Id;
			
			tRetCode = SDK.PCM_GetIssueValueById(m_oIssue.Connection.Handle, m_oIssue.Repository.Id, m_oIssue.Id, ref oIssueValue, nIssueValueId);
			m_oIssue.Connection.HandleExceptions();

			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				return new IssueValue(
						oIssueValue.nFieldValueId,
						oIssueValue.strFieldValue
						);
			} 
			
			// InValid field or issue
			return null;
		}
		

		// reset position in enumerator
		public void Reset()
		{
			m_oCurrent = null;
		}
	}
	#endregion
	
	#region IssueValue class
	public class IssueValue
	{
		private UInt32 m_nId;
		private string m_strValue;
        public IssueValue(UInt32 nId, string strValue)
        {
            m_nId = nId;
            m_strValue = strValue;
        }

		// properties
		public UInt32 Id
		{
			get 
			{
				return m_nId;
			}
		}
		public string Value
		{
			get 
			{
				return m_strValue;
			}
			set
			{
				// Changes only this in-memory object; nothing here writes the value back through
				// the SDK.
				m_strValue = value;
			}
		}
	}
	#endregion

	#region Issue value list class
	/// class that wraps the ID/Value pairs of an issue

	public class IssueValues : IEnumerable
	{
		private Issue m_oIssue;

		public IssueValues(Issue oIssue)
		{
			m_oIssue = oIssue;
		}
		public int Count
		{
			get 
			{
				UInt32 nCount=0;

				SDK.PCM_GetIssueValueCount(m_oIssue.Connection.Handle, m_oIssue.Repository.Id, m_oIssue.Id, ref nCount);
				m_oIssue.Connection.HandleExceptions();
			
				return((int)nCount);
			}
		}

		public IssueValue ById(UInt32 nId)
		{
			foreach (IssueValue value in this)
			{
				if(value.Id==nId)
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches the stored value text, not the field name. Use this[string] to look a value up
		/// by field name.
		/// </summary>
		public IssueValue ByName(string strName)
		{
			foreach(IssueValue value in this)
			{
				if(value.Value.Equals(strName))
				{
					return value;
				}
			}
			return null;
		}

		
		
		public IssueValue this[UInt32 nFieldValueId]
		{
			get
			{
				// The cast keeps only the low 16 bits, so an id of 65537 looks up field value id
				// 1.
				return new IssueValueEnum(m_oIssue).GetById((UInt16)nFieldValueId);
			}
		}
		
		public IssueValue this[string strFieldName]
		{
			get
			{
				return new IssueValueEnum(m_oIssue).GetByName(strFieldName);
			}
		}
   
		#region IEnumerable_Members
		public IEnumerator GetEnumerator()
		{
			return new IssueValueEnum(m_oIssue);
		}
		#endregion	
			
	}
	#endregion
}
