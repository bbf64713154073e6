/*
 * Wraps the SDK's issue-state calls for one issue type. IssueStates is the foreach entry point:
 * each GetEnumerator call creates an IssueStateEnum, whose MoveNext treats a null current state as
 * "not started", picks the SDK's first or next call accordingly and turns each SDK record into an
 * IssueState. Building an IssueState resolves its modifiable field ids to IssueField objects at
 * once, while its activation action and valid actions are looked up again on every read. Each SDK
 * call is followed by Connection.HandleExceptions before its return code is tested.
 */
using System;
using MeltaTra.Client;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
	#region IssueStates Enumerator
	public class IssueStateEnum : System.Collections.IEnumerator
	{
		private Connection m_oConnection;
		private IssueState m_oCurrent;
		private IntPtr m_nPos;
		private UInt32 m_nIssueType;

		public IssueStateEnum(Connection oConnect, UInt32 nIssueTypeId)
		{
			m_oConnection = oConnect;
			m_nIssueType = nIssueTypeId;
			m_oCurrent = null;
			m_nPos = new IntPtr(0);
		}

		public object Current
		{
			get
			{	//get the current issueState
				// Reading Current before any MoveNext fetches the first state here, so it still
				// yields an item, or null when that fetch fails.
				if(m_oCurrent==null)
				{
					MoveNext();
				}
				return m_oCurrent;
			}	
		}

		public bool MoveNext()
		{
			SDK.TIssueState oIssueState;
			SDK.TPCMReturnCode tRetCode;

			oIssueState = new SDK.TIssueState();

			/// null is one of the valid states
			if(m_oCurrent == null)
			{
				tRetCode = SDK.PCM_GetFirstIssueState(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref oIssueState);

			}
			else
			{
				tRetCode = SDK.PCM_GetNextIssueState(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref oIssueState);
			}

			// Runs before the return code is tested, so an error the connection reports surfaces
			// before this method chooses between true and false.
			m_oConnection.HandleExceptions();

            // pcmSuccessButArrayTooSmall also counts as a hit, so a state is returned even when
            // the SDK reports its arrays too small, with whatever ids they hold.
            if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
            {
				m_oCurrent = new IssueState(
					oIssueState.nId,
					oIssueState.nType,
					oIssueState.strName,
					oIssueState.strLabel,
					oIssueState.tImage,
					oIssueState.bActive,
					oIssueState.bChangeAccept,
					oIssueState.nActivationActionId,
					oIssueState.anModifiableFields,
					oIssueState.anValidActions,
					m_oConnection
					);
				
				return true;
			}
			return false;

		}
						

		/// <summary>
		/// Looks up one state by id without moving the enumeration cursor. The SDK call is not
		/// given m_nIssueType, which is used only to build the fallback below.
		/// </summary>
		public IssueState GetById(UInt32 nStateId)
		{
			SDK.TIssueState oIssueState;
			SDK.TPCMReturnCode tRetCode;

			oIssueState = new SDK.TIssueState();

			tRetCode = SDK.PCM_GetIssueStateById(m_oConnection.Handle, ref oIssueState, nStateId);
			m_oConnection.HandleExceptions();


            if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
			{
				return new IssueState(
					oIssueState.nId,
					oIssueState.nType,
					oIssueState.strName,
					oIssueState.strLabel,
					oIssueState.tImage,
					oIssueState.bActive,
					oIssueState.bChangeAccept,
					oIssueState.nActivationActionId,
					oIssueState.anModifiableFields,
					oIssueState.anValidActions,
					m_oConnection
					);

    		} 
			else
			{
				// return pseudostate with list of editable fields set to all fields of the issue type
				List<IssueField> listEditableFields = new List<IssueField>();

				// When the lookup fails, every field of this enumerator's issue type is gathered
				// so the placeholder state treats all of them as editable.
				IssueFields issueEditableFields = new IssueFields(m_oConnection, m_nIssueType);
	
				foreach(IssueField field in issueEditableFields)
				{
					listEditableFields.Add(field);
				}

				IssueState oPseudoState = new IssueState(
					0,         // not real issue state 
					0,
					"Unknown",
					"",
					SDK.TPCMIssueImage.pcmIssueimgActive1,		
					false,
					false,
					0,
					new UInt32[0],
					new UInt32[0],
					m_oConnection);

				oPseudoState.ModifiableFields = listEditableFields;

				return oPseudoState;
			}
		}

		public void Reset()
		{
			// Only the current state is cleared, so the next MoveNext starts over with the SDK
			// first-state call. m_nPos is left for that call to receive.
			m_oCurrent = null;
			
		}
	}

	#endregion
	
	#region State Class
	public class IssueState
	{
		private UInt32 m_nId;
		private UInt32 m_nType;
		private string m_strName;
		private string m_strLabel;
		private SDK.TPCMIssueImage m_tImage;
		private bool m_bActive;
		private bool m_bChangeAccept;
		private UInt32 m_nActivationActionId;
		private List<IssueField> m_aoModifiableFields;
		private UInt32[] m_anValidActions;
		private Connection m_oConnection;

        internal IssueState(
			UInt32 nId,
			UInt32 nType,
			string strName,
			string strLabel,
			SDK.TPCMIssueImage tImage,
			bool bActive,
			bool bChangeAccept,
			UInt32 nActivationActionId,
			UInt32[] anModifiableFields,
			UInt32[] anValidActions,
			Connection oConnection
			)
		{
			m_nId = nId;
			m_nType = nType;
			m_strName = strName;
			m_strLabel = strLabel;
			m_tImage = tImage;
			m_bActive = bActive;
			m_bChangeAccept = bChangeAccept;
			m_nActivationActionId = nActivationActionId;
			m_anValidActions = anValidActions;
			m_oConnection = oConnection;

			// m_nType is assigned above before this.Type is read here, so the field enumerator is
			// bound to the right issue type.
			m_aoModifiableFields = new List<IssueField>();
			IssueFieldEnum fields = new IssueFieldEnum(m_oConnection, this.Type);
	
			// The id array is zero-terminated: reading stops at its end or at the first 0, so {5,
			// 7, 0, 9} yields fields 5 and 7 only, and an array starting with 0 gives an empty
			// list.
			for(int i=0; i<anModifiableFields.Length && anModifiableFields[i]!=0; i++)
			{
				m_aoModifiableFields.Add(fields.GetById(anModifiableFields[i]));
			}
		}
		
		#region Properties
		public UInt32 Id 
		{
			get 
			{
				return m_nId;
			}
		}

		public UInt32 Type 
		{
			get 
			{
				return m_nType;
			}
		}

		public string Name
		{
			get 
			{
				return m_strName;
			}
		}

		public string Label
		{
			get 
			{
				return m_strLabel;
			}
		}

		public SDK.TPCMIssueImage Image
		{
			get 
			{
				return m_tImage;
			}
		}
			

		public string ImagePath
		{
			get
			{
				// Images are grouped by their trailing number. The Active, Cleared, Rejected and
				// Inactive variants of 1, 2 and 3 each share one file, while Rejected4 and any
				// value not listed fall through to IssueInactive4.gif.
				switch(m_tImage)
				{
					case SDK.TPCMIssueImage.pcmIssueimgActive1:
					case SDK.TPCMIssueImage.pcmIssueimgCleared1:
					case SDK.TPCMIssueImage.pcmIssueimgRejected1:
					case SDK.TPCMIssueImage.pcmIssueimgInactive1:
						return "Images/IssueInactive1.gif";

					case SDK.TPCMIssueImage.pcmIssueimgActive2:
					case SDK.TPCMIssueImage.pcmIssueimgCleared2:
					case SDK.TPCMIssueImage.pcmIssueimgRejected2:
					case SDK.TPCMIssueImage.pcmIssueimgInactive2:
						return "Images/IssueInactive2.gif";

					case SDK.TPCMIssueImage.pcmIssueimgActive3:
					case SDK.TPCMIssueImage.pcmIssueimgCleared3:
					case SDK.TPCMIssueImage.pcmIssueimgRejected3:
					case SDK.TPCMIssueImage.pcmIssueimgInactive3:
						return "Images/IssueInactive3.gif";

					case SDK.TPCMIssueImage.pcmIssueimgRejected4:
					default:
						return "Images/IssueInactive4.gif";
				};
			}
		}

		public bool Active 
		{
			get 
			{
				return m_bActive;
			}
		}

		public bool ChangeAccept 
		{
			get 
			{
				return m_bChangeAccept;
			}
		}

		public IssueAction ActivationAction
		{
			get
			{
				// A new enumerator and SDK lookup are made on every read; nothing is cached in
				// this object.
				IssueActionEnum actionEnum = new IssueActionEnum(m_oConnection, this.Type);
				return actionEnum.GetById(m_nActivationActionId);
			}
		}

		public List<IssueField> ModifiableFields
		{
			get
			{
				return m_aoModifiableFields;
			}
			set
			{
				// Stores the caller's list reference itself, so later changes to that list show
				// through this property.
				m_aoModifiableFields = value;
			}
		}
		
		public List<IssueAction> ValidActions
		{
			get
			{
				List<IssueAction> oActions = new List<IssueAction>();
				IssueActionEnum actionEnum = new IssueActionEnum(m_oConnection, this.Type);
				// Same zero-terminated rule as the modifiable fields. Each read builds a fresh
				// list with one SDK lookup per id.
				for(int i=0; i<m_anValidActions.Length; i++)
				{
					if(m_anValidActions[i]==0)
					    break;

					oActions.Add(actionEnum.GetById(m_anValidActions[i]));
				}
				return oActions;
			}
		}

		#endregion
	}
	#endregion

	#region States handling Class
	//Class that handles states i.e. enumerating the states of an issue type
	public class IssueStates : IEnumerable
	{
		private Connection m_oConnection;
		private UInt32 m_nIssueType;

		public IssueStates(Connection oConnect, UInt32 nIssueTypeId)
		{
			m_oConnection = oConnect;
			m_nIssueType = nIssueTypeId;
		}

		public int Count
		{
			get 
			{
				UInt32 nCount=0;

				SDK.PCM_GetIssueStateCount(m_oConnection.Handle, m_nIssueType, ref nCount);
				m_oConnection.HandleExceptions();
			
				return((int)nCount);
			}
		}

		/// <summary>
		/// Scans a fresh enumeration, building each state and its field list until the id matches.
		/// Returns null when none does, unlike IssueStateEnum.GetById, which returns a placeholder.
		/// </summary>
		public IssueState ById(UInt32 nId)
		{
			foreach (IssueState state in this)
			{
				if(state.Id==nId)
				{
					return state;
				}
			}
			return null;
		}

		public IssueState ByName(string strName)
		{
			foreach (IssueState state in this)
			{
				if(state.Name==strName)
				{
				 	return state;
				}
			}
			return null;
		}

        // this method is required to support foreach
		public IEnumerator GetEnumerator()
		{
			return new IssueStateEnum(m_oConnection, m_nIssueType);
		}
	}
	#endregion
}
