/*
 * Wraps the SDK's user and group records. UserOrGroup holds one record. It is built by UserEnum
 * from a user query, by the group constructor, or from an ID alone, which tries a user lookup and
 * then GroupEnum. UserEnum walks the users on the server with a position cursor. Users asks the
 * server for its count and finds users by scanning a fresh enumerator. Every SDK call is followed
 * by Connection.HandleExceptions before the return code is examined.
 */
using System;
using System.Collections;
 
namespace MeltaTra.Client
{
	/// <summary>
	/// Forward-only cursor. While m_oCurrent is null, the next MoveNext fetches the first user;
	/// otherwise it fetches the next one, with m_nPos passed by ref to the SDK.
	/// </summary>
	public class UserEnum : IEnumerator
	{
		protected internal UserEnum(Connection oConnect)
		{
			m_oConnection = oConnect;
			m_oCurrent = null;
			m_nPos = 0;
		}

		/// <summary>
		/// Reading Current before any MoveNext fetches the first user itself; if that fails,
		/// Current stays null.
		/// </summary>
		public object Current
		{
			get
			{
				if (m_oCurrent == null)
					MoveNext();
				return(m_oCurrent);
			}
		}

		/// <summary>
		/// pcmSuccessButArrayTooSmall is accepted along with pcmSuccess, and the record is built
		/// from tUser as returned. Any other code ends the walk and leaves m_oCurrent at the last
		/// user.
		/// </summary>
		public bool MoveNext()
		{
			SDK.TUser tUser = new SDK.TUser();
			SDK.TPCMReturnCode tRetCode;
			if (m_oCurrent == null)
				tRetCode = SDK.PCM_GetFirstUser(m_oConnection.Handle, ref m_nPos, ref tUser);
			else
				tRetCode = SDK.PCM_GetNextUser(m_oConnection.Handle, ref m_nPos, ref tUser);
			m_oConnection.HandleExceptions();
			if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
			{	
				m_oCurrent = new UserOrGroup(tUser.nId, tUser.strName, tUser.strDesc, tUser.strEmail, tUser.strAuth, tUser.bPasswordAuth, tUser.strCertCommonName, tUser.strNTCredentials, tUser.bLocked, tUser.anGroupId, tUser.tUserType, m_oConnection); 			
				return(true);
			}
			else
				return(false);
		}

		/// <summary>
		/// Looks a user up directly by ID and leaves the cursor untouched; it returns null on any
		/// code other than the two success codes.
		/// </summary>
		public UserOrGroup GetById(uint nUserId)
		{
			SDK.TUser tUser = new SDK.TUser();
			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetUserById(m_oConnection.Handle, ref tUser, nUserId);
			m_oConnection.HandleExceptions();
			if ((tRetCode == SDK.TPCMReturnCode.pcmSuccess) || (tRetCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
			{	
				return(new UserOrGroup(tUser.nId, tUser.strName, tUser.strDesc, tUser.strEmail, tUser.strAuth, tUser.bPasswordAuth, tUser.strCertCommonName, tUser.strNTCredentials, tUser.bLocked, tUser.anGroupId, tUser.tUserType, m_oConnection));
			}
			else
				return (null);
		}

		/// <summary>
		/// Only clears m_oCurrent, so the next MoveNext calls PCM_GetFirstUser. m_nPos is not reset
		/// here.
		/// </summary>
		public void Reset()
		{
			m_oCurrent = null;
		}

		private Connection m_oConnection;
		private UserOrGroup m_oCurrent;
		private uint m_nPos;
	}

	public class UserOrGroup
	{
		public UserOrGroup(uint nId, string strName, string strDesc, string strEmail, string strAuth, bool bPasswordAuth, string strCertCommonName, string strNTCredentials, bool bLocked, uint[] anGroupId,
			SDK.TPCMUserType tUserType, Connection oConnection)
		{
			m_nId                = nId;             
			m_strName            = strName;
			m_strDesc            = strDesc;        
			m_strEmail           = strEmail;
			m_strAuth            = strAuth;     
			m_bPasswordAuth      = bPasswordAuth;
			m_strCertCommonName  = strCertCommonName;
			m_strNTCredentials   = strNTCredentials;
			m_bLocked            = bLocked;    
			m_anGroupId          = anGroupId;
			m_bGroup             = false;
			m_tUserType          = tUserType;
			m_oConnection        = oConnection;
		}

		/// <summary>
		/// Group constructor: user-only fields get empty strings, false or a null group list, and
		/// IsGroup is true.
		/// </summary>
		public UserOrGroup(uint nId, string strName, string strDesc, SDK.TPCMUserType tUserType, Connection oConnection)
		{
			m_nId                = nId;             
			m_strName            = strName;
			m_strDesc            = strDesc;        
			m_strEmail           = "";
			m_strAuth            = "";     
			m_bPasswordAuth      = false;
			m_strCertCommonName  = "";
			m_strNTCredentials   = "";
			m_bLocked            = false;    
			m_anGroupId          = null;
			m_bGroup             = true;
			m_tUserType          = tUserType;
			m_oConnection        = oConnection;
		}

		/// <summary>
		/// Loads the record from the server by ID. If neither a user nor a group has this ID, only
		/// Name is set and the other fields keep their defaults.
		/// </summary>
		public UserOrGroup(uint nId, Connection oConnection)
		{
			m_nId                = nId;             
			m_oConnection        = oConnection; // this is required for FillFromId...

			if (!FillFromId)
				m_strName = "None"; // We must always have a name - some other code relies on it
		}

		public uint Id { get { return m_nId; } }
		public string Name { get { return m_strName; } }
		public string Desc { get { return m_strDesc; } }
		public string Email { get { return m_strEmail; } }
		public string Auth { get { return m_strAuth; } }
		public bool PasswordAuth { get { return m_bPasswordAuth; } }
		public string CertCommonName { get { return m_strCertCommonName; } }
		public string NTCredentials { get { return m_strNTCredentials; } }
		public bool Locked { get { return m_bLocked; } }
		public uint[] Groups { get { return m_anGroupId; } }
		public bool IsGroup { get { return m_bGroup; } }
		public SDK.TPCMUserType UserType { get { return m_tUserType; } }

		/// <summary>
		/// Checks the valid operators in order. An Everyone entry grants at once; otherwise an
		/// entry must be this record's own ID or one of its group IDs. A null entry ends the search
		/// with false, even if a later entry would match.
		/// </summary>
		public bool CanPerformAction(IssueAction oAction)
		{
			if (oAction == null)
				return(false);

			for(int i = 0; i < oAction.ValidOperators.Count; i++)
			{
				UserOrGroup userOrGroup = oAction.ValidOperators[i];
				if (userOrGroup == null) return(false);
				if (userOrGroup.UserType == SDK.TPCMUserType.pcmuserEveryone)
					return(true);
				UserOrGroup oUserOrGroup = oAction.ValidOperators[i];
				if (oUserOrGroup != null)
				{
					if (IsPartOf(oUserOrGroup.Id))
						return(true);
				}
			}
			return(false);
		}

		/// <summary>
		/// Allowed only when the issue's owner is this record or one of its groups.
		/// </summary>
		public bool CanModifyIssue(Issue oIssue)
		{
			return(this.IsPartOf(oIssue.OwnerId));
		}

		/// <summary>
		/// Deletes on the server by name, choosing the group or user call by m_bGroup; this object
		/// is left unchanged.
		/// </summary>
		public bool Delete()
		{
			SDK.TPCMReturnCode tRetCode = SDK.TPCMReturnCode.pcmFailure;
			if (m_bGroup)
				tRetCode = SDK.PCM_DeleteGroup(m_oConnection.Handle, m_strName);
			else
				tRetCode = SDK.PCM_DeleteUser(m_oConnection.Handle, m_strName);
			m_oConnection.HandleExceptions();
			return (tRetCode == SDK.TPCMReturnCode.pcmSuccess);
		}

		/// <summary>
		/// The user goes in the first name slot and the group in the second. So when this record is
		/// a group, the argument is taken as the user; otherwise this record is the user and the
		/// argument the group.
		/// </summary>
		public bool MapUserGroup(string strUserOrGroup, bool bRemove)
		{
			SDK.TPCMReturnCode tRetCode = SDK.TPCMReturnCode.pcmFailure;
			if (m_bGroup)
				tRetCode = SDK.PCM_MapGroup(m_oConnection.Handle, strUserOrGroup, m_strName, bRemove);
			else
				tRetCode = SDK.PCM_MapGroup(m_oConnection.Handle, m_strName, strUserOrGroup, bRemove);
			m_oConnection.HandleExceptions();
			return (tRetCode == SDK.TPCMReturnCode.pcmSuccess);
		}

		/// <summary>
		/// The group list is read up to its end or its first 0, so 0 acts as a terminator, and a
		/// null list matches only the own ID. E.g. ID 5 with groups {3, 8, 0, 9} matches 5, 3 and 8
		/// but not 9.
		/// </summary>
		private bool IsPartOf(uint nUserOrGroupId)
		{
			if (nUserOrGroupId == m_nId)
				return(true);
			for(int i = 0;
				(m_anGroupId != null) && (i < m_anGroupId.Length) && (m_anGroupId[i] != 0);
				++i)
			{
				if (nUserOrGroupId == m_anGroupId[i])
					return(true);
			}
			return(false);
		}

		/// <summary>
		/// A property with side effects: it overwrites this object's fields from a user lookup, or
		/// failing that from a group lookup, and reports whether either found the ID. A group hit
		/// copies only the ID, name, description, group flag and type.
		/// </summary>
		private bool FillFromId
		{
			get
			{
				UserEnum oUsers = new UserEnum(m_oConnection);
				UserOrGroup oUser = oUsers.GetById(m_nId);
				if (oUser != null)
				{
					m_nId = oUser.m_nId;             
					m_strName = oUser.m_strName;
					m_strDesc = oUser.m_strDesc;        
					m_strEmail = oUser.m_strEmail;
					m_strAuth = oUser.m_strAuth;     
					m_bPasswordAuth = oUser.m_bPasswordAuth;
					m_strCertCommonName = oUser.m_strCertCommonName;
					m_strNTCredentials = oUser.m_strNTCredentials;
					m_bLocked = oUser.m_bLocked;    
					m_anGroupId = oUser.m_anGroupId;
					m_bGroup = oUser.m_bGroup;
					m_tUserType = oUser.m_tUserType;
					return(true);
				}
				else
				{
					GroupEnum oGroups = new GroupEnum(m_oConnection);
					oUser = oGroups.GetById(m_nId);
					if (oUser != null)
					{
						m_nId = oUser.m_nId;             
						m_strName = oUser.m_strName;
						m_strDesc = oUser.m_strDesc;        
						m_bGroup = oUser.m_bGroup;
						m_tUserType = oUser.m_tUserType;
						return(true);
					}
					return(false);
				}
			}
		}

		private uint m_nId;                 
		private string m_strName;
		private string m_strDesc;       
		private string m_strEmail;
		private string m_strAuth;       
		private bool m_bPasswordAuth;
		private string m_strCertCommonName;
		private string m_strNTCredentials;
		private bool m_bLocked;    
		private uint[] m_anGroupId;
		private bool m_bGroup;
		private SDK.TPCMUserType m_tUserType;

		private Connection m_oConnection;
	}

	/// <summary>
	/// Caches no user list, so each enumeration, ById and ByName call queries the server through a
	/// new UserEnum.
	/// </summary>
	public class Users : System.Collections.ICollection
	{
		public Users(Connection oConnect)
		{
			m_oConnection = oConnect;
		}

		/// <summary>
		/// After creating the user, finds it by scanning every user for the name, so the result is
		/// null if creation fails or no user then has that name.
		/// </summary>
		public UserOrGroup Add(string strName, string strPassword, string strDescription, string strEmail, string strNTCredentials, string strCertCommonName, bool bPassAuth, bool bUnixAuth)
		{
			SDK.TPCMReturnCode tRetCode = SDK.PCM_AddUser(m_oConnection.Handle, strName, strPassword, strDescription, strEmail, strNTCredentials, strCertCommonName, bPassAuth, bUnixAuth);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (ByName(strName));
			else
				return (null);
		}

		/// <summary>
		/// The return code is not examined; nCount stays 0 unless the SDK sets it.
		/// </summary>
		public int Count
		{
			get
			{
				uint nCount = 0;
				SDK.PCM_GetUserCount(m_oConnection.Handle, ref nCount);
				m_oConnection.HandleExceptions();
				return ((int)nCount);
			}
		}

		public void CopyTo(Array array, int index)
		{
		}

		public bool IsSynchronized
		{
			get
			{
				return (false);
			}
		}

		public object SyncRoot
		{
			get
			{
				return (this);
			}
		}

		public UserOrGroup ById(uint nId)
		{
			foreach(UserOrGroup u in this)
			{
				if (u.Id == nId)
					return(u);
			}
			return(null);
		}

		/// <summary>
		/// Exact, case-sensitive name match; the first match wins, and null means no match.
		/// </summary>
		public UserOrGroup ByName(string strName)
		{
			foreach(UserOrGroup u in this)
			{
				if (u.Name == strName)
					return(u);
			}
			return(null);
		}
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new UserEnum(m_oConnection);
		}
		private Connection m_oConnection;
	}
}
