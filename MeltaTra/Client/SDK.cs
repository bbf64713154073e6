/*
 * Declares the managed side of one native library: enums and sequential structs that mirror native
 * layouts, and static extern entry points into one DLL that every import names through DLLNAME.
 * Callers get an opaque IntPtr connection handle from PCM_CreateConnection or
 * PCM_CreateConnectionByID and pass it to nearly every other call. Most calls report status as a
 * TPCMReturnCode and fill a struct passed by ref. Lists are walked with GetFirst/GetNext pairs,
 * either through a caller-held position or through a query handle from a Create call that has a
 * matching Destroy. All imports are internal, so GetWSFileStatus is the only public entry point.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace MeltaTra.Client
{
	/// <summary>
	/// Holds no fields of any kind, so calls share no managed state; all state lives behind the
	/// native handles that callers pass back in.
	/// </summary>
	public class SDK
	{
		/// <summary>
		/// The runtime resolves this file name through its library search on the first call to any
		/// import, not when the class loads. If the file cannot be loaded, that call throws
		/// DllNotFoundException; a name the library does not export throws
		/// EntryPointNotFoundException.
		/// </summary>
		const string DLLNAME = "meltatra-sdk.dll";

		/// <summary>
		/// Six Int32 fields in sequential layout give a 24-byte block that native code reads as
		/// consecutive integers, so the field order must not change. It is passed by value to
		/// PCM_SubmitImportChanges and PCM_CreateUpdatedTasksStreamTypesHandle and embedded inline
		/// in several structs below. Because the fields and the constructor are internal, code
		/// outside the assembly can only obtain default(TDateTime), which is all zeros.
		/// </summary>
		public struct TDateTime
		{
			internal Int32 nYear;
			internal Int32 nMonth;
			internal Int32 nDay;
			internal Int32 nHour;
			internal Int32 nMinute;
			internal Int32 nSecond;

			/// <summary>
			/// Copies only the calendar and clock parts, down to whole seconds. A time of
			/// 14:05:09.750 gives nHour 14, nMinute 5 and nSecond 9, so the 750 milliseconds are
			/// dropped rather than rounded. DateTime.Kind is ignored, so no conversion between
			/// local time and UTC happens; the caller must convert first.
			/// </summary>
			internal TDateTime(DateTime oDateTime)
			{
				nYear   = oDateTime.Year;
				nMonth  = oDateTime.Month;
				nDay    = oDateTime.Day;
				nHour   = oDateTime.Hour;
				nMinute = oDateTime.Minute;
				nSecond = oDateTime.Second;
			}
		}

		/// <summary>
		/// The values are implicit, 0 to 3 in declaration order, and native code delivers them as
		/// integers, so inserting or reordering members would change what each message maps to.
		/// </summary>
		public enum TMessageType
		{
			pcmMsgInfo,
			pcmMsgWarning,
			pcmMsgError,
			pcmMsgFatal
		}

		/// <summary>
		/// Native code calls this through the function pointer made when the delegate is passed to
		/// PCM_SetMessageCB. pvUserData has the same IntPtr type as the argument of that name
		/// there. The caller must keep the delegate object referenced for as long as native code
		/// may call it, because the marshalled pointer does not keep it alive against garbage
		/// collection.
		/// </summary>
		public delegate void TMessageDelegate (TMessageType tType, String strMsg, IntPtr pvUserData);


		/// <summary>
		/// The explicit values fix the integers sent to PCM_CreateConnection and read back in
		/// TPCMConnection.tAuthType, where the enum occupies an int-sized slot.
		/// </summary>
		public enum TPCMAuthType
		{
			pcmauthPassword = 0,		// Password authorisation (default)
			pcmauthWindowsDomain = 1,	// Windows Domain.
			pcmauthCertificate = 2,	// Server will automatically grant access to client if client has the correct certificate.
			pcmauthUnixPassword = 3	// Crypt (UNIX) password is used for authentication
		}

		/// <summary>
		/// The two values are distinct bits and are combined by OR into the nOptions argument of
		/// the connection constructors, together with the TPCMSDKOptions bit. For example, 1 | 2 |
		/// 4 gives 7. Being internal, these bits can be named only inside the assembly.
		/// </summary>
		internal const int PCM_CONNOPT_ALLOC_USING_COM = 1;
		internal const int PCM_CONNOPT_USE_USERDB = 2;

		/// <summary>
		/// SDK option bits for nOptions, the default of every Connection constructor.
		/// pcmsdkoptionMessageCB (4) has a bit of its own beside the PCM_CONNOPT_ bits and asks for
		/// messages through the callback set with PCM_SetMessageCB.
		/// </summary>
		public enum TPCMSDKOptions
		{
			pcmsdkoptionMessageCB = 0x0004
		}

		/// <summary>
		/// Filled by PCM_GetConnectionDetails, so its field order and widths must match the native
		/// struct. nID has the UInt32 type that the GetFirst/GetNextConnection pair and
		/// PCM_CreateConnectionByID use. nPortNo is UInt32 here, while PCM_CreateConnection takes
		/// Int32, so moving a port between them needs a cast. bIsDefault marshals as a 4-byte BOOL.
		/// </summary>
		internal struct TPCMConnection
		{
			internal UInt32 nID;
			internal String strServer;
			internal String strUsername;
			internal UInt32 nPortNo;
			internal TPCMAuthType tAuthType;
			internal bool bIsDefault;
		}

		/// <summary>
		/// Has the same fields as TPCMConnection except nID. None of the imports declared here
		/// takes it, so its layout is not tied to any call in this class.
		/// </summary>
		internal struct TConnection
		{
			internal String strServer;
			internal String strUsername;
			internal UInt32 nPortNo;
			internal TPCMAuthType tAuthType;
			internal bool bIsDefault;
		}

		/// <summary>
		/// The ref UInt32 is both input and output. It has the same type as the nConnectionID that
		/// PCM_CreateConnectionByID accepts. As with every ref argument, C# requires the variable
		/// to be assigned before the call.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstConnection (ref UInt32 nConnectionID);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextConnection (ref UInt32 nConnectionID);
		/// <summary>
		/// Each string is sent as a narrow LPStr. With BestFitMapping off and ThrowOnUnmappableChar
		/// on, a character that has no ANSI equivalent raises ArgumentException before native code
		/// runs instead of being silently replaced. The same rule holds for every import declared
		/// with these two settings. nOptions takes the OR of the option bits;
		/// PCM_CONNOPT_ALLOC_USING_COM together with pcmsdkoptionMessageCB gives 1 | 4 = 5.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern IntPtr PCM_CreateConnection([MarshalAs(UnmanagedType.LPStr)] String strServer, Int32 nPortNo, TPCMAuthType tAuthType, [MarshalAs(UnmanagedType.LPStr)] String strUsername, [MarshalAs(UnmanagedType.LPStr)] String strPassword, UInt32 nOptions);
		/// <summary>
		/// Like PCM_CreateConnection, returns a native connection handle, or IntPtr.Zero when none
		/// was created. The handle is released with PCM_DestroyConnection.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern IntPtr PCM_CreateConnectionByID(UInt32 nConnectionID, UInt32 nOptions);

		/// <summary>
		/// Registers the callback for one connection handle. What is passed is a function pointer
		/// created from the delegate, which is why the delegate's lifetime rule above applies to
		/// the object given here.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_SetMessageCB (IntPtr hConnection, TMessageDelegate pfnCallback, IntPtr pvUserData);
		/// <summary>
		/// ptConnection is the handle returned by one of the Create calls. The struct is passed by
		/// ref, so it is marshalled out to native code and its fields are then read back into the
		/// managed copy.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetConnectionDetails (IntPtr ptConnection, ref TPCMConnection ptConnDetails);
		/// <summary>
		/// Returns nothing, so it gives no status. The handle from PCM_CreateConnection or
		/// PCM_CreateConnectionByID must not be passed to any call after this one.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern void PCM_DestroyConnection(IntPtr ptConnection);

		/// <summary>
		/// pnPermissions is written back through ref. It has the same UInt32 type as
		/// TRepository.nPermissions.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_ConnectToServer(IntPtr ptConnection, ref uint pnPermissions);
		[DllImport(SDK.DLLNAME)] internal static extern void PCM_DisconnectFromServer(IntPtr ptConnection);
		/// <summary>
		/// Answers through a TPCMReturnCode rather than a bool, so callers test the code rather
		/// than a true or false value.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_IsConnected(IntPtr ptConnection);

		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_BeginBackup(IntPtr ptConnection);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_EndBackup(IntPtr ptConnection);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_MakeSnapshots(IntPtr ptConnection);

		/// <summary>
		/// The position is a ref IntPtr, which is pointer-sized: 4 bytes in a 32-bit process and 8
		/// in a 64-bit one. Issue types, fields, states, actions and streams use the same kind of
		/// position. Other lists use a fixed UInt32, and the two must not be swapped, because the
		/// native signature depends on the width.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstRepos (IntPtr hConnection, ref IntPtr pnPos, ref TRepository tRepository);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextRepos (IntPtr hConnection, ref IntPtr pnPos, ref TRepository tRepository);
		/// <summary>
		/// hRepos is an IntPtr, the same type as the tHandle field that TRepository receives while
		/// repositories are enumerated.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_RefreshRepos (IntPtr hConnection, IntPtr hRepos);

		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CreateRepository (IntPtr hConnection, [MarshalAs(UnmanagedType.LPStr)] String strPath);

		/// <summary>
		/// Workspaces are scoped by both a connection and a repository handle. Unlike repositories,
		/// they use a fixed 32-bit UInt32 position.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstWorkspace (IntPtr hConnection, IntPtr hRepos, ref UInt32 nPos, ref TWorkspace tWorkspace);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextWorkspace (IntPtr hConnection, IntPtr hRepos, ref UInt32 nPos, ref TWorkspace tWorkspace);
		/// <summary>
		/// Takes a single IntPtr, the type of TWorkspace.tHandle.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_ReleaseWorkspace (IntPtr hWorkspace);

		/// <summary>
		/// tPathType chooses between pcmPathTypeFolderOnly (1) and pcmPathTypeFullPath (2). The
		/// TWSFolderInfo filled here holds ptHandle, an IntPtr of the kind that
		/// PCM_GetWSFolderFile, PCM_GetWSFileStatus and PCM_ReleaseWSFolder take as ptFolder.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetWSFolder (IntPtr ptWorkspace, [MarshalAs(UnmanagedType.LPStr)] String strPath, TPCMWSPathType tPathType, ref TWSFolderInfo ptFolder);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_ReleaseWSFolder (IntPtr ptFolder);

		/// <summary>
		/// Fills TWSFileInfo. Its ptHandle has the IntPtr type that PCM_ReleaseWSFile accepts.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetWSFolderFile (IntPtr ptFolder, [MarshalAs(UnmanagedType.LPStr)] String strPath, ref TWSFileInfo ptFile);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_ReleaseWSFile (IntPtr ptFile);
		/// <summary>
		/// pnStatus is a UInt32 written through ref. This import is what the public GetWSFileStatus
		/// at the end of the class forwards to.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetWSFileStatus (IntPtr ptFolder, [MarshalAs(UnmanagedType.LPStr)] String strPath, ref UInt32 pnStatus);

		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_WSUpdateToLatest (IntPtr ptWorkspace);
		/// <summary>
		/// An unmappable character in strChangeID raises rather than being replaced, like the
		/// string imports around it.
		/// </summary>
		[DllImport(SDK.DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_WSSynchronise (IntPtr ptWorkspace, String strChangeID);
		/// <summary>
		/// Both flags are marshalled explicitly as 4-byte Win32 BOOLs, matching the other bool
		/// arguments in this class.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_WSDelete (IntPtr ptWorkspace, [MarshalAs(UnmanagedType.Bool)] bool bDeleteFiles, [MarshalAs(UnmanagedType.Bool)] bool bDeleteParentFolders);
		/// <summary>
		/// Both strings follow the narrow-string and unmappable-character rule.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_SubmitChanges(IntPtr ptWorkspace, [MarshalAs(UnmanagedType.LPStr)] String strChangeID, [MarshalAs(UnmanagedType.LPStr)] String strDescription);
		/// <summary>
		/// tDateTime is a TDateTime passed by value, so its 24 bytes are copied into the call. Any
		/// time given here is therefore precise only to the second.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_SubmitImportChanges(IntPtr ptWorkspace, [MarshalAs(UnmanagedType.LPStr)] String strChangeID, [MarshalAs(UnmanagedType.LPStr)] String strDescription, [MarshalAs(UnmanagedType.LPStr)] String strUser, TDateTime tDateTime);

		/// <summary>
		/// Its string parameters have no MarshalAs attribute. Under the default DllImport character
		/// set, which is Ansi, they still go to native code as narrow strings, and the
		/// unmappable-character setting still applies. bForce is an explicit BOOL.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_StreamClobber(IntPtr ptConnection, uint nReposId, string strDescription, uint nSrcStreamId, string strSrcStreamPath, string strSrcChangeId, uint nDstStreamId, string strDstStreamPath, [MarshalAs(UnmanagedType.Bool)] bool bForce, uint nTaskId);

		/// <summary>
		/// Returns a TPCMReturnCode, not a bool, to say whether the path is managed.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_DoesWSManagePath (IntPtr ptWorkspace, [MarshalAs(UnmanagedType.LPStr)] String strPath);

		/// <summary>
		/// Returns an IntPtr transaction handle. It is the ptWSTxn or ptWSTransaction argument of
		/// the commit, destroy, consistency-check and file and folder operations that follow.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern IntPtr PCM_CreateWSTransaction(IntPtr ptWorkspace);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_DestroyWSTransaction(IntPtr ptWSTxn);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_CommitWSTransaction(IntPtr ptWSTxn);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_CheckConsistency(IntPtr ptWSTxn);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CheckoutFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_UndoCheckoutFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CheckinFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_AddFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_DeleteFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_RevertFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFilepath);
		/// <summary>
		/// Unlike PCM_MoveFolder, this call takes a bMoveActualFile flag, which is marshalled as a
		/// 4-byte BOOL.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_MoveFile(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFromPath, [MarshalAs(UnmanagedType.LPStr)] String strToPath, [MarshalAs(UnmanagedType.Bool)] bool bMoveActualFile);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_AddFolder(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFolderpath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_DeleteFolder(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFolderpath);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_MoveFolder(IntPtr ptWSTransaction, [MarshalAs(UnmanagedType.LPStr)] String strFromPath, [MarshalAs(UnmanagedType.LPStr)] String strToPath);

		/// <summary>
		/// Events use a UInt32 position passed by ref, so the same variable has to go back
		/// unchanged from GetFirst to each GetNext. PCM_GetEventCount reports the total through its
		/// own ref UInt32.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstEvent (IntPtr hConnection, ref UInt32 nPos, ref TEvent tEvent);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextEvent (IntPtr hConnection, ref UInt32 nPos, ref TEvent tEvent);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetEventCount (IntPtr hConnection, ref UInt32 nEventCount);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstUser (IntPtr hConnection, ref UInt32 nPos, ref TUser tUser);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextUser (IntPtr hConnection, ref UInt32 nPos, ref TUser tUser);
		/// <summary>
		/// Lookup by id takes the struct before the id. That is the reverse of the
		/// position-then-struct order of the GetFirst/GetNext pair above.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetUserById (IntPtr hConnection, ref TUser tUser, UInt32 nUserId);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetUserCount (IntPtr hConnection, ref UInt32 nUserCount);
		/// <summary>
		/// Has eight positional arguments: six narrow strings and then two explicit BOOLs. Native
		/// code matches arguments only by position, so the order must mirror the native signature
		/// exactly.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_AddUser (IntPtr ptConnection, [MarshalAs(UnmanagedType.LPStr)] string strName, [MarshalAs(UnmanagedType.LPStr)] string strPassword, [MarshalAs(UnmanagedType.LPStr)] string strDescription, [MarshalAs(UnmanagedType.LPStr)] string strEMail, [MarshalAs(UnmanagedType.LPStr)] string strNTCredentials, [MarshalAs(UnmanagedType.LPStr)] string strCertCommonName, [MarshalAs(UnmanagedType.Bool)] bool bPassAuth, [MarshalAs(UnmanagedType.Bool)] bool bUnixAuth);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_DeleteUser (IntPtr ptConnection, [MarshalAs(UnmanagedType.LPStr)] string strName);
		/// <summary>
		/// A single call with a bRemove BOOL serves both directions of the user-to-group mapping.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_MapGroup(IntPtr ptConnection, [MarshalAs(UnmanagedType.LPStr)] String strUserName, [MarshalAs(UnmanagedType.LPStr)] String strGroupName, [MarshalAs(UnmanagedType.Bool)] bool bRemove);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstGroup (IntPtr hConnection, ref UInt32 nPos, ref TGroup tGroup);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextGroup (IntPtr hConnection, ref UInt32 nPos, ref TGroup tGroup);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetGroupById (IntPtr hConnection, ref TGroup tGroup, UInt32 nGroupId);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetGroupCount (IntPtr hConnection, ref UInt32 nGroupCount);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_AddGroup (IntPtr ptConnection, [MarshalAs(UnmanagedType.LPStr)] string strName, [MarshalAs(UnmanagedType.LPStr)] string strDescription);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_DeleteGroup (IntPtr ptConnection, [MarshalAs(UnmanagedType.LPStr)] string strName);

		/// <summary>
		/// Unlike users and groups, client connections take no caller-held position; the
		/// GetFirst/GetNext pair receives only the handle and the struct.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstClientConnection (IntPtr hConnection, ref TClientConnection tClientConnection);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextClientConnection (IntPtr hConnection, ref TClientConnection tClientConnection);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetClientConnectionCount (IntPtr hConnection, ref UInt32 nConnCount);

		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_RefreshConnection (IntPtr hConnection);

		/// <summary>
		/// Licenses follow the same pattern as users: a UInt32 ref position shared by GetFirst and
		/// GetNext, plus a separate count call.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstLicense (IntPtr hConnection, ref UInt32 nPos, ref TLicense tLicense);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextLicense (IntPtr hConnection, ref UInt32 nPos, ref TLicense tLicense);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetLicenseCount (IntPtr hConnection, ref UInt32 nLicenseCount);

		/// <summary>
		/// Issue types use a pointer-sized IntPtr position, unlike the UInt32 position used by
		/// users, groups and licenses.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueType (IntPtr hConnection, ref IntPtr nPos, ref TIssueType tIssueType);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueType (IntPtr hConnection, ref IntPtr nPos, ref TIssueType tIssueType);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeById (IntPtr hConnection, ref TIssueType tIssueType, UInt32 nIssueTypeId);
		/// <summary>
		/// Fills a TIssueXRC, which holds a single string pointer, for the given issue type id.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeXRC (IntPtr hConnection, ref TIssueXRC ptXRC, UInt32 nIssueTypeId);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeCount(IntPtr ptConnection, ref UInt32 pnIssueTypeCount);

		/// <summary>
		/// Fields are scoped by nIssueTypeId and use an IntPtr position. In the count call the type
		/// id comes before the ref count.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueField (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueField tIssueField);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueField (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueField tIssueField);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueFieldCount (IntPtr ptConnection, UInt32 nIssueType, ref UInt32 nCount);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueFieldById (IntPtr hConnection, ref TIssueField tIssueField, UInt32 nIssueFieldId);

		/// <summary>
		/// States follow the same type-scoped, IntPtr-position pattern as fields.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueState (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueState tIssueState);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueState (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueState tIssueState);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueStateCount (IntPtr ptConnection, UInt32 nIssueType, ref UInt32 nCount);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueStateById (IntPtr hConnection, ref TIssueState tIssueState, UInt32 nStateId);

		/// <summary>
		/// Actions follow the same type-scoped, IntPtr-position pattern as fields and states.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueAction (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueAction tIssueAction);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueAction (IntPtr hConnection, UInt32 nIssueTypeId, ref IntPtr nPos, ref TIssueAction tIssueAction);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueActionCount (IntPtr ptConnection, UInt32 nIssueType, ref UInt32 nCount);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueActionById (IntPtr hConnection, ref TIssueAction tIssueAction, UInt32 nIssueActionId);

		/// <summary>
		/// Views are scoped by repository and parent id and use a UInt32 position, unlike the
		/// type-scoped issue lists above.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueView(IntPtr ptConnection, UInt32 nReposId, UInt32 nParentId, ref UInt32 pnPos, ref TIssueView ptIssueView);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueView(IntPtr ptConnection, UInt32 nReposId, UInt32 nParentId, ref UInt32 pnPos, ref TIssueView ptIssueView);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueViewCount(IntPtr ptConnection, UInt32 nReposId, UInt32 nParentId, ref UInt32 nCount);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetIssueViewById(IntPtr ptConnection, UInt32 nReposId, ref TIssueView ptIssueView, UInt32 nIssueViewId);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCM_GetIssueViewByName(IntPtr ptConnection, UInt32 nReposId, ref TIssueView ptIssueView, [MarshalAs(UnmanagedType.LPStr)] string strName);

		/// <summary>
		/// Both create calls return an IntPtr query handle that PCM_DestroyIssueQueryHandle
		/// releases. PCM_GetFirstIssue, PCM_GetNextIssue and PCM_GetIssueCount take that handle, so
		/// the cursor lives in the handle instead of in a position argument.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern IntPtr PCM_CreateIssueQueryHandle (IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueViewId);
		[DllImport(SDK.DLLNAME)] internal static extern IntPtr PCM_CreateAllIssuesQueryHandle (IntPtr ptConnection, UInt32 nReposId);
		[DllImport(SDK.DLLNAME)] internal static extern void PCM_DestroyIssueQueryHandle(IntPtr ptIssueQueryHandle);

		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssue (IntPtr ptConnection, IntPtr ptIssueQueryHandle, ref TIssue ptIssue);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssue (IntPtr ptConnection, IntPtr ptIssueQueryHandle, ref TIssue ptIssue);
		/// <summary>
		/// Looks up by numeric id. PCM_GetIssueByRef finds the same kind of record from a
		/// narrow-string reference.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueById (IntPtr ptConnection, ref TIssue ptIssue, UInt32 nReposId, UInt32 nIssueId);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetIssueByRef (IntPtr ptConnection, ref TIssue ptIssue, UInt32 nReposId, [MarshalAs(UnmanagedType.LPStr)] string strIssueRef);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueCount (IntPtr ptConnection, IntPtr ptIssueQueryHandle, ref UInt32 pnIssueCount);

		/// <summary>
		/// Values are scoped by repository and issue id and use a UInt32 ref position.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstIssueValue(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, ref UInt32 pnPos, ref TIssueValue ptIssueValue);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextIssueValue(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, ref UInt32 pnPos, ref TIssueValue ptIssueValue);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueValueCount(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, ref UInt32 nCount);
		/// <summary>
		/// The value id here is a UInt16, while TIssueValue.nFieldValueId is a UInt32. Passing a
		/// UInt32 therefore needs an explicit cast: in an unchecked context 70000 becomes 70000 −
		/// 65536 = 4464, and in a checked context the cast throws OverflowException.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueValueById(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, ref TIssueValue ptIssueValue, UInt16 nIssueValueId);

		/// <summary>
		/// Returns an IntPtr with no arguments. It has the type of the poIssueValuesHandle
		/// parameter of PCM_AddIssueValueForUpdate, PCM_UpdateIssueValues, PCM_CreateNewIssue and
		/// PCM_DestroyIssueValuesHandle, which share that parameter name.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern IntPtr PCM_StartIssueSave ();
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_AddIssueValueForUpdate (IntPtr poIssueValuesHandle, ref TIssueValue ptIssueValue);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_UpdateIssueValues (IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, IntPtr poIssueValuesHandle);

		/// <summary>
		/// nNewIssueId comes back through ref, so it must be an assigned UInt32 variable before the
		/// call. The description follows the narrow-string and unmappable-character rule.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CreateNewIssue(IntPtr ptConnection, UInt32 nReposId, UInt32 nTypeId, IntPtr poIssueValuesHandle, UInt32 nEndUserId, [MarshalAs(UnmanagedType.LPStr)] string strDescription, UInt32 nTime, ref UInt32 nNewIssueId);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_PerformIssueAction(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, UInt32 nActionId, UInt32 nEndUserId, [MarshalAs(UnmanagedType.LPStr)] string strDescription, UInt32 nTime);

		/// <summary>
		/// Fills a TChangeset for one issue. Its string fields carry no MarshalAs attribute, so
		/// they use the default struct marshalling.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueChangeset(IntPtr ptConnection, UInt32 nReposId, UInt32 nIssueId, ref TChangeset tChange);

		[DllImport(SDK.DLLNAME)] internal static extern void PCM_DestroyIssueValuesHandle(IntPtr poIssueValuesHandle);

		/// <summary>
		/// Streams are scoped by repository id and use a pointer-sized IntPtr position.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_RefreshStreams (IntPtr ptConnection, UInt32 nReposId);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstStream (IntPtr ptConnection, UInt32 nReposId, ref IntPtr pnPos, ref TStream ptStream);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextStream (IntPtr ptConnection, UInt32 nReposId, ref IntPtr pnPos, ref TStream ptStream);

		/// <summary>
		/// Looks up by UInt32 id. PCM_GetStreamByName does the same from a narrow string.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetStreamById (IntPtr hConnection, UInt32 nReposId, ref TStream tStream, UInt32 nStreamId);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetStreamByName (IntPtr hConnection, UInt32 nReposId, ref TStream tStream, [MarshalAs(UnmanagedType.LPStr)] String strName);

		/// <summary>
		/// nBaseStreamID and nBaseChangeRef are plain uint values. The two strings follow the
		/// unmappable-character rule.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CreateStream(IntPtr ptConnection, uint nReposId, uint nFolderID, [MarshalAs(UnmanagedType.LPStr)] string strName, [MarshalAs(UnmanagedType.LPStr)] string strDescription, uint nBaseStreamID, uint nBaseChangeRef);

		/// <summary>
		/// Returns an IntPtr query handle for the folders under a relative path. The
		/// GetFirst/GetNextStreamFolder pair walks it, and PCM_DestroyStreamFolderQueryHandle
		/// releases it.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern IntPtr PCM_CreateStreamFolderQueryHandle(IntPtr ptConnection, uint nReposId, uint nStreamId, [MarshalAs(UnmanagedType.LPStr)] String pszRelativePath);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstStreamFolder(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFolder ptStreamFolder);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextStreamFolder(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFolder ptStreamFolder);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyStreamFolderQueryHandle(IntPtr ptQueryHandle);

		/// <summary>
		/// Fetches one file record directly, without a query handle.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCM_GetStreamFile(IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId, [MarshalAs(UnmanagedType.LPStr)] String pszRelativePath, ref TPCMStreamFile ptStreamFile);
		/// <summary>
		/// Returns an IntPtr query handle with its own GetFirst, GetNext and Destroy calls, the
		/// same pattern as stream folders.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern IntPtr PCM_CreateStreamFileQueryHandle(IntPtr ptConnection, uint nReposId, uint nStreamId, [MarshalAs(UnmanagedType.LPStr)] string pszRelativePath);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstStreamFile(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFile ptStreamFile);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextStreamFile(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFile ptStreamFile);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyStreamFileQueryHandle(IntPtr ptQueryHandle);

		/// <summary>
		/// Revisions are keyed by nFileId, a uint with the same width as TPCMStreamFile.nId and
		/// TPCMStreamFileRev.nFileID.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateStreamFileRevQueryHandle(IntPtr ptConnection, uint nReposId, uint nStreamId, uint nFileId);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstStreamFileRev(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFileRev ptStreamFileRev);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextStreamFileRev(IntPtr ptConnection, IntPtr ptQueryHandle, ref TPCMStreamFileRev ptStreamFileRev);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyStreamFileRevQueryHandle(IntPtr ptQueryHandle);
		/// <summary>
		/// Returns an IntPtr stream handle, the ptStream that PCM_ReadFromStream and
		/// PCM_CloseStream take.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_OpenStreamFileRev(IntPtr ptConnection, uint nReposID, uint nStreamID, uint nFileID, uint nRevision);

		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_CloseStream(IntPtr ptStream);
		/// <summary>
		/// The result is a plain uint rather than a TPCMReturnCode. The caller allocates pbyBuffer,
		/// and nOffset and nSize are unsigned, so negative values cannot be expressed.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern uint PCM_ReadFromStream(IntPtr ptStream, [MarshalAs(UnmanagedType.LPArray)] byte[] pbyBuffer, uint nOffset, uint nSize);

		/// <summary>
		/// All three paths are narrow strings that follow the unmappable-character rule.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCM_CreateClientWorkspace(IntPtr ptConnection, uint nReposId, uint nStreamId, [MarshalAs(UnmanagedType.LPStr)] String pszStreamFolderPath, [MarshalAs(UnmanagedType.LPStr)] String pszOSRootPath, [MarshalAs(UnmanagedType.LPStr)] String pszFriendlyName);
		/// <summary>
		/// The four trailing bools have no MarshalAs attribute, but a bool parameter in platform
		/// invoke defaults to a 4-byte Win32 BOOL, the same as the explicitly marked ones
		/// elsewhere.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCM_CreateClientWorkspaceAdvanced(IntPtr ptConnection, uint nReposId, uint nStreamId, [MarshalAs(UnmanagedType.LPStr)] String pszStreamFolderPath, [MarshalAs(UnmanagedType.LPStr)] String pszOSRootPath, [MarshalAs(UnmanagedType.LPStr)] String pszFriendlyName, bool bUpdate, bool bDownloadAllRevisions, bool bStoreDatabaseInHomeDir, bool bMakeFilesReadOnly);

		/// <summary>
		/// The explicit values 0 and 1 are what the workspace changeset and change-query creators
		/// receive as tType.
		/// </summary>
		internal enum TPCMWSChangesType
		{
			pcmWSLocalChanges = 0,
			pcmWSIntegChanges = 1
		}

		/// <summary>
		/// Four creators return IntPtr changeset query handles. PCM_DestroyChangesetsQueryHandle
		/// releases them, and the GetFirst, GetNext and Count calls read through them.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateChangesetsQueryHandle(IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern IntPtr PCM_CreateChangesetQueryHandleForName(IntPtr ptConnection, UInt32 nReposId, [MarshalAs(UnmanagedType.LPStr)] String strChangeName);
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateChangesetQueryHandleForId(IntPtr ptConnection, UInt32 nReposId, UInt32 nChangeId);
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateWSChangesetsQueryHandle(IntPtr ptConnection, IntPtr ptWorkspace, TPCMWSChangesType tType);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyChangesetsQueryHandle(IntPtr ptChangesetsQueryHandle);
		/// <summary>
		/// Returns another IntPtr, a handle of the same kind that PCM_DestroyChangesetsQueryHandle
		/// accepts.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CopyChangesetsQueryHandle(IntPtr ptChangesetsQueryHandle);
		/// <summary>
		/// The cursor lives in the query handle, so GetFirst and GetNext take only the connection,
		/// the handle and the struct to fill.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstChangeset(IntPtr ptConnection, IntPtr ptChangesetsQueryHandle, ref TChangeset ptChangeset);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextChangeset(IntPtr ptConnection, IntPtr ptChangesetsQueryHandle, ref TChangeset ptChangeset);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetChangesetCount(IntPtr ptConnection, IntPtr ptChangesetsQueryHandle, ref UInt32 pnChangesetCount);

		/// <summary>
		/// Change-item queries mirror changeset queries, with a create, destroy and copy call and
		/// then GetFirst, GetNext and Count.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern IntPtr PCM_CreateChangeQueryHandle(IntPtr ptConnection, UInt32 nReposId, [MarshalAs(UnmanagedType.LPStr)] String strChangeId);
		/// <summary>
		/// Takes a TPCMWSChangesType plus a UInt32 nID, so it is scoped by workspace rather than by
		/// repository.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateWSChangeQueryHandle(IntPtr ptConnection, IntPtr ptWorkspace, TPCMWSChangesType tType, UInt32 nID);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyChangeQueryHandle(IntPtr ptChangeQueryHandle);
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CopyChangeQueryHandle(IntPtr ptChangeQueryHandle);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstChangeItem(IntPtr ptConnection, IntPtr ptChangeQueryHandle, ref TChangeItem ptChangeItem);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextChangeItem(IntPtr ptConnection, IntPtr ptChangeQueryHandle, ref TChangeItem ptChangeItem);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetChangeItemCount(IntPtr ptConnection, IntPtr ptChangeQueryHandle, ref UInt32 pnChangeItemCount);

		/// <summary>
		/// Both calls take only a connection handle. The first fills a TSysEvent through ref.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_WaitForSysEvent (IntPtr hConnection, ref TSysEvent tEvent);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_WakeUpSysEvents (IntPtr hConnection);

		/// <summary>
		/// Fills TExceptionInfo. Its tType is an int-sized TExceptionType, and its message is a
		/// narrow string pointer.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetErrorStatus (IntPtr hConnection, ref TExceptionInfo ptExceptionInfo);

		/// <summary>
		/// Custom properties are scoped by repository and stream and use a UInt32 ref position. The
		/// by-name lookup also takes that position.
		/// </summary>
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetFirstCustomProperty (IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId, ref UInt32 nPos, ref TCustomProperty tProperty);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetNextCustomProperty (IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId, ref UInt32 nPos, ref TCustomProperty tProperty);
		[DllImport(SDK.DLLNAME)] internal static extern TPCMReturnCode PCM_GetCustomPropertyCount (IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId, ref UInt32 nCount);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_GetCustomPropertyValueByName (IntPtr ptConnection, UInt32 nReposId, UInt32 nStreamId, ref UInt32 nPos, [MarshalAs(UnmanagedType.LPStr)] String strName, ref TCustomProperty tProperty);
		/// <summary>
		/// nCustomActionID is a UInt32 here, while TSysEvent carries it as a UInt16. Passing the
		/// event's value widens implicitly with no loss, for example 65535 stays 65535.
		/// </summary>
		[DllImport (SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern TPCMReturnCode PCM_CustomActionReply(IntPtr hConnection, [MarshalAs(UnmanagedType.Bool)] bool bHandled, [MarshalAs(UnmanagedType.Bool)] bool bSuccess, [MarshalAs(UnmanagedType.LPStr)] String strMessage, UInt32 nCustomActionID);

		/// <summary>
		/// File types take no position argument. PCM_GetFileType looks one up by a narrow-string
		/// type name.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstFileType(IntPtr hConnection, UInt32 nReposId, ref TFileType tFileType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextFileType(IntPtr hConnection, UInt32 nReposId, ref TFileType tFileType);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCM_GetFileType(IntPtr hConnection, UInt32 nReposId, ref TFileType tFileType, [MarshalAs(UnmanagedType.LPStr)] String strFileType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFileTypeCount(IntPtr hConnection, UInt32 nReposId, ref UInt32 nFileTypeCount);

		/// <summary>
		/// Policy sets take no position argument, but individual policies do.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstPolicySet (IntPtr hConnection, ref TPolicySet tPolicySet);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextPolicySet (IntPtr hConnection, ref TPolicySet tPolicySet);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetPolicySet (IntPtr hConnection, ref TPolicySet tPolicySet, UInt32 nPolicySetId);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetPolicySetCount (IntPtr hConnection, ref UInt32 nPolicySetCount);
		/// <summary>
		/// Here pnPos comes after the struct, the reverse of the position-then-struct order used by
		/// users, groups and the other lists.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstPolicy (IntPtr hConnection, UInt32 nPolicySetId, ref TPolicy tPolicy, ref UInt32 pnPos);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextPolicy (IntPtr hConnection, UInt32 nPolicySetId, ref TPolicy tPolicy, ref UInt32 pnPos);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetPolicyCount (IntPtr ptConnection, UInt32 nPolicySetId, ref UInt32 nCount);

		/// <summary>
		/// nOptions and nRecursiveOptions take TStreamDataGetOption bit combinations. For example,
		/// pcmStreamGetTasks | pcmStreamGetOpen gives 0x0001 | 0x0080 = 0x0081, and the
		/// StreamDataRecurse constants fit nRecursiveOptions.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateChildStreamTypesHandle(IntPtr ptConnection, UInt32 nReposId, UInt32 nParentId, UInt32 nOptions, UInt32 nRecursiveOptions);
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateChangesetStreamTypesHandle(IntPtr ptConnection, UInt32 nReposId, UInt32 nChangeRef);
		/// <summary>
		/// tLastUpdateTime is a TDateTime passed by value, so the time it carries is precise only
		/// to the second.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CreateUpdatedTasksStreamTypesHandle(IntPtr ptConnection, UInt32 nReposId, UInt32 nProjectId, TDateTime tLastUpdateTime);
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCM_DestroyStreamTypesHandle(IntPtr ptQueryHandle);
		/// <summary>
		/// Returns a second IntPtr handle, of the kind that PCM_DestroyStreamTypesHandle releases.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern IntPtr PCM_CopyStreamTypesHandle(IntPtr ptQueryHandle);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetStreamTypeByID(IntPtr ptConnection, UInt32 nReposID, UInt32 nStreamTypeID, ref TStreamType tStreamType);
		/// <summary>
		/// Returns the stream type id directly as a UInt32, with no TPCMReturnCode.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCM_GetStreamTypeIDFromStreamID(IntPtr ptConnection, UInt32 nReposID, UInt32 nStreamID);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetFirstStreamType(IntPtr ptConnection, IntPtr ptQueryHandle, ref TStreamType tStreamType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetNextStreamType(IntPtr ptConnection, IntPtr ptQueryHandle, ref TStreamType tStreamType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_GetStreamTypeCount(IntPtr hConnection, IntPtr ptQueryHandle, ref UInt32 nCount);
		/// <summary>
		/// The TStreamType is passed by ref, so the caller fills it going in and native changes are
		/// copied back into it.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_CreateStreamType(IntPtr ptConnection, IntPtr ptQueryHandle, ref TStreamType tStreamType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_UpdateStreamType(IntPtr ptConnection, UInt32 nReposID, ref TStreamType tStreamType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_CreateStreamTypeStream(IntPtr ptConnection, UInt32 nReposID, ref TStreamType tStreamType);
		/// <summary>
		/// Both stream types are passed by ref, and the child comes first.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_MoveStreamType(IntPtr ptConnection, UInt32 nReposID, ref TStreamType tChildStreamType, ref TStreamType tParentStreamType);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCM_AddTaskChangeset(IntPtr ptConnection, UInt32 nReposID, UInt32 nTaskID, UInt32 nChangeRef);

		/// <summary>
		/// The three id-mapping calls return a UInt32 directly instead of a TPCMReturnCode.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCM_GetPluginIDFromPureCMID(IntPtr ptConnection, UInt32 nReposID, UInt32 nPluginType, UInt32 nPureCMID);
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCM_GetPureCMIDFromPluginID(IntPtr ptConnection, UInt32 nReposID, UInt32 nPluginType, UInt32 nPluginID);
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCM_SetPluginIDForPureCMID(IntPtr ptConnection, UInt32 nReposID, UInt32 nPluginType, UInt32 nPureCMID, UInt32 nPluginID);

		/// <summary>
		/// Takes no connection handle, unlike most calls in this class, and returns a UInt32.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCM_SetTraceMask(UInt32 nTraceMask);

		/// <summary>
		/// pnID is an out parameter, so no prior assignment is needed. It is the nPluginID that the
		/// get and set calls below take.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern TPCMReturnCode PCMSERVER_AddPlugin([MarshalAs(UnmanagedType.LPStr)] String strAssembly, [MarshalAs(UnmanagedType.LPStr)] String strClass, [MarshalAs(UnmanagedType.LPStr)] String strInstance, out UInt32 pnID);
		/// <summary>
		/// The get calls fill an enum through out. The set calls pass the enum by value.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCMSERVER_GetPluginRequest(UInt32 nPluginID, out TPCMPluginRequest ptRequest);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCMSERVER_SetPluginRequest(UInt32 nPluginID, TPCMPluginRequest tRequest);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCMSERVER_GetPluginStatus(UInt32 nPluginID, out TPCMPluginStatus ptStatus);
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCMSERVER_SetPluginStatus(UInt32 nPluginID, TPCMPluginStatus tStatus);
		/// <summary>
		/// hConnection comes back through out as an IntPtr, the same type as the handles passed to
		/// the PCM_ calls.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern TPCMReturnCode PCMSERVER_GetPluginConnection(UInt32 nPluginID, out IntPtr hConnection);
		/// <summary>
		/// The three log calls return nothing. Their strings follow the unmappable-character rule.
		/// </summary>
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern void PCMSERVER_LogInfo([MarshalAs(UnmanagedType.LPStr)] string strMessage);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern void PCMSERVER_LogWarning([MarshalAs(UnmanagedType.LPStr)] string strMessage);
		[DllImport(SDK.DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
		internal static extern void PCMSERVER_LogError([MarshalAs(UnmanagedType.LPStr)] string strMessage);
		/// <summary>
		/// Returns a UInt16, so the value lies in 0 to 65535. It widens implicitly to the Int32
		/// port that PCM_CreateConnection takes.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt16 PCMSERVER_GetPortNo();
		[DllImport(SDK.DLLNAME)]
		internal static extern UInt32 PCMSERVER_GetPluginPwd();
		/// <summary>
		/// strPath is a ref String, so C# requires it to be assigned before the call, and the
		/// runtime marshals it in both directions.
		/// </summary>
		[DllImport(SDK.DLLNAME)]
		internal static extern void PCMSERVER_GetPluginPath(IntPtr ptConnection, ref String strPath);

		/// <summary>
		/// Passed as nRecursiveOptions: no recursion, or recursion into every kind of child.
		/// </summary>
		public const UInt32 StreamDataRecurseNone = (UInt32)TStreamDataGetOption.pcmRecurseNone;
		/// <summary>
		/// Equals pcmRecurseAll, 0x9FF6, which sets bits 0x8000, 0x1000, 0x0800, 0x0400, 0x0200,
		/// 0x0100, 0x0080, 0x0040, 0x0020, 0x0010, 0x0004 and 0x0002. It leaves out
		/// pcmStreamGetTasks (0x0001), pcmStreamGetReleases (0x0008), pcmStreamGetOwnerMe (0x2000)
		/// and pcmStreamGetOwnerMyGroup (0x4000).
		/// </summary>
		public const UInt32 StreamDataRecurse = (UInt32)TStreamDataGetOption.pcmRecurseAll;

		/// <summary>
		/// The implicit values run from 0 to 19 in declaration order, and native code delivers them
		/// as integers inside TSysEvent. Inserting a member would shift every later value.
		/// </summary>
		internal enum TSysEventType
		{
			eventUserConnected,   // user connected
			eventUserDisconnected,   // user disconnected
			eventReposCreated,   // repos created
			eventReposDeleted,   // repos deleted
			eventStreamCreated,   // stream created
			eventStreamDeleted,   // stream deleted
			eventChangeSubmitted,   // change submitted
			eventReviewAssigned,   // code review requested, change is in pending state
			eventReviewAccepted,   // code review request accepted, change is now in submitted state
			eventReviewRejected,   // code review request rejected, change is now in rejected state
			eventReviewFailed,  // code review committed, change is now in failed state
			eventIssueAction,  // issue action performed
			eventEventCreated,   // Event Created
			eventCustomAction,   // Custom Action
			eventAutoMergeFailed,// Automatic merge with stream failed
			eventProjectItemCreated,  //Project Item Created
			eventProjectItemAssigned, //Project Item Assigned to user
			eventProjectItemChangedState, //Project Item Changed State
			eventProjectItemMoved, // Project Item Moved
			eventProjectItemUpdated //Project Item Updated
		}

		/// <summary>
		/// Entries up to 0x8000 are single bits; pcmStreamGetActive and the later entries are
		/// unions of those bits, and pcmRecurseNone is zero.
		/// </summary>
		public enum TStreamDataGetOption
		{
			pcmStreamGetTasks           =   0x0001,
			pcmStreamGetFeatures        =   0x0002,
			pcmStreamGetFolders         =   0x0004,
			pcmStreamGetReleases        =   0x0008,
			pcmStreamGetVersions        =   0x0010,
			pcmStreamGetProjects        =   0x0020,
			pcmStreamGetCreated         =   0x0040,
			pcmStreamGetOpen            =   0x0080,
			pcmStreamGetAssigned        =   0x0100,
			pcmStreamGetWorking         =   0x0200,
			pcmStreamGetFixed           =   0x0400,
			pcmStreamGetClosed          =   0x0800,
			pcmStreamGetRejected        =   0x1000,
			pcmStreamGetOwnerMe         =   0x2000,
			pcmStreamGetOwnerMyGroup    =   0x4000,
			pcmStreamGetVersionFolders  =   0x8000,
			/// <summary>
			/// 0x0040 | 0x0080 | 0x0100 | 0x0200 = 0x03C0, the union of Created, Open, Assigned and
			/// Working.
			/// </summary>
			pcmStreamGetActive          =   0x03C0,
			/// <summary>
			/// 0x0400 | 0x0800 | 0x1000 = 0x1C00, the union of Fixed, Closed and Rejected.
			/// </summary>
			pcmStreamGetInactive        =   0x1C00,
			/// <summary>
			/// pcmStreamGetTasks | pcmStreamGetActive | pcmStreamGetInactive = 0x0001 | 0x03C0 |
			/// 0x1C00 = 0x1FC1.
			/// </summary>
			pcmStreamGetAllTasks        =   0x1FC1,
			/// <summary>
			/// 0x8000 | 0x0020 | 0x0010 | 0x0004 | 0x0002 = 0x8036, the union of VersionFolders,
			/// Projects, Versions, Folders and Features.
			/// </summary>
			pcmStreamGetAllTypesWithChildren=0x8036,
			/// <summary>
			/// Zero sets no bits, which is the value behind StreamDataRecurseNone.
			/// </summary>
			pcmRecurseNone              =   0x0,
			/// <summary>
			/// pcmStreamGetAllTypesWithChildren | pcmStreamGetActive = 0x8036 | 0x03C0 = 0x83F6,
			/// since the two share no bits.
			/// </summary>
			pcmRecurseActive            =   0x83F6,
			/// <summary>
			/// pcmStreamGetAllTypesWithChildren | pcmStreamGetActive | pcmStreamGetInactive =
			/// 0x8036 | 0x03C0 | 0x1C00 = 0x9FF6.
			/// </summary>
			pcmRecurseAll               =   0x9FF6
		}
		/// <summary>
		/// The implicit values 0 to 5 are stored in TStreamType.tType as an int, so the member
		/// order is part of the native layout.
		/// </summary>
		public enum TStreamDataType
		{
			pcmStreamTypeProject,
			pcmStreamTypeVersion,
			pcmStreamTypeFeature,
			pcmStreamTypeTask,
			pcmStreamTypeRelease,
			pcmStreamTypeVersionFolder
		}
		/// <summary>
		/// The implicit values 0 to 4 are stored in TStreamType.tState, so reordering the members
		/// changes what native code reads.
		/// </summary>
		public enum TStreamDataState
		{
			Open,
			Completed,
			Closed,
			Rejected,
			Unknown
		}
		/// <summary>
		/// The layout is sequential, with 32-bit ids, string pointers, 4-byte bools and two UInt16
		/// fields. The UInt16 fields affect padding, so the field order must match native exactly.
		/// The struct travels by ref both into and out of the create, update, move and lookup
		/// calls.
		/// </summary>
		internal struct TStreamType
		{
			internal UInt32 nId;
			internal UInt32 nParentId;
			internal UInt32 nProjectId;
			internal UInt32 nVersionId;
			internal TStreamDataType tType;
			internal TStreamDataState tState;
			internal String pszName;
			internal String pszDescription;
			internal bool bInheritOwnerFromParent;
			internal UInt32 nOwnerId;
			internal UInt32 nStreamId;
			internal bool bCreateNewStream;
			internal UInt32 nStreamParentId;
			internal UInt16 nUnits;
			internal UInt16 nPriority;
			internal bool bIsActive;
			[MarshalAs(UnmanagedType.LPStr)]
			internal String strUrl;
		}

		/// <summary>
		/// The values are separate bits and can be combined: checked out and modified gives 0x0001
		/// | 0x0100 = 0x0101. Bits 0x0004 and 0x0008 are not named here. Without a Flags attribute,
		/// ToString on 0x0101 prints 257 rather than member names.
		/// </summary>
		public enum TPCMFileStates
		{
			pcmFileCheckedOut   = 0x0001,   // File has been checked out.
			pcmFileLockedByOthers   = 0x0002,   // File has been checked out by someone else exclusively.
			pcmFileAdding   = 0x0010,   // File is being added in this transaction.
			pcmFileBeingChanged = 0x0020,   // File checkin/delete/rename is in progress.
			pcmFileLockedByMe = 0x0040,   // File has been checked out exclusively by the local user.
			pcmFileOutOfDate  = 0x0080,   // File is out of date. There is a newer version on the server.
			pcmFileModified = 0x0100,   // File is different to the base rev on the server.
		}

		/// <summary>
		/// TChangeItem stores this as an int-sized enum, while TPCMStreamFileRev holds the same
		/// values 0 to 4 in a UInt16, so moving a value between them needs a cast.
		/// </summary>
		public enum TPCMChangeItemType
		{
			pcmAdd  = 0x00,   // Added
			pcmEdit = 0x01,   // Edited
			pcmAddFolder  = 0x02,   // Folder added
			pcmDelete = 0x03,   // Deleted
			pcmDeleteFolder = 0x04,   // Folder deleted
		}

		/// <summary>
		/// Only 0 is pcmSuccess. A check written as "not equal to pcmSuccess" also catches
		/// pcmNoMore (1) and pcmSuccessButArrayTooSmall (3).
		/// </summary>
		public enum TPCMReturnCode
		{
			pcmSuccess                    = 0,
			pcmNoMore                     = 1,
			pcmFailure                    = 2,
			pcmSuccessButArrayTooSmall    = 3,
			pcmFailedToConnect            = 4,
			pcmAlreadyCheckedOut          = 5,
			pcmCheckedOutExclusive        = 6,
			pcmNotControlled              = 7,
			pcmUnderReview                = 8,
			pcmAccessDenied               = 9,
			pcmInvalidPath                = 10,
			pcmHasConflicts                = 11,
			pcmEmptyChangeset              = 12
		}

		/// <summary>
		/// The layout is sequential; strings travel as narrow pointers and Boolean fields as 4-byte
		/// BOOLs.
		/// </summary>
		internal struct TUser
		{
			internal UInt32 nId;
			[MarshalAs(UnmanagedType.LPStr)] internal String strName;
			[MarshalAs(UnmanagedType.LPStr)] internal String strDesc;
			[MarshalAs(UnmanagedType.LPStr)] internal String strEmail;
			[MarshalAs(UnmanagedType.LPStr)] internal String strAuth;
			internal Boolean bPasswordAuth;
			[MarshalAs(UnmanagedType.LPStr)] internal String strCertCommonName;
			[MarshalAs(UnmanagedType.LPStr)] internal String strNTCredentials;
			internal Boolean bLocked;
			/// <summary>
			/// Sixteen UInt32 slots are stored inline, 64 bytes, so this count is part of the
			/// struct size that native code expects.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] internal UInt32[] anGroupId;
			internal TPCMUserType tUserType;
		}

		/// <summary>
		/// The explicit values 0 to 5 appear as tUserType in both TUser and TGroup.
		/// </summary>
		public enum TPCMUserType
		{
			pcmuserReal = 0,
			pcmuserEveryone = 1,
			pcmuserSelf = 2,
			pcmuserOwner = 3,
			pcmuserNoone = 4,
			pcmuserCreation = 5 // pseudo username that returns the user that common name in the client cert corresponds to
		}

		/// <summary>
		/// tUserType lets a group record carry the same TPCMUserType values as a user record.
		/// </summary>
		internal struct TGroup
		{
			internal UInt32 nId;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strDesc;
			internal TPCMUserType tUserType;
		}

		/// <summary>
		/// The implicit values run from 0 to 5, with pcmIssuevalueNone last at 5 rather than at 0,
		/// so default(TPCMIssueValueType) is pcmIssuevalueString.
		/// </summary>
		public enum TPCMIssueValueType
		{
			pcmIssuevalueString,       // string value
			pcmIssuevalueInteger,       // integer value
			pcmIssuevalueBool,       // boolean value
			pcmIssuevalueEnum,        // enumeration value, one of a predefined list of strings
			pcmIssuevalueDate,        // date time value
			pcmIssuevalueNone
		}

		/// <summary>
		/// nMinValue and nMaxValue are signed Int32, while the ids and nMaxChars are unsigned.
		/// tValueType selects which of these limits describes the field.
		/// </summary>
		internal struct TIssueField
		{
			internal UInt32 nId;
			internal UInt32 nType;
			[MarshalAs(UnmanagedType.LPStr)] internal string strName;
			[MarshalAs(UnmanagedType.LPStr)]internal string strLabel;
			[MarshalAs(UnmanagedType.LPStr)]internal string strDefault;
			internal TPCMIssueValueType tValueType;
			internal Boolean bMultiLine;
			internal UInt32 nMaxChars;
			internal Int32 nMinValue;
			internal Int32 nMaxValue;
			[MarshalAs(UnmanagedType.LPStr)]internal string strValues;
		}

		/// <summary>
		/// The implicit values 0 to 2 fill TIssueAction.tEndUserType.
		/// </summary>
		public enum TPCMIssueActionEndUserType
		{
			pcmEnduserAll,
			pcmEnduserGroup,
			pcmEnduserUser
		}

		/// <summary>
		/// Four inline arrays of 64 UInt32 each take 256 slots, 1024 bytes, so this struct is
		/// large, and every SizeConst is part of its native size.
		/// </summary>
		internal struct TIssueAction
		{
			internal UInt32 nId;
			internal UInt32 nType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strLabel;
			internal UInt32 nEndState;
			internal TPCMIssueActionEndUserType tEndUserType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] internal UInt32[] anValidEndUsers;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] internal UInt32[] anValidOperators;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] internal UInt32[] anMandatoryFields;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] internal UInt32[] anNotifiedUsers;
			internal Boolean bNeedsDescription;
			internal Boolean bRejectChanges;
			internal Boolean bRequiresChange;
			internal Boolean bRequiresTime;
		}

		/// <summary>
		/// The members form four groups of four, in the order Inactive, Active, Cleared, Rejected.
		/// Value = 4 × (group − 1) + position, so pcmIssueimgCleared3 = 4 × 2 + 2 = 10.
		/// </summary>
		public enum TPCMIssueImage
		{ 
			pcmIssueimgInactive1,
			pcmIssueimgActive1,
			pcmIssueimgCleared1,
			pcmIssueimgRejected1,
			pcmIssueimgInactive2,
			pcmIssueimgActive2,
			pcmIssueimgCleared2,
			pcmIssueimgRejected2,
			pcmIssueimgInactive3,
			pcmIssueimgActive3,
			pcmIssueimgCleared3,
			pcmIssueimgRejected3,
			pcmIssueimgInactive4,
			pcmIssueimgActive4,
			pcmIssueimgCleared4,
			pcmIssueimgRejected4
		}
		/// <summary>
		/// Holds two inline arrays: 64 modifiable-field slots and 16 valid-action slots.
		/// </summary>
		internal struct TIssueState
		{
			internal UInt32 nId;
			internal UInt32 nType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strLabel;
			internal TPCMIssueImage tImage;
			internal Boolean bActive;
			internal Boolean bChangeAccept;
			internal UInt32 nActivationActionId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] internal UInt32[] anModifiableFields;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]internal UInt32[] anValidActions;
		}
		/// <summary>
		/// The implicit values are 0 for a folder and 1 for a view.
		/// </summary>
		public enum TPCMIssueViewType
		{
			pcmIssueviewFolder,			
			pcmIssueviewView
		}

		/// <summary>
		/// Thirty-two inline UInt32 filter slots follow the name pointer and the view type.
		/// </summary>
		internal struct TIssueView
		{
			internal UInt32 nId;
			internal UInt32 nParentId;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			internal TPCMIssueViewType tViewType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] internal UInt32[] anFilterTypes;
			internal UInt32 nUserAccess;
		}

		internal struct TIssueType
		{
			internal UInt32 nId;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strIssueRefFormat;
			internal UInt32 nCreationAction;          // The ID of the action that creates new issues of this type
			internal UInt32 nDisplayField;            // The ID of the field used as default display name for issues of this type
			internal UInt32 nDefaultSubmissionAction; // The Id of the action to use to submit changesets
		}

		/// <summary>
		/// Wraps a single narrow string pointer so that it can be filled through a ref struct
		/// argument.
		/// </summary>
		internal struct TIssueXRC
		{
			[MarshalAs(UnmanagedType.LPStr)]internal String strXRC;
		}

		internal struct TIssue
		{
			internal UInt32 nId;						// Id. 1st param is repos id.
			[MarshalAs(UnmanagedType.LPStr)]internal String strRef;					// Human-readable ref. Valid in context of the repos
			internal UInt32 nTypeId;					// Actually issue type Id.
			internal UInt32 nStateId;					// State Id.
			internal UInt32 nUserId;					// Id of the user that has currently taken ownership of this task
			internal UInt32 nReviewChangeId;			// Id of any currently associated review
		}
		/// <summary>
		/// Passed by ref to PCM_AddIssueValueForUpdate and filled by the issue-value GetFirst,
		/// GetNext and ById calls.
		/// </summary>
		internal struct TIssueValue
		{
			internal UInt32 nFieldValueId;				// The field ID to associate this value with
			[MarshalAs(UnmanagedType.LPStr)]internal String strFieldValue;				// The value as a string. It must be in the correct format for the corresponding
														// field. For example, if the field is of type character/string, the format is pretty
														// much any text. If the field is of type date/time then the string should be in the standard
														// YYYY-MM-DD HH:MM:SS format. 
														// If the field is of type enum then the string should be one of the semi-colon delimited strings.
														// It can be a task ref string or "NULL" to unset the associated field.
		}

		/// <summary>
		/// tHandle is pointer-sized, so its offset, and the offset of the fields after it, depend
		/// on whether the process is 32-bit or 64-bit.
		/// </summary>
		internal struct TRepository
		{
			internal UInt32  nId;
			internal IntPtr tHandle;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			internal UInt32  nPermissions;
		}

		/// <summary>
		/// tDiscTime is an inline 24-byte TDateTime, and nConnCount is a signed Int32.
		/// </summary>
		internal struct TClientConnection
		{
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strClient;
			[MarshalAs(UnmanagedType.LPStr)]internal String strIPAddress;
			internal TDateTime tDiscTime;
			internal Int32 nConnCount;
		}

		/// <summary>
		/// The TDateTime sits inline between the id string and the user string, so field order sets
		/// every later offset.
		/// </summary>
		internal struct TEvent
		{
			[MarshalAs(UnmanagedType.LPStr)]internal String strId;
			internal TDateTime tDateTime;
			[MarshalAs(UnmanagedType.LPStr)]internal String strUser;
			[MarshalAs(UnmanagedType.LPStr)]internal String strTitle;
			[MarshalAs(UnmanagedType.LPStr)]internal String strType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strClient;
			[MarshalAs(UnmanagedType.LPStr)]internal String strDescription;
			[MarshalAs(UnmanagedType.LPStr)]internal String strRepos;
		}

		/// <summary>
		/// nExpires is a UInt32. The other fields are narrow string pointers.
		/// </summary>
		internal struct TLicense
		{
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strKey;
			[MarshalAs(UnmanagedType.LPStr)]internal String strUsers;
			internal UInt32 nExpires;
			[MarshalAs(UnmanagedType.LPStr)]internal String strExpiryVer;
			[MarshalAs(UnmanagedType.LPStr)]internal String strState;
		}

		/// <summary>
		/// The UInt32 ids, the 4-byte Boolean and the string pointers must keep this order to match
		/// the native record.
		/// </summary>
		internal struct TStream
		{
			internal UInt32  nId;
			internal UInt32  nParentId;
			[MarshalAs(UnmanagedType.LPStr)]internal String strName;
			[MarshalAs(UnmanagedType.LPStr)]internal String strDescription;
			internal UInt32  nRootFolderId;
			internal Boolean bIsFolder;
			internal UInt32  nLastParentRefNo;
			internal UInt32  nLockUserId;
			[MarshalAs(UnmanagedType.LPStr)]internal String strStreamPath;
		}

		/// <summary>
		/// tHandle is an IntPtr, the type of the hWorkspace argument that PCM_ReleaseWorkspace
		/// takes.
		/// </summary>
		internal struct TWorkspace
		{
			internal UInt32   nId;
			internal IntPtr  tHandle;
			// WS Folder(Full path on client disk)
			[MarshalAs(UnmanagedType.LPStr)]internal String strPath;
			internal UInt32   nStreamID;
			// OS Root (Excludes stream data)
			[MarshalAs(UnmanagedType.LPStr)]internal String strFriendlyPath;
		}

		/// <summary>
		/// Its single IntPtr field is the ptFolder handle used by the workspace file calls.
		/// </summary>
		internal struct TWSFolderInfo
		{
			internal IntPtr ptHandle;
		}

		/// <summary>
		/// Holds an id and a name, filled by the stream-folder GetFirst and GetNext calls.
		/// </summary>
		internal struct TPCMStreamFolder
		{ 
			internal UInt32 nId;
			[MarshalAs(UnmanagedType.LPStr)]internal String pszName;
		}

		/// <summary>
		/// nState is a UInt16 between the inline TDateTime and a string pointer, so its width
		/// affects the padding and the offsets that follow.
		/// </summary>
		internal struct TPCMStreamFile
		{ 
			internal UInt32 nId;
			[MarshalAs(UnmanagedType.LPStr)]internal String pszName;
			internal UInt32 nHeadRev;
			internal UInt32 nRevision;
			internal TDateTime tModTime;
			internal UInt16 nState;
			[MarshalAs(UnmanagedType.LPStr)]internal String strLockedBy;
			/// <summary>
			/// This field is declared even if nothing reads it, because removing it would shift
			/// strMIMEType.
			/// </summary>
			internal UInt32 xxxnConflictRev;
			[MarshalAs(UnmanagedType.LPStr)]internal String strMIMEType;
		}

		internal struct TPCMStreamFileRev
		{ 
			[MarshalAs(UnmanagedType.LPStr)]internal String pszChangeID;
			internal UInt32 nFileID;
			internal UInt32 nRevision;
			internal TDateTime tModTime;
			[MarshalAs(UnmanagedType.LPStr)]internal String pszFileType;
			[MarshalAs(UnmanagedType.LPStr)]internal String pszClient;
			/// <summary>
			/// Holds TPCMChangeItemType values in 2 bytes rather than the enum's int size.
			/// </summary>
			internal UInt16 tChangeItemType;
		}  

		/// <summary>
		/// PCM_GetFileType fills this from a narrow-string type name. The enumeration calls fill it
		/// one entry at a time.
		/// </summary>
		internal struct TFileType
		{
			[MarshalAs(UnmanagedType.LPStr)]internal String strType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strDescription;
			[MarshalAs(UnmanagedType.LPStr)]internal String strFilters;
			[MarshalAs(UnmanagedType.LPStr)]internal String strFlags;
		}

		/// <summary>
		/// The values start at 1, so default(TPCMWSPathType) is 0, which matches neither member.
		/// </summary>
		public enum TPCMWSPathType
		{
			// Either just the folder
			pcmPathTypeFolderOnly   = 1,
			// Or file path
			pcmPathTypeFullPath     = 2
		}

		/// <summary>
		/// nCustomActionID is a UInt16 placed between string pointers, and oTimestamp is an inline
		/// 24-byte TDateTime; both fix the offsets of every later field.
		/// </summary>
		internal struct TSysEvent
		{
			internal TSysEventType tType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strRepos;
			[MarshalAs(UnmanagedType.LPStr)]internal String strStream;
			[MarshalAs(UnmanagedType.LPStr)]internal String strUser;
			[MarshalAs(UnmanagedType.LPStr)]internal String strClient;
			[MarshalAs(UnmanagedType.LPStr)]internal String strAddress;
			internal TDateTime oTimestamp;
			[MarshalAs(UnmanagedType.LPStr)]internal String strChangeID;
			[MarshalAs(UnmanagedType.LPStr)]internal String strPreChangeID;
			[MarshalAs(UnmanagedType.LPStr)]internal String strIssueRef;
			[MarshalAs(UnmanagedType.LPStr)]internal String strIssueType;
			[MarshalAs(UnmanagedType.LPStr)]internal String strIssueAction;
			internal UInt32 nEventID;
			[MarshalAs(UnmanagedType.LPStr)]internal String strCustomAction;
			internal UInt16 nCustomActionID;
			[MarshalAs(UnmanagedType.LPStr)]internal String strMergeStream;
			internal UInt32 nProjectID;
			internal UInt32 nVersionID;
			internal UInt32 nProjectItemID;
			internal UInt32 nOldID;
			internal UInt32 nNewID;
		}

		/// <summary>
		/// nType is the int-sized TPCMChangeItemType. strChangeID carries no MarshalAs attribute
		/// and uses the default struct string marshalling.
		/// </summary>
		internal struct TChangeItem
		{
			internal UInt32 nChangeID;
			internal string strChangeID;
			internal UInt32 nItem;
			internal TPCMChangeItemType nType;
			internal UInt32 tFolderID;
			internal UInt32 tFileID;
			[MarshalAs(UnmanagedType.LPStr)]internal String strPath;
			[MarshalAs(UnmanagedType.LPStr)]internal String strRenamePath;
			internal UInt32 nServerBaseRevision;
			internal UInt32 nServerNewRevision;
			internal UInt32 nLocalBaseRevision;
			internal UInt32 nLocalNewRevision;
			internal TDateTime oTimestamp;
			[MarshalAs(UnmanagedType.LPStr)]internal string strMIMEType;
			internal bool bReinstate;
			internal bool bMerge;
			internal UInt32 dwLockFlags;
			internal bool bFileType;
		}

		/// <summary>
		/// Filled by the changeset enumeration calls and by PCM_GetIssueChangeset. Its six bools
		/// marshal as 4-byte BOOLs, 24 bytes in all.
		/// </summary>
		internal struct TChangeset
		{
			internal UInt32 nId;
			internal string strId;
			internal UInt32 nClientId;
			internal UInt32 nRefNo;
			internal UInt32 nServerRefNo;
			internal UInt32 nStreamId;
			internal UInt32 nMappingId;
			internal TDateTime oTimestamp;
			internal string strDescription;
			internal string strBriefDescription;
			internal string strClientName;
			internal UInt32 nItemCount;
			internal bool bDirtyChangeIntegs;
			internal bool bPending;
			internal bool bHasConflicts;
			internal bool bIsOurChange;
			internal bool bIsMergeChange;
			internal bool bIsDefault;
		}

		/// <summary>
		/// The explicit values 0, 1 and 2 are what PCM_GetErrorStatus writes into
		/// TExceptionInfo.tType.
		/// </summary>
		internal enum TExceptionType
		{
			pcmExceptNone = 0,
			pcmExceptDisconnected = 1,
			pcmExceptOther = 2
		};

		/// <summary>
		/// Carries one exception kind and one narrow message pointer.
		/// </summary>
		internal struct TExceptionInfo
		{
			internal TExceptionType tType;
			[MarshalAs (UnmanagedType.LPStr)] internal String strMessage;
		};

		/// <summary>
		/// ptHandle is pointer-sized and comes first, so the offsets of the two uint fields after
		/// it differ between 32-bit and 64-bit processes.
		/// </summary>
		internal struct TWSFileInfo
		{
			internal IntPtr ptHandle;
			internal uint nHeadRev;
			internal uint nStatus;
		}

		/// <summary>
		/// A name and value pair of narrow strings, filled by the custom-property calls.
		/// </summary>
		internal struct TCustomProperty
		{
			[MarshalAs (UnmanagedType.LPStr)] internal string strName;
			[MarshalAs (UnmanagedType.LPStr)] internal string strValue;
		}

		/// <summary>
		/// Four UInt32 ids followed by three string pointers.
		/// </summary>
		internal struct TPolicySet
		{
			internal UInt32 nID;
			internal UInt32 nReposID;
			internal UInt32 nStreamID;
			internal UInt32 nUserID;
			[MarshalAs(UnmanagedType.LPStr)] internal String strPath;
			[MarshalAs(UnmanagedType.LPStr)] internal String strName;
			[MarshalAs(UnmanagedType.LPStr)] internal String strDescription;
		}

		/// <summary>
		/// Holds three narrow strings and a 4-byte bool.
		/// </summary>
		internal struct TPolicy
		{
			[MarshalAs(UnmanagedType.LPStr)] internal String strName;
			[MarshalAs(UnmanagedType.LPStr)] internal String strDescription;
			[MarshalAs(UnmanagedType.LPStr)] internal String strDefault;
			internal bool bDefault;
		}

		/// <summary>
		/// The implicit values run from 0 to 3 and are read through PCMSERVER_GetPluginStatus and
		/// written through PCMSERVER_SetPluginStatus.
		/// </summary>
		public enum TPCMPluginStatus
		{
			pluginStatusStopped,
			pluginStatusRunning,
			pluginStatusError,
			pluginStatusHalted
		}
		/// <summary>
		/// The implicit values run from 0 to 2 and are exchanged through the PCMSERVER plugin
		/// request calls.
		/// </summary>
		public enum TPCMPluginRequest
		{
			pluginRequestStop,
			pluginRequestStart,
			pluginRequestHalt
		}

		/// <summary>
		/// Forwards its arguments unchanged to the internal PCM_GetWSFileStatus and returns its
		/// code as is, so the import is reachable from outside the assembly. ptFolder is the handle
		/// from TWSFolderInfo.ptHandle, and pnStatus is written back through ref.
		/// </summary>
		public static TPCMReturnCode GetWSFileStatus(IntPtr ptFolder, String strPath, ref UInt32 pnStatus) 
		{
			return PCM_GetWSFileStatus(ptFolder, strPath, ref pnStatus);
		}

	}

}
