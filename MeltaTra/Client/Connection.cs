/*
 * Wraps a native SDK connection handle to a server. The constructors obtain the handle, Connect
 * fills the permission bits that the Is*Admin properties test, and the collection properties hand
 * out wrapper objects that work through the same connection. Most SDK calls are followed by
 * HandleExceptions, which reads the handle's error status and turns it into EServerDisconnected or
 * EClientError. WaitForSysEvent blocks for one server event and passes it to the matching
 * callback, if one is set. WaitForSysEvents repeats that until WakeUpSysEvents raises a shared
 * flag. The repository list is enumerated once, cached under a lock on the instance, and cleared
 * by RefreshConnection; after Dispose, Handle and every method that reads it throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;

namespace MeltaTra.Client
{
	/// <summary>
	/// Raised by HandleExceptions when the SDK reports a disconnect. WaitForSysEvent also raises it
	/// when the wait returns any code other than pcmSuccess or pcmNoMore.
	/// </summary>
	[Serializable]
	public class EServerDisconnected : Exception
	{
		public EServerDisconnected()
		{
		}
	}

	/// <summary>
	/// Carries the message text from the SDK error status when HandleExceptions sees the generic
	/// error type.
	/// </summary>
	[Serializable]
	public class EClientError : Exception
	{
		public EClientError(String strMsg)
			: base(strMsg)
		{
		}
	}

	/// <summary>
	/// Thrown by the constructors when the SDK returns a zero connection handle, so a constructed
	/// Connection never starts out with a zero handle.
	/// </summary>
	[Serializable]
	public class EInvalidParameters : Exception
	{
		public EInvalidParameters()
		{
		}
	}

	public class Connection : IDisposable
	{
		/// <summary>
		/// Callback signatures used by WaitForSysEvent. Each event object is built from the raw SDK
		/// event only when the matching callback is set.
		/// </summary>
		public delegate void TUserConnectedDelegate(UserConnectedEvent tEvt);
		public delegate void TUserDisconnectedDelegate(UserDisconnectedEvent tEvt);
		public delegate void TReposCreatedDelegate(ReposCreatedEvent tEvt);
		public delegate void TReposDeletedDelegate(ReposDeletedEvent tEvt);
		public delegate void TStreamCreatedDelegate(StreamCreatedEvent tEvt);
		public delegate void TStreamDeletedDelegate(StreamDeletedEvent tEvt);
		public delegate void TChangeSubmittedDelegate(ChangeSubmittedEvent tEvt);
		public delegate void TReviewAssignedDelegate(ReviewAssignedEvent tEvt);
		public delegate void TReviewAcceptedDelegate(ReviewAcceptedEvent tEvt);
		public delegate void TReviewRejectedDelegate(ReviewRejectedEvent tEvt);
		public delegate void TReviewFailedDelegate(ReviewFailedEvent tEvt);
		public delegate void TIssueActionDelegate(IssueActionEvent tEvt);
		public delegate void TEventCreatedDelegate(EventCreatedEvent tEvt);
		/// <summary>
		/// Passed by ref because, after the handler returns, Handled, Success, Message and
		/// CustomActionID are read back from the same variable and sent to the server as the reply.
		/// </summary>
		public delegate void TCustomActionDelegate(ref CustomActionEvent tEvt);
		public delegate void TAutoMergeFailedDelegate(MergeEvent tEvt);
		public delegate void TProjectItemCreatedDelegate(ProjectItemEvent tEvt);
		public delegate void TProjectItemAssignedDelegate(ProjectItemEvent tEvt);
		public delegate void TProjectItemChangedStateDelegate(ProjectItemEvent tEvt);
		public delegate void TProjectItemMovedDelegate(ProjectItemEvent tEvt);
		public delegate void TProjectItemUpdatedDelegate(ProjectItemEvent tEvt);
		/// <summary>
		/// Called with no arguments when a wait ends with pcmNoMore instead of an event.
		/// </summary>
		public delegate void TOnIdleDelegate();

		/// <summary>
		/// Each property wraps one delegate field. Assigning replaces the stored handler, while +=
		/// through the property combines handlers, because the getter and then the setter run.
		/// </summary>
		public TUserConnectedDelegate	OnUserConnected			{ get { return m_dgOnUserConnected;			} set { m_dgOnUserConnected = value;			} }
		public TUserDisconnectedDelegate OnUserDisconnected		{ get { return m_dgOnUserDisconnected;		} set { m_dgOnUserDisconnected = value;			} }
		public TReposCreatedDelegate	OnReposCreated			{ get { return m_dgOnReposCreated;			} set { m_dgOnReposCreated = value;				} }
		public TReposDeletedDelegate	OnReposDeleted			{ get { return m_dgOnReposDeleted;			} set { m_dgOnReposDeleted = value;				} }
		public TStreamCreatedDelegate	OnStreamCreated			{ get { return m_dgOnStreamCreated;			} set { m_dgOnStreamCreated = value;			} }
		public TStreamDeletedDelegate	OnStreamDeleted			{ get { return m_dgOnStreamDeleted;			} set { m_dgOnStreamDeleted = value;			} }
		public TChangeSubmittedDelegate	OnChangeSubmitted		{ get { return m_dgOnChangeSubmitted;		} set { m_dgOnChangeSubmitted = value;			} }
		public TReviewAssignedDelegate	OnReviewAssigned		{ get { return m_dgOnReviewAssigned;		} set { m_dgOnReviewAssigned = value;			} }
		public TReviewAcceptedDelegate	OnReviewAccepted		{ get { return m_dgOnReviewAccepted;		} set { m_dgOnReviewAccepted = value;			} }
		public TReviewRejectedDelegate	OnReviewRejected		{ get { return m_dgOnReviewRejected;		} set { m_dgOnReviewRejected = value;			} }
		public TReviewFailedDelegate	OnReviewFailed			{ get { return m_dgOnReviewFailed;			} set { m_dgOnReviewFailed = value;				} }
		public TIssueActionDelegate		OnIssueAction			{ get { return m_dgOnIssueAction;			} set { m_dgOnIssueAction = value;				} }
		public TEventCreatedDelegate	OnEventCreated			{ get { return m_dgOnEventCreated;			} set { m_dgOnEventCreated = value;				} }
		public TCustomActionDelegate    OnCustomAction          { get { return m_dgOnCustomAction;          } set { m_dgOnCustomAction = value;             } }
		public TAutoMergeFailedDelegate OnAutoMergeFailed       { get { return m_dgOnAutoMergeFailed;       } set { m_dgOnAutoMergeFailed = value;          } }
		public TProjectItemCreatedDelegate		OnProjectItemCreated		{ get { return m_dgOnProjectItemCreated;		} set { m_dgOnProjectItemCreated = value;		} }
		public TProjectItemAssignedDelegate		OnProjectItemAssigned		{ get { return m_dgOnProjectItemAssigned;		} set { m_dgOnProjectItemAssigned = value;		} }
		public TProjectItemChangedStateDelegate OnProjectItemChangedState	{ get { return m_dgOnProjectItemChangedState;	} set { m_dgOnProjectItemChangedState = value;	} }
		public TProjectItemMovedDelegate		OnProjectItemMoved			{ get { return m_dgOnProjectItemMoved;			} set { m_dgOnProjectItemMoved = value;			} }
		public TProjectItemUpdatedDelegate		OnProjectItemUpdated		{ get { return m_dgOnProjectItemUpdated;		} set { m_dgOnProjectItemUpdated = value;		} }
		public TOnIdleDelegate          OnIdle                  { get { return m_dgOnIdle;                  } set { m_dgOnIdle = value;                     } }

		private TUserConnectedDelegate      m_dgOnUserConnected;
		private TUserDisconnectedDelegate   m_dgOnUserDisconnected;
		private TReposCreatedDelegate       m_dgOnReposCreated;
		private TReposDeletedDelegate       m_dgOnReposDeleted;
		private TStreamCreatedDelegate      m_dgOnStreamCreated;
		private TStreamDeletedDelegate      m_dgOnStreamDeleted;
		private TChangeSubmittedDelegate    m_dgOnChangeSubmitted;
		private TReviewAssignedDelegate     m_dgOnReviewAssigned;
		private TReviewAcceptedDelegate     m_dgOnReviewAccepted;
		private TReviewRejectedDelegate     m_dgOnReviewRejected;
		private TReviewFailedDelegate       m_dgOnReviewFailed;
		private TIssueActionDelegate        m_dgOnIssueAction;
		private TEventCreatedDelegate       m_dgOnEventCreated;
		private TCustomActionDelegate       m_dgOnCustomAction;
		private TAutoMergeFailedDelegate	m_dgOnAutoMergeFailed;
		private TProjectItemCreatedDelegate			m_dgOnProjectItemCreated;
		private TProjectItemAssignedDelegate		m_dgOnProjectItemAssigned;
		private TProjectItemChangedStateDelegate	m_dgOnProjectItemChangedState;
		private TProjectItemMovedDelegate			m_dgOnProjectItemMoved;
		private TProjectItemUpdatedDelegate			m_dgOnProjectItemUpdated;
		private TOnIdleDelegate             m_dgOnIdle;

		/// <summary>
		/// Zero for connections made from server details; holds the SDK connection ID when the
		/// object is built by ID.
		/// </summary>
		private uint                        m_nId;
		/// <summary>
		/// Native handle owned by this instance; it is destroyed and zeroed by Dispose.
		/// </summary>
		private IntPtr						m_tConnHandle;
		private string						m_strServer;
		private string						m_strUsername;
		private SDK.TPCMAuthType			m_tAuthType;
		/// <summary>
		/// Bit set of TConnectionAccess values, written only by Connect through its ref argument.
		/// Before a successful Connect it reads 0, so every Is*Admin property returns false.
		/// </summary>
		private uint						m_nPermissions;
		private bool						m_bIsDefault;
		/// <summary>
		/// Lazily filled cache of repositories. It is guarded by lock(this) together with
		/// m_bLoadedRepositories.
		/// </summary>
		private List<Repository>			m_arrRepositories;
		private bool						m_bLoadedRepositories;
		private bool						m_bDisposed;
		/// <summary>
		/// Written by WakeUpSysEvents and tested by the WaitForSysEvents loop after each wait.
		/// </summary>
		private bool						m_bShouldWake;

		/// <summary>
		/// Single-bit flags tested against m_nPermissions. For example, permissions 0x28 have
		/// ReposAdmin (0x8) and ConnectionAdmin (0x20) set and no other admin bit.
		/// </summary>
		private enum TConnectionAccess : int
		{
			connectionaccessUserAdmin        = 0x1,
			connectionaccessPolicyAdmin      = 0x2,
			connectionaccessEventAdmin       = 0x4,
			connectionaccessReposAdmin       = 0x8,
			connectionaccessBackupAdmin      = 0x10,
			connectionaccessConnectionAdmin  = 0x20,
			connectionaccessScriptAdmin      = 0x40,
			connectionaccessLicenseAdmin     = 0x80,
			connectionaccessIssueAdmin       = 0x100,
		};

		/// <summary>
		/// Chains to the full constructor with the message-callback option as the SDK options.
		/// </summary>
		public Connection(
				String strServer,
				int nPortNo,
				SDK.TPCMAuthType tAuthType,
				String strUsername,
				String strPassword
			)
			: this( strServer, nPortNo, tAuthType, strUsername, strPassword, (uint)SDK.TPCMSDKOptions.pcmsdkoptionMessageCB )
		{
			ConnectionFactory.CheckForX86onX64();
		}

		public Connection(
				String strServer,
				int nPortNo,
				SDK.TPCMAuthType tAuthType,
				String strUsername,
				String strPassword,
				uint nSDKOptions
			)
		{
			// Zero options are treated as the message-callback option, so passing 0 behaves like
			// the five-argument constructor.
			if ( nSDKOptions == 0 )
			{
				nSDKOptions = (uint)SDK.TPCMSDKOptions.pcmsdkoptionMessageCB;
			}

			ConnectionFactory.CheckForX86onX64();

			m_tConnHandle		= SDK.PCM_CreateConnection( strServer, nPortNo, tAuthType, strUsername, strPassword, nSDKOptions );
			// If this throws, the finalizer can still run on the partly built object. It finds a
			// zero handle and destroys nothing.
			if ( m_tConnHandle == IntPtr.Zero )
			{
				throw new EInvalidParameters();
			}

			m_nId				= 0;
			m_strServer			= strServer;
			m_tAuthType			= tAuthType;
			m_strUsername		= strUsername;
			m_bIsDefault		= false;
			m_arrRepositories	= new List<Repository>();
			m_bLoadedRepositories = false;
			m_bDisposed			= false;
		}

		/// <summary>
		/// Attaches to an existing SDK connection by its ID. It copies the server, auth type, user
		/// name and default flag from the SDK's connection details instead of taking them as
		/// arguments.
		/// </summary>
		protected internal Connection(
				uint nConnectionID
			)
		{
			// Connections made by ID always use the message-callback option; this path offers no
			// way to pass other options.
			const uint nSDKOptions = (uint)SDK.TPCMSDKOptions.pcmsdkoptionMessageCB;

			m_tConnHandle	= SDK.PCM_CreateConnectionByID( nConnectionID, nSDKOptions );
			if ( m_tConnHandle == IntPtr.Zero )
			{
				throw new EInvalidParameters();
			}

			SDK.TPCMConnection tPCMConn = new SDK.TPCMConnection();
			SDK.PCM_GetConnectionDetails( m_tConnHandle, ref tPCMConn );

			m_nId				= nConnectionID;
			m_strServer			= tPCMConn.strServer;
			m_tAuthType			= tPCMConn.tAuthType;
			m_strUsername		= tPCMConn.strUsername;
			m_bIsDefault		= tPCMConn.bIsDefault;
			m_arrRepositories	= new List<Repository>();
			m_bLoadedRepositories = false;
			m_bDisposed			= false;
			m_bShouldWake		= false;
		}

		/// <summary>
		/// Runs only if Dispose was never called, because Dispose suppresses finalization; the
		/// native handle is still released here.
		/// </summary>
		~Connection()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The m_bDisposed flag makes second and later calls no-ops, so the handle is destroyed at
		/// most once. bDisposing is not consulted, so the same cleanup runs from Dispose and from
		/// the finalizer.
		/// </summary>
		protected virtual void Dispose( bool bDisposing )
		{
			if ( !m_bDisposed )
			{
				// Call SDK Dispose method
				if ( m_tConnHandle != IntPtr.Zero )
				{
					SDK.PCM_DestroyConnection( m_tConnHandle );	
					m_tConnHandle = IntPtr.Zero;
				}
				
				m_bDisposed = true;
			}
		}

		/// <summary>
		/// Reads Handle, so on a disposed connection this throws ObjectDisposedException instead of
		/// returning false.
		/// </summary>
		public bool IsValid()
		{
			return Handle != IntPtr.Zero;
		}

		/// <summary>
		/// Does nothing on a zero handle. Otherwise, an error status the SDK leaves after
		/// disconnecting surfaces as an exception through HandleExceptions.
		/// </summary>
		public void Disconnect()
		{
			if ( Handle != IntPtr.Zero )
			{
				SDK.PCM_DisconnectFromServer( Handle );
				HandleExceptions();
			}
		}

		/// <summary>
		/// Returns true without contacting the server when the handle is zero. On success, the SDK
		/// writes the user's permission bits into m_nPermissions, which every Is*Admin property
		/// reads. HandleExceptions runs before the return code is examined, so a reported
		/// disconnect throws rather than returning false.
		/// </summary>
		public bool Connect()
		{
			bool bSuccess =	true;
			if ( Handle != IntPtr.Zero )
			{
				SDK.TPCMReturnCode tRet = SDK.PCM_ConnectToServer( Handle, ref m_nPermissions );
				HandleExceptions();
				bSuccess = (tRet == SDK.TPCMReturnCode.pcmSuccess);
			}

			return bSuccess;
		}

		/// <summary>
		/// Unlike Connect, a zero handle yields false here.
		/// </summary>
		public bool IsConnected()
		{
			bool bSuccess = false;
			if ( Handle != IntPtr.Zero )
			{
				SDK.TPCMReturnCode tRet = SDK.PCM_IsConnected( Handle );
				HandleExceptions();
				bSuccess = (tRet == SDK.TPCMReturnCode.pcmSuccess);
			}
			return bSuccess;
		}

		public void RefreshConnection()
		{
			// Locks on the same object as LoadRepositories, so a refresh cannot clear the list
			// while another thread is filling it.
			lock ( this )
			{
				m_arrRepositories.Clear();
				// Cleared before the call, so the next Repositories access enumerates the server
				// again even when the refresh throws.
				m_bLoadedRepositories = false;
				SDK.PCM_RefreshConnection( Handle );
				HandleExceptions();
			}
		}

		/// <summary>
		/// Each access returns a new Repositories wrapper over the shared cached list. Only the
		/// first access after construction or after RefreshConnection enumerates the server.
		/// </summary>
		public Repositories Repositories
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				LoadRepositories();
				return new Repositories( this );
			}
		}

		/// <summary>
		/// Returns the cache list itself rather than a copy, so changes made through it are seen by
		/// every wrapper of this connection.
		/// </summary>
		internal List<Repository> RepositoryArray
		{
			get
			{
				return m_arrRepositories;
			}
		}
        
		/// <summary>
		/// True when bit 0x4 is set in m_nPermissions, whatever the other bits hold.
		/// </summary>
		public bool IsEventAdmin
		{
			get
			{
				return (m_nPermissions & (uint)TConnectionAccess.connectionaccessEventAdmin) != 0;
			}
		}

		/// <summary>
		/// Unlike Repositories, this caches nothing on the connection; each read builds a new
		/// wrapper.
		/// </summary>
		public Events Events
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new Events( this );
			}
		}

		public bool IsUserAdmin
		{
			get
			{
				return (m_nPermissions & (uint)TConnectionAccess.connectionaccessUserAdmin) != 0;
			}
		}

		public Users Users
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new Users( this );
			}
		}

		public Groups Groups
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new Groups( this );
			}
		}

		public bool IsConnsAdmin
		{
			get
			{
				return (m_nPermissions & (uint)TConnectionAccess.connectionaccessConnectionAdmin) != 0;
			}
		}

		public ClientConnections ClientConnections
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new ClientConnections( this );
			}
		}

		public bool IsLicenseAdmin
		{
			get
			{
				return (m_nPermissions & (uint)TConnectionAccess.connectionaccessLicenseAdmin) != 0;
			}
		}

		public Licenses Licenses
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new Licenses( this );
			}
		}

		public IssueTypes IssueTypes
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new IssueTypes( this );
            	}
        	}

		public CustomProperties CustomProperties
		{
			get
			{
				return new CustomProperties( this, 0, 0 );
			}
		}

		public FileTypes FileTypes
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new FileTypes( this, 0 );
			}
		}

		public PolicySets PolicySets
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return new PolicySets( this );
			}
		}

		/// <summary>
		/// Most SDK calls in this class read the handle through this getter. After Dispose they
		/// therefore throw ObjectDisposedException instead of passing on a destroyed handle.
		/// </summary>
		protected internal IntPtr Handle
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				return m_tConnHandle;
			}
		}

		/// <summary>
		/// Builds a display string that never contains the password. For example, server "host"
		/// with password auth and user "user1" gives "host[user1:password]", and domain auth gives
		/// "host[domain auth]".
		/// </summary>
		public String ConnectionString
		{
			get
			{
				String strConn = m_strServer + "[";
				switch ( m_tAuthType )
				{
					case SDK.TPCMAuthType.pcmauthWindowsDomain:
					{
						strConn += "domain auth]";
					}
					break;	
					
					case SDK.TPCMAuthType.pcmauthPassword:
					{
						strConn += m_strUsername + ":password]";
					}
					break;	
				}
				return strConn;
			}
		}

		public uint Id
		{
			get
			{
				return m_nId;
			}
		}

		public bool IsDefault
		{
			get
			{
				return m_bIsDefault;
			}
		}

		/// <summary>
		/// Same bit test as IsEventAdmin, written as &gt; 0; for an unsigned value this is
		/// equivalent to != 0.
		/// </summary>
		public bool IsBackupAdmin
		{
			get
			{
				if ( ( m_nPermissions & (uint)TConnectionAccess.connectionaccessBackupAdmin ) > 0 )
				{
					return true;
				}
				return false;
			}
		}

		public bool IsIssueAdmin
		{
			get
			{
				if ( ( m_nPermissions & (uint)TConnectionAccess.connectionaccessIssueAdmin ) > 0 )
				{
					return true;
				}
				return false;
			}
		}
	
		public bool IsPolicyAdmin
		{
			get
			{
				if ( ( m_nPermissions & (uint)TConnectionAccess.connectionaccessPolicyAdmin ) > 0 )
				{
					return true;
				}
				return false;
			}
		}

		public bool IsRepositoryAdmin
		{
			get
			{
				if ( ( m_nPermissions & (uint)TConnectionAccess.connectionaccessReposAdmin ) > 0 )
				{
					return true;
				}
				return false;
			}
		}

		public bool IsScriptAdmin
		{
			get
			{
				if ( ( m_nPermissions & (uint)TConnectionAccess.connectionaccessScriptAdmin ) > 0 )
				{
					return true;
				}
				return false;
			}
		}

		public String Server
		{
			get
			{
				return m_strServer;
			}
		}

		/// <summary>
		/// Builds a fresh Users wrapper on each access and looks the user up by the stored user
		/// name, so every read goes through Users.ByName again.
		/// </summary>
		public UserOrGroup User
		{
			get
			{
				if ( m_bDisposed )
				{
					throw new ObjectDisposedException( ToString() );
				}
				Users oUsers = new Users( this );
				return oUsers.ByName( m_strUsername );
			}
		}

		public SDK.TPCMAuthType AuthType
		{
			get
			{
				return m_tAuthType;
			}
		}

		/// <summary>
		/// Raw bits from the last successful Connect; the bit values are listed in
		/// TConnectionAccess.
		/// </summary>
		public uint Permissions
		{
			get
			{
				return m_nPermissions;
			}
		}

		public String UserName
		{
			get
			{
				return m_strUsername;
			}
		}

		/// <summary>
		/// Starts from an empty string, so the result stays empty unless the SDK call writes a path
		/// into it.
		/// </summary>
		public String PluginPath
		{
			get
			{
				String strPluginPath = "";
				SDK.PCMSERVER_GetPluginPath( Handle, ref strPluginPath );

				return strPluginPath;
			}
		}

		/// <summary>
		/// Returns false when the wait ends with pcmNoMore, after calling OnIdle if it is set.
		/// Returns true after an event has been handled, and throws EServerDisconnected for any
		/// other return code.
		/// </summary>
		public bool WaitForSysEvent()
		{
			SDK.TSysEvent poEvent = new SDK.TSysEvent();
			SDK.TPCMReturnCode tRet = SDK.PCM_WaitForSysEvent( Handle, ref poEvent );

			// Checked before the return code, so an SDK-reported disconnect or error throws its
			// own exception rather than the generic EServerDisconnected below.
			HandleExceptions();

			// pcmNoMore does not throw, so a caller such as WaitForSysEvents simply waits again.
			if ( tRet == SDK.TPCMReturnCode.pcmNoMore )
			{
				if ( OnIdle != null )
				{
					OnIdle();
				}
				return false;
			}
			else if ( tRet != SDK.TPCMReturnCode.pcmSuccess )
			{
				throw new EServerDisconnected();
			}

			// Event types without a case here, and events whose callback is unset, are dropped
			// without action. Custom actions are the exception: they are always answered.
			switch ( poEvent.tType )
			{
				case SDK.TSysEventType.eventUserConnected:
				{
					if ( OnUserConnected != null )
					{
						UserConnectedEvent tConnectedEvt	= new UserConnectedEvent();
						tConnectedEvt.Connection			= this;
						tConnectedEvt.UserName				= poEvent.strUser;
						tConnectedEvt.ClientName			= poEvent.strClient;
						tConnectedEvt.Address				= poEvent.strAddress;
						// Only this event type guards the timestamp. With a year of 0, DateAndTime
						// keeps the event object's default value.
						if ( poEvent.oTimestamp.nYear > 0 )
						{
							tConnectedEvt.DateAndTime		= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );
						}

						OnUserConnected( tConnectedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventUserDisconnected:
				{
					if ( OnUserDisconnected != null )
					{
						UserDisconnectedEvent tDisconnectedEvt	= new UserDisconnectedEvent();
						tDisconnectedEvt.Connection				= this;
						tDisconnectedEvt.UserName				= poEvent.strUser;
						tDisconnectedEvt.ClientName				= poEvent.strClient;
						tDisconnectedEvt.Address				= poEvent.strAddress;
						tDisconnectedEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnUserDisconnected( tDisconnectedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReposCreated:
				{
					if ( OnReposCreated != null )
					{
						ReposCreatedEvent tReposEvt	= new ReposCreatedEvent();
						tReposEvt.Connection		= this;
						tReposEvt.RepositoryName	= poEvent.strRepos;
						tReposEvt.DateAndTime		= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReposCreated( tReposEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReposDeleted:
				{
					if ( OnReposDeleted != null )
					{
						ReposDeletedEvent tReposEvt = new ReposDeletedEvent();
						tReposEvt.Connection		= this;
						tReposEvt.Repos				= poEvent.strRepos;
						tReposEvt.DateAndTime		= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReposDeleted( tReposEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventStreamCreated:
				{
					if ( OnStreamCreated != null )
					{
						StreamCreatedEvent tStreamEvt	= new StreamCreatedEvent();
						tStreamEvt.Connection			= this;
						tStreamEvt.RepositoryName		= poEvent.strRepos;
						tStreamEvt.StreamName			= poEvent.strStream;
						tStreamEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnStreamCreated( tStreamEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventStreamDeleted:
				{
					if ( OnStreamDeleted != null )
					{
						StreamDeletedEvent tStreamEvt	= new StreamDeletedEvent();
						tStreamEvt.Connection			= this;
						tStreamEvt.RepositoryName		= poEvent.strRepos;
						tStreamEvt.StreamName			= poEvent.strStream;
						tStreamEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnStreamDeleted( tStreamEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventChangeSubmitted:
				{
					if ( OnChangeSubmitted != null )
					{
						ChangeSubmittedEvent tChangeSubmittedEvt	= new ChangeSubmittedEvent();
						tChangeSubmittedEvt.Connection						= this;
						tChangeSubmittedEvt.RepositoryName					= poEvent.strRepos;
						tChangeSubmittedEvt.StreamName						= poEvent.strStream;
						tChangeSubmittedEvt.ChangeID						= poEvent.strChangeID;
						tChangeSubmittedEvt.DateAndTime						= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnChangeSubmitted( tChangeSubmittedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReviewAssigned:
				{
					if ( OnReviewAssigned != null )
					{
						ReviewAssignedEvent tReviewAssignedEvt	= new ReviewAssignedEvent();
						tReviewAssignedEvt.Connection			= this;
						tReviewAssignedEvt.RepositoryName		= poEvent.strRepos;
						tReviewAssignedEvt.PreChangeID			= poEvent.strPreChangeID;
						tReviewAssignedEvt.UserName				= poEvent.strUser;
						tReviewAssignedEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReviewAssigned( tReviewAssignedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReviewAccepted:
				{
					if ( OnReviewAccepted != null )
					{
						ReviewAcceptedEvent tReviewAcceptedEvt	= new ReviewAcceptedEvent();
						tReviewAcceptedEvt.Connection			= this;
						tReviewAcceptedEvt.RepositoryName		= poEvent.strRepos;
						tReviewAcceptedEvt.PreChangeID			= poEvent.strPreChangeID;
						tReviewAcceptedEvt.UserName				= poEvent.strUser;
						tReviewAcceptedEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReviewAccepted( tReviewAcceptedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReviewRejected:
				{
					if ( OnReviewRejected != null )
					{
						ReviewRejectedEvent tReviewRejectedEvt	= new ReviewRejectedEvent();
						tReviewRejectedEvt.Connection			= this;
						tReviewRejectedEvt.RepositoryName		= poEvent.strRepos;
						tReviewRejectedEvt.PreChangeID			= poEvent.strPreChangeID;
						tReviewRejectedEvt.UserName				= poEvent.strUser;
						tReviewRejectedEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReviewRejected( tReviewRejectedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventReviewFailed:
				{
					if ( OnReviewFailed != null )
					{
						ReviewFailedEvent tReviewFailedEvt	= new ReviewFailedEvent();
						tReviewFailedEvt.Connection			= this;
						tReviewFailedEvt.RepositoryName		= poEvent.strRepos;
						tReviewFailedEvt.PreChangeID		= poEvent.strPreChangeID;
						tReviewFailedEvt.UserName			= poEvent.strUser;
						tReviewFailedEvt.DateAndTime		= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnReviewFailed( tReviewFailedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventIssueAction:
				{
					if ( OnIssueAction != null )
					{
						IssueActionEvent tIssueActionEvt	= new IssueActionEvent();
						tIssueActionEvt.Connection			= this;
						tIssueActionEvt.RepositoryName		= poEvent.strRepos;
						tIssueActionEvt.IssueRef			= poEvent.strIssueRef;
						tIssueActionEvt.IssueTypeName		= poEvent.strIssueType;
						tIssueActionEvt.IssueActionName     = poEvent.strIssueAction;
						tIssueActionEvt.UserName			= poEvent.strUser;
						tIssueActionEvt.DateAndTime			= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnIssueAction( tIssueActionEvt );
					}
					break;
				}

				// Carries only the event ID; no timestamp or names are copied for this event type.
				case SDK.TSysEventType.eventEventCreated:
				{
					if ( OnEventCreated != null )
					{
						EventCreatedEvent tEventCreatedEvt	= new EventCreatedEvent();
						tEventCreatedEvt.Connection			= this;
						tEventCreatedEvt.EventID			= poEvent.nEventID;

						OnEventCreated( tEventCreatedEvt );
					}
					break;
				}

				case SDK.TSysEventType.eventCustomAction:
				{
					if ( OnCustomAction != null )
					{
						CustomActionEvent tCustomActionEvent = new CustomActionEvent();
						tCustomActionEvent.Connection        = this;
						tCustomActionEvent.RepositoryName    = poEvent.strRepos;
						tCustomActionEvent.StreamName        = poEvent.strStream;
						tCustomActionEvent.ChangeID          = poEvent.strChangeID;
						tCustomActionEvent.Action            = poEvent.strCustomAction;
						tCustomActionEvent.UserName          = poEvent.strUser;
						tCustomActionEvent.DateAndTime       = new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );
						tCustomActionEvent.CustomActionID    = poEvent.nCustomActionID;

						// The reply is built from the event after the handler returns, so the
						// Handled, Success and Message values the handler sets are what the server
						// receives.
						OnCustomAction( ref tCustomActionEvent );
						SDK.PCM_CustomActionReply( Handle, tCustomActionEvent.Handled, tCustomActionEvent.Success, tCustomActionEvent.Message, tCustomActionEvent.CustomActionID );
						HandleExceptions();
					}
					else
					{
						// With no handler set, the server still gets a reply, marked not handled
						// and not successful, with an empty message and the event's own ID.
						SDK.PCM_CustomActionReply( Handle, false, false, string.Empty, poEvent.nCustomActionID );
						HandleExceptions();
					}
					break;
				}

				case SDK.TSysEventType.eventAutoMergeFailed:
				{
					if ( OnAutoMergeFailed != null )
					{
						MergeEvent tMergeEvent				= new MergeEvent();
						tMergeEvent.Connection				= this;
						tMergeEvent.RepositoryName			= poEvent.strRepos;
						tMergeEvent.ChangeID				= poEvent.strChangeID;
						tMergeEvent.StreamName				= poEvent.strStream;
						tMergeEvent.MergeStreamName			= poEvent.strMergeStream;
						tMergeEvent.DateAndTime				= new DateTime( poEvent.oTimestamp.nYear, poEvent.oTimestamp.nMonth, poEvent.oTimestamp.nDay, poEvent.oTimestamp.nHour, poEvent.oTimestamp.nMinute, poEvent.oTimestamp.nSecond );

						OnAutoMergeFailed( tMergeEvent );
					}
					break;
				}

				// Project item events are built by ProjectItemEvent from the raw SDK event rather
				// than copied field by field here.
				case SDK.TSysEventType.eventProjectItemCreated:
				{
					if ( OnProjectItemCreated != null )
					{
						OnProjectItemCreated( new ProjectItemEvent( this, poEvent ) );
					}
					break;
				}

				case SDK.TSysEventType.eventProjectItemAssigned:
				{
					if ( OnProjectItemAssigned != null )
					{
						OnProjectItemAssigned( new ProjectItemEvent( this, poEvent ) );
					}
					break;
				}

				case SDK.TSysEventType.eventProjectItemChangedState:
				{
					if ( OnProjectItemChangedState != null )
					{
						OnProjectItemChangedState( new ProjectItemEvent( this, poEvent ) );
					}
					break;
				}

				case SDK.TSysEventType.eventProjectItemMoved:
				{
					if ( OnProjectItemMoved != null )
					{
						OnProjectItemMoved( new ProjectItemEvent( this, poEvent ) );
					}
					break;
				}

				case SDK.TSysEventType.eventProjectItemUpdated:
				{
					if ( OnProjectItemUpdated != null )
					{
						OnProjectItemUpdated( new ProjectItemEvent( this, poEvent ) );
					}
					break;
				}
			}

			// Checked again after the callbacks, so an error status present on the handle once
			// they have run is raised before returning true.
			HandleExceptions();

			return true;
		}

		/// <summary>
		/// Keeps waiting until WakeUpSysEvents sets m_bShouldWake; otherwise the loop ends only
		/// through an exception. Idle returns (false) do not end the loop. The flag is reset on
		/// entry, so a wake requested before this call starts is discarded; call WakeUpSysEvents
		/// only once the loop is running.
		/// </summary>
		public void WaitForSysEvents()
		{
			m_bShouldWake = false;
			do
			{
				WaitForSysEvent();
			} while ( !m_bShouldWake );
		}

		public void WakeUpSysEvents()
		{
			// Set before the SDK wake call, so a running WaitForSysEvents loop sees the flag as
			// soon as its current wait returns and stops after that pass.
			m_bShouldWake = true;
			SDK.PCM_WakeUpSysEvents( Handle );
			HandleExceptions();
		}

		/// <summary>
		/// True only for pcmSuccess; any error status that HandleExceptions finds throws before the
		/// result is returned.
		/// </summary>
		public bool BeginBackup()
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_BeginBackup( Handle );
			HandleExceptions();
			
			return (tRet == SDK.TPCMReturnCode.pcmSuccess);
		}

		public bool EndBackup()
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_EndBackup( Handle );
			HandleExceptions();
			
			return (tRet == SDK.TPCMReturnCode.pcmSuccess);
		}

		public bool MakeSnapshots()
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_MakeSnapshots( Handle );
			HandleExceptions();
			
			return (tRet == SDK.TPCMReturnCode.pcmSuccess);
		}

		/// <summary>
		/// Turns the handle's pending error status into an exception. pcmExceptDisconnected becomes
		/// EServerDisconnected, and pcmExceptOther becomes EClientError with the SDK message.
		/// pcmExceptNone or any other type returns normally.
		/// </summary>
		internal void HandleExceptions()
		{
			SDK.TExceptionInfo tInfo = new SDK.TExceptionInfo();
			SDK.TPCMReturnCode tRet = SDK.PCM_GetErrorStatus( Handle, ref tInfo );
			// If reading the error status itself fails, nothing is thrown and the caller carries
			// on.
			if ( tRet != SDK.TPCMReturnCode.pcmSuccess )
			{
				return;
			}
			
			switch ( tInfo.tType )
			{
				case SDK.TExceptionType.pcmExceptNone:		{	break;	}
				case SDK.TExceptionType.pcmExceptDisconnected:	{	throw new EServerDisconnected();	}
				case SDK.TExceptionType.pcmExceptOther:		{	throw new EClientError( tInfo.strMessage );	}

				default:	break;
			}
		}

		public void SetMessageHandler( SDK.TMessageDelegate dgOnMessage, IntPtr pvUserData )
		{
			SDK.PCM_SetMessageCB( Handle, dgOnMessage, pvUserData );
		}

		/// <summary>
		/// Fills the cache by stepping the SDK's repository iterator, with pvIter carrying the
		/// iterator state between the first and next calls.
		/// </summary>
		private void LoadRepositories()
		{
			lock ( this )
			{
				// Checked inside the lock, so two threads that both find the cache unloaded
				// enumerate the server only once.
				if ( m_bLoadedRepositories )
				{
					return;
				}

				// A load that threw part way starts again from an empty list.
				m_arrRepositories.Clear();
				SDK.TRepository tPCMRepository	= new SDK.TRepository();
				IntPtr			pvIter			= IntPtr.Zero;
				SDK.TPCMReturnCode tRet			= SDK.PCM_GetFirstRepos( Handle, ref pvIter, ref tPCMRepository );
				HandleExceptions();

				// Stops at the first code other than pcmSuccess. For example, a server with three
				// repositories gives three successful calls and a three-entry list. An error the
				// SDK records as an error status throws from HandleExceptions instead.
				while ( tRet == SDK.TPCMReturnCode.pcmSuccess )
				{
					// Each Repository keeps a back-reference to this connection, plus the SDK's
					// handle and permission bits for that repository.
					Repository tRepos = new Repository( tPCMRepository.nId, tPCMRepository.tHandle, tPCMRepository.strName, tPCMRepository.nPermissions, this );
					m_arrRepositories.Add( tRepos );

					tRet = SDK.PCM_GetNextRepos( Handle, ref pvIter, ref tPCMRepository );
					HandleExceptions();
				}

				// Marks the cache complete. From here on, LoadRepositories returns at once until
				// RefreshConnection clears the flag.
				m_bLoadedRepositories = true;
			}
		}

		/// <summary>
		/// Passes no connection handle, so it neither checks for Dispose nor reads the error
		/// status.
		/// </summary>
		public void SetTraceMask( uint nTraceMask )
		{
			SDK.PCM_SetTraceMask( nTraceMask );
		}
	};
}
