/*
 * Navigates the repository's issue views, which form a tree keyed by parent id. IssueViews lists
 * the children of one parent through IssueViewEnum, whose MoveNext picks the SDK's first or next
 * call by whether a current view exists. ByPath walks a "/"-separated path by building a new
 * IssueViews for each matched folder and recursing. An IssueView holds the repository, and its
 * Issues property opens the list of issues shown by that view.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	#region Issue view enumerator
	
	public class IssueViewEnum : System.Collections.IEnumerator
	{
		private Repository m_oRepository;
		private IssueView m_oCurrent;
		private UInt32 m_nPos;
		private UInt32 m_nParentId;

		public IssueViewEnum(Repository oRepository, UInt32 nParentId)
		{
			m_oRepository = oRepository;
			m_nParentId = nParentId;
			m_oCurrent = null;
			m_nPos = 0;
		}

		// get the current issue view
		public object Current
		{
			get
			{	//get the current IssueView
				if(m_oCurrent==null)
				{
					MoveNext();
				}
				return m_oCurrent;
			}	
		}


		public bool MoveNext()
		{
			SDK.TIssueView oIssueView;
			SDK.TPCMReturnCode tRetCode;

			oIssueView = new SDK.TIssueView();

			/// null is one of the valid states
			if(m_oCurrent == null)
			{
				// The parent id limits the enumeration to the direct children of one folder; 0 is
				// used for the top level elsewhere in this code.
				tRetCode = SDK.PCM_GetFirstIssueView(m_oRepository.Connection.Handle, m_oRepository.Id, m_nParentId, ref m_nPos, ref oIssueView);

			}
			else
			{
				tRetCode = SDK.PCM_GetNextIssueView(m_oRepository.Connection.Handle, m_oRepository.Id, m_nParentId, ref m_nPos, ref oIssueView);
			}

			m_oRepository.Connection.HandleExceptions();

            // pcmSuccessButArrayTooSmall is accepted, so a view is returned even when its
            // filter-type array was reported too small.
            if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
            {
				m_oCurrent = new IssueView(
					oIssueView.nId,
					oIssueView.nParentId,
					oIssueView.strName,
					oIssueView.tViewType,
					oIssueView.anFilterTypes,
					oIssueView.nUserAccess,
					m_oRepository
					);
				
				return true;
			}
			return false;

		}

		public IssueView GetById(UInt32 nIssueViewId)
		{
			SDK.TIssueView oIssueView;
			SDK.TPCMReturnCode tRetCode;

			oIssueView = new SDK.TIssueView();

			// The SDK call gets no parent id, so the lookup is not limited to m_nParentId. A
			// failed lookup returns null.
			tRetCode = SDK.PCM_GetIssueViewById(m_oRepository.Connection.Handle, m_oRepository.Id, ref oIssueView, nIssueViewId);
			m_oRepository.Connection.HandleExceptions();

			IssueView returnView = null;

            if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
			{
				returnView = new IssueView(
					oIssueView.nId,
					oIssueView.nParentId,
					oIssueView.strName,
					oIssueView.tViewType,
					oIssueView.anFilterTypes,
					oIssueView.nUserAccess,
					m_oRepository
					);
			} 
			
			return returnView;
		}
		
		public IssueView GetByName(string strName)
		{
			SDK.TIssueView oIssueView;
			SDK.TPCMReturnCode tRetCode;

			oIssueView = new SDK.TIssueView();

			// Same as GetById but keyed by name, again across the repository rather than the
			// enumerator's parent.
			tRetCode = SDK.PCM_GetIssueViewByName(m_oRepository.Connection.Handle, m_oRepository.Id, ref oIssueView, strName);
			m_oRepository.Connection.HandleExceptions();

			IssueView returnView = null;

            if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
			{
				returnView = new IssueView(
					oIssueView.nId,
					oIssueView.nParentId,
					oIssueView.strName,
					oIssueView.tViewType,
					oIssueView.anFilterTypes,
					oIssueView.nUserAccess,
					m_oRepository
					);
			} 
			
			return returnView;
		}

		// reset position in enumerator
		public void Reset()
		{
			m_oCurrent = null;
		}
	}
	#endregion
	
	#region Issue view class
	public class IssueView
	{
		private UInt32 m_nId;
		private UInt32 m_nParentId;
		private string m_strName;
		private SDK.TPCMIssueViewType m_tViewType;
		private UInt32[] m_anFilterTypes;
		private UInt32 m_nUserAccess;
		private Repository m_oRepository;

		public IssueView(UInt32 nId,
						UInt32 nParentId,
						string strName,
						SDK.TPCMIssueViewType tViewType,
						UInt32[] anFilterTypes,
						UInt32 nUserAccess,
						Repository oRepository)
		{
			m_nId= nId;
			m_nParentId= nParentId;
			m_strName= strName;
			m_tViewType= tViewType;
			m_anFilterTypes= anFilterTypes;
			m_nUserAccess = nUserAccess;
			m_oRepository = oRepository;
		}

		#region Properties
		public UInt32 Id
		{
			get 
			{
				return m_nId;
			}
		}

		public UInt32 ParentId
		{
			get 
			{
				return m_nParentId;
			}
		}

		public string Name
		{
			get 
			{
				return m_strName;
			}
		}

		public SDK.TPCMIssueViewType ViewType
		{
			get 
			{
				return m_tViewType;
			}
		}

		public UInt32[] FilterTypes
		{
			get 
			{
				return m_anFilterTypes;
			}
		}

		public UInt32 UserAccess
		{
			get 
			{
				return m_nUserAccess;
			}
		}

		public Issues Issues
		{
			get
			{
				// Each read creates a new Issues that can hold its own query handle, so the caller
				// should dispose it.
				return new Issues(m_oRepository, m_nId);
			}
		}
		#endregion
	}
	#endregion

	#region View handling class
	//Class that handles views i.e. creating lists of issues
   public class IssueViews : IEnumerable
	{	
		private Repository m_oRepository;
		private UInt32 m_nParentId;
    
		public IssueViews(Repository oRepository, UInt32 nParentId)
		{
			m_oRepository = oRepository;
			m_nParentId = nParentId;
		}

		public int Count
		{
			get 
			{
				UInt32 nCount=0;

				SDK.PCM_GetIssueViewCount(m_oRepository.Connection.Handle, m_oRepository.Id, m_nParentId, ref nCount);
				m_oRepository.Connection.HandleExceptions();
			
				return((int)nCount);
			}
		}

		/// <summary>
		/// Scans only this collection's level; views in subfolders are not searched.
		/// </summary>
		public IssueView ById(UInt32 nId)
		{
			foreach (IssueView view in this)
			{
				if(view.Id==nId)
				{
					return view;
				}
			}
            return null;
        }

		public IssueView ByName(string strName)
		{
			foreach (IssueView view in this)
			{
				if(view.Name==strName)
				{
					return view;
				}
			}
			return null;
		}

		public IssueView this[string strPath]
		{
			get
			{
				return ByPath(strPath);
			}
		}

		/// <summary>
		/// The same parent id returns this collection. Any other id gives a new collection for that
		/// parent's children.
		/// </summary>
		public IssueViews this[UInt32 nParentId]
		{
			get
			{
				if(nParentId == m_nParentId)
				{
					return this;
				}
				return new IssueViews(m_oRepository, nParentId);
			}
		}

		public IssueView ByPath(string strPath)
		{
			// Example: "Team/Open/Mine" splits into "Team" and "Open/Mine". The Team folder's
			// children are then searched for "Open/Mine", which splits again, until "Mine" is
			// matched by name at the bottom level.
			int nPos = strPath.IndexOf("/");
			// A leading slash gives position 0, so such a path goes to the bottom branch and is
			// compared whole, slash included, as a single name.
			if(nPos > 0)
			{
				// path contains at least one level of hierarchy
				string strParent = strPath.Substring(0, nPos);
				string strRemainder = strPath.Substring(nPos+1);

				foreach (IssueView view in this)
				{
					// Only folders (pcmIssueviewFolder) are descended into, as only folders hold children,
					// and only the first matching one is followed. A miss below it returns null.
					if(view.Name==strParent && view.ViewType == SDK.TPCMIssueViewType.pcmIssueviewFolder)
					{
                        // recurse to each level in turn
						return new IssueViews(m_oRepository, view.Id).ByPath(strRemainder);
					}
				}
			}
			else		// bottom  of recursion
			{
				foreach (IssueView view in this)
				{
					if(view.Name==strPath)
					{
						return view;
					}
				}
			}
			// Reached when no folder at this level has the parent name, or, at the bottom, when no
			// view has the name.
			return null;
		}
		
		public IEnumerator GetEnumerator()
		{
			return new IssueViewEnum(m_oRepository, m_nParentId);
		}
	}	
	
	#endregion
}
