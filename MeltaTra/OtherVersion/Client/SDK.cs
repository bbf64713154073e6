using System;
using System.Runtime.InteropServices;


namespace MeltaTra.Client
{
    //----------
    // SDK class
    //----------

    /// <summary>Static class containing calls to the MeltaTra UI DLL and associated structures and callbacks</summary>
    public class SDK
    {
        /// <summary>DLL name</summary>
        private const string DLLNAME = "meltatra-ui.dll";

        /// <summary>Do not recurse when fetching child streams</summary>
        public const uint StreamDataRecurseNone = 0;
        
        /// <summary>Recurse into every kind of child stream when fetching child streams</summary>
        public const uint StreamDataRecurse = (uint)TStreamDataGetOption.pcmRecurseAll;

        // for PCM_CreateConnection - nOptions parameter
        /// <summary>
        /// Values for the nOptions argument of PCM_CreateConnection and PCM_CreateConnectionByID.
        /// They are distinct bits, so they can be ORed together; the argument is uint, so cast
        /// before passing.
        /// </summary>
        internal const int PCM_CONNOPT_ALLOC_USING_COM = 1;
        internal const int PCM_CONNOPT_USE_USERDB = 2;

        /// <summary>Point to the first connection in the connection list, if there is one</summary>
        /// <param name="nConnectionID">The first connection id (if successful)</param>
        /// <returns>pcmSuccess: <paramref name="nConnectionID"/> is valid, can call PCM_GetNextConnection to fetch the next one in the list</returns>
        /// <returns>pcmNoMore: there are no connections available in the list</returns>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstConnection(ref uint nConnectionID);

        /// <summary>Point to the next connection in the connection list, if there is one</summary>
        /// <param name="nConnectionID">The next connection id (if successful)</param>
        /// <returns>pcmSuccess: <paramref name="nConnectionID"/> is valid, can call PCM_GetNextConnection to fetch the next one in the list</returns>
        /// <returns>pcmNoMore: there are no more connections available in the list</returns>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextConnection(ref uint nConnectionID);

        /// <summary>Create a connection object using manual auth</summary>
        /// <param name="strServer">The server to connect to</param>
        /// <param name="nPortNo">The port number of the server</param>
        /// <param name="tAuthType">The auth type of the connection; defines the meaning of strPassword</param>
        /// <param name="strUsername">The username (PCM or trusted NT)</param>
        /// <param name="strPassword">The password or certificate CommonName in a string (for cert type auth)</param>
        /// <param name="nOptions">Options to pass to the constructor</param>
        /// <returns>Non-zero: successfully created; free with PCM_DestroyConnection if connecting fails</returns>
        /// <returns>Zero: an error occured during creation</returns>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr PCM_CreateConnection(
            [MarshalAs(UnmanagedType.LPStr)] string strServer,
            int nPortNo,
            TPCMAuthType tAuthType,
            [MarshalAs(UnmanagedType.LPStr)] string strUsername,
            [MarshalAs(UnmanagedType.LPStr)] string strPassword,
            uint nOptions
        );

        /// <summary>Create a connection object using a connection id</summary>
        /// <param name="nConnectionID">The connection id to use to make the connection</param>
        /// <param name="nOptions">Options to pass to the constructor</param>
        /// <returns>Non-zero: successfully created; free with PCM_DestroyConnection if connecting fails</returns>
        /// <returns>Zero: an error occured during creation</returns>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateConnectionByID(uint nConnectionID, uint nOptions);

        /// <summary>Defines a UI message callback which receives an error message</summary>
        /// <param name="tType">The type of message</param>
        /// <param name="strMsg">The message in english</param>
        /// <param name="pvUserData">A user-defined parameter</param>
        /// <remarks>The pvUserData is passed during callback set up</remarks>
        public delegate void TMessageDelegate(TMessageType tType, string strMsg, IntPtr pvUserData);

        /// <summary>Severity of message</summary>
        public enum TMessageType
        {
            /// <summary>Infomation message</summary>
            pcmMsgInfo,
            /// <summary>Warning message</summary>
            pcmMsgWarning,
            /// <summary>Error message</summary>
            pcmMsgError,
            /// <summary>Fatal error message</summary>
            pcmMsgFatal
        }

        /// <summary>Set the callback function to be used for error messages generated within a particular connection</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="pfnCallback">The callback to call</param>
        /// <param name="pvUserData">User defined data to pass to the callback</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_SetMessageCB(IntPtr hConnection,
                                                             TMessageDelegate pfnCallback,
                                                             IntPtr pvUserData);

        /// <summary>Fetch connection details from a connection object</summary>
        /// <param name="ptConnection">The connection object</param>
        /// <param name="ptConnDetails">Populated with the connection details if there is no error</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetConnectionDetails(IntPtr ptConnection,
                                                                     ref TPCMConnection ptConnDetails);

        /// <summary>Delete a connection object</summary>
        /// <param name="ptConnection">The connection object</param>
        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyConnection(IntPtr ptConnection);

        /// <summary>Connect to a MeltaTra server using a connection object</summary>
        /// <param name="ptConnection">The connection object - this will be updated to report client info after connecting</param>
        /// <param name="pnPermissions">Populated with the global permissions of the user on the server</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_ConnectToServer(IntPtr ptConnection,
                                                                ref uint pnPermissions);

        /// <summary>Disconnect from a connected server</summary>
        /// <param name="ptConnection">The connection object</param>
        [DllImport(DLLNAME)]
        internal static extern void PCM_DisconnectFromServer(IntPtr ptConnection);
        
        /// <summary>Test connectivity</summary>
        /// <param name="ptConnection">The conneciton object</param>
        /// <returns>pcmSuccess if the client and server are connected</returns>
        /// <returns>pcmFailure if there's an error</returns>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_IsConnected(IntPtr ptConnection);

        /// <summary>Backup the server database</summary>
        /// <param name="ptConnection">The connection object</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_BeginBackup(IntPtr ptConnection);

        /// <summary>Finish server backup</summary>
        /// <param name="ptConnection">The connection object</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_EndBackup(IntPtr ptConnection);
        
        /// <summary>Makes repository snapshots on the server</summary>
        /// <param name="ptConnection">The connection object</param>
        /// <remarks>Call PCM_BeginBackup first</remarks>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_MakeSnapshots(IntPtr ptConnection);

        /// <summary>Fetch the first repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="pnPos">The position within the repositories - updated to point to the next repository if successful</param>
        /// <param name="tRepository">Populated with the retrieved repository</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstRepos(IntPtr hConnection,
                                                              ref IntPtr pnPos,
                                                              ref TRepository tRepository);

        /// <summary>Fetch the next repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="pnPos">The position within the repositories - updated to point to the next repository if successful</param>
        /// <param name="tRepository">Populated with the retrieved repository</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextRepos(IntPtr hConnection,
                                                              ref IntPtr pnPos,
                                                              ref TRepository tRepository);

        /// <summary>Refresh a particular repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="hRepos">The repository to refresh</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_RefreshRepos(IntPtr hConnection,
                                                             IntPtr hRepos);

        /// <summary>Create a repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="strPath">The pathname of the repository data folder on the server machine</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CreateRepository(IntPtr hConnection,
                                                                        [MarshalAs(UnmanagedType.LPStr)] string strPath);

        /// <summary>Get the first workspace in a repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="hRepos">The repository</param>
        /// <param name="nPos">The position within the repositories - updated to point to the next repository if successful</param>
        /// <param name="tWorkspace">Populated with the retrieved WS details</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstWorkspace(IntPtr hConnection,
                                                                     IntPtr hRepos,
                                                                     ref uint nPos,
                                                                     ref TWorkspace tWorkspace);

        /// <summary>Get the next workspace in a repository</summary>
        /// <param name="hConnection">The connection object</param>
        /// <param name="hRepos">The repository</param>
        /// <param name="nPos">The position within the repositories - updated to point to the next repository if successful</param>
        /// <param name="tWorkspace">Populated with the retrieved WS details</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextWorkspace(IntPtr hConnection,
                                                                     IntPtr hRepos,
                                                                     ref uint nPos,
                                                                     ref TWorkspace tWorkspace);

        /// <summary>Release a workspace</summary>
        /// <param name="hWorkspace">The WS handle</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_ReleaseWorkspace(IntPtr hWorkspace);

        /// <summary>Get a folder in a workspace</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="strPath">The server-side pathname of the folder</param>
        /// <param name="tPathType">What form strPath takes</param>
        /// <param name="ptFolder">Populated with the retrieved WS folder details</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetWSFolder(IntPtr ptWorkspace,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strPath,
                                                              TPCMWSPathType tPathType,
                                                              ref TWSFolderInfo ptFolder);

        /// <summary>Release a workspace folder</summary>
        /// <param name="ptFolder">The folder object</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_ReleaseWSFolder(IntPtr ptFolder);

        /// <summary>Get a file in a workspace</summary>
        /// <param name="ptFolder">The folder object</param>
        /// <param name="strPath">The path of the file within the folder - must be just the filename, not directories</param>
        /// <param name="ptFile">Populated with the retrieved WS file details</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetWSFolderFile(IntPtr ptFolder,
                                                                          [MarshalAs(UnmanagedType.LPStr)] string strPath,
                                                                          ref TWSFileInfo ptFile);

        /// <summary>Release a workspace file</summary>
        /// <param name="ptFile">The file object</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_ReleaseWSFile(IntPtr ptFile);

        /// <summary>Get the status of a file in a workspace</summary>
        /// <param name="ptFolder">The folder object</param>
        /// <param name="strPath">The path of the file within the folder - must be just the filename, not directories</param>
        /// <param name="pnStatus">Populated with the file's status bitmask</param>
        /// <seealso cref="TPCMFileStates"/>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetWSFileStatus(IntPtr ptFolder,
                                                                [MarshalAs(UnmanagedType.LPStr)] string strPath,
                                                                ref uint pnStatus);

        /// <summary>Sync the WS to the latest revision</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_WSUpdateToLatest(IntPtr ptWorkspace);

        /// <summary>Sync the WS to a particular changeset</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="strChangeID">The ID of the changeset to sync to</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_WSSynchronise(IntPtr ptWorkspace,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strChangeID);

        /// <summary>Delete a WS</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="bDeleteFiles">Delete all files in it too</param>
        /// <param name="bDeleteParentFolders">Delete the parent folders if they become empty too</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_WSDelete(IntPtr ptWorkspace,
                                                         bool bDeleteFiles,
                                                         bool bDeleteParentFolders);

        /// <summary>Submit changes</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="strChangeID">The ID of the new changeset (defaults to a unique ID if it is blank)</param>
        /// <param name="strDescription">A descripton of the changeset</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_SubmitChanges(IntPtr ptWorkspace,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strChangeID,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strDescription);

        /// <summary>Do a system import - submit changes with a given user and timestamp</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="strChangeID">The ID of the new changeset</param>
        /// <param name="strDescription">A descripton of the changeset</param>
        /// <param name="strUser">The name of the user the changeset will be submitted under</param>
        /// <param name="tDateTime">The datatime the changeset will be submitted at</param>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_SubmitImportChanges(IntPtr ptWorkspace,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strChangeID,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strDescription,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strUser,
                                                              TDateTime tDateTime);
        
        /// <summary>Stream clobber</summary>
        /// <param name="ptConnection">The connection object</param>
        /// <param name="nReposId">The repository</param>
        /// <param name="strDescription">A descripton of the changeset made by the stream clobber</param>
        /// <param name="nSrcStreamId">The stream id of the source stream</param>
        /// <param name="strSrcStreamPath">The path of the source stream</param>
        /// <param name="strSrcChangeId">The ID of the source changeset</param>
        /// <param name="nDstStreamId">The stream id of the destination stream to clobber</param>
        /// <param name="strDstStreamPath">The path of the destination stream</param>
        /// <param name="bForce">Whether the stream is allowed to clobber even if destination streams' changesets have been integrated into other, non-destination streams</param>
        /// <param name="nTaskId">The task id</param>
        /// <seealso cref="PCM_CreateConnection"/>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_StreamClobber(IntPtr ptConnection,
                                                              uint nReposId,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strDescription,
                                                              uint nSrcStreamId,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strSrcStreamPath,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strSrcChangeId,
                                                              uint nDstStreamId,
                                                              [MarshalAs(UnmanagedType.LPStr)] string strDstStreamPath,
                                                              bool bForce,
                                                              uint nTaskId);	
                                                              
        /// <summary>Determine whether a workspace manages a particular path</summary>
        /// <param name="ptWorkspace">The workspace object</param>
        /// <param name="strPath">An absolute path on the local filesystem</param>
        /// <returns>pcmSuccess: the WS manages the path</returns>
        /// <returns>pcmFailure: the WS does not manage the path</returns>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_DoesWSManagePath(IntPtr ptWorkspace,
                                                                 [MarshalAs(UnmanagedType.LPStr)] string strPath);

        /// <summary>
        /// Returns a native transaction handle; zero means failure. Pass the handle to the file and
        /// folder operations below, then commit it, and destroy it in every case.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateWSTransaction(IntPtr ptWorkspace);

        /// <summary>
        /// Destroys the handle, whether or not it was committed. After this the handle must not be
        /// used again.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_DestroyWSTransaction(IntPtr ptWSTxn);
             
        /// <summary>
        /// Applies the operations queued in the transaction. The handle still has to be destroyed
        /// afterwards.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_CommitWSTransaction(IntPtr ptWSTxn);
     
        /// <summary>
        /// Takes a transaction handle, not a workspace handle.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_CheckConsistency(IntPtr ptWSTxn);

        /// <summary>
        /// No CharSet is set, so the string marshals as ANSI by the DllImport default.
        /// ThrowOnUnmappableChar makes characters with no ANSI equivalent raise an exception
        /// instead of being replaced.
        /// </summary>
        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CheckoutFile(IntPtr ptWSTransaction, string strFilepath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_UndoCheckoutFile(IntPtr ptWSTransaction, string strFilepath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CheckinFile(IntPtr ptWSTransaction, string strFilepath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_AddFile(IntPtr ptWSTransaction, string strFilepath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_DeleteFile(IntPtr ptWSTransaction, string strFilepath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_RevertFile(IntPtr ptWSTransaction, string strFilepath);

        /// <summary>
        /// bMoveActualFile chooses whether the file on disk is also moved, or only the controlled
        /// path is changed.
        /// </summary>
        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_MoveFile(IntPtr ptWSTransaction, string strFromPath, string strToPath, bool bMoveActualFile);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_AddFolder(IntPtr ptWSTransaction, string strFolderpath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_DeleteFolder(IntPtr ptWSTransaction, string strFolderpath);

        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_MoveFolder(IntPtr ptWSTransaction, string strFromPath, string strToPath);

        /// <summary>
        /// Iteration pattern: call First once, then call Next with the same nPos until it returns
        /// pcmNoMore. nPos is the cursor state and must not be changed between calls.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstEvent(IntPtr hConnection,
                                                              ref uint nPos,
                                                              ref TEvent tEvent);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextEvent(IntPtr hConnection,
                                                             ref uint nPos,
                                                             ref TEvent tEvent);

        /// <summary>
        /// Gives the total, so the caller can size storage before iterating with First/Next.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetEventCount(IntPtr hConnection,
                                                              ref uint nEventCount);

        /// <summary>
        /// Same First/Next cursor pattern as events. TUser.anGroupId must be allocated with 16
        /// elements before the call.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstUser(IntPtr hConnection,
                                                             ref uint nPos,
                                                             ref TUser tUser);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextUser(IntPtr hConnection,
                                                            ref uint nPos,
                                                            ref TUser tUser);

        /// <summary>
        /// The out struct comes before the id here, the opposite order from some other lookups.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetUserById(IntPtr hConnection,
                                                            ref TUser tUser,
                                                            uint nUserId);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetUserCount(IntPtr hConnection,
                                                             ref uint nUserCount);

        /// <summary>
        /// All strings marshal as ANSI LPStr. A character with no mapping throws before the native
        /// call is made.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_AddUser(IntPtr ptConnection,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strName,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strPassword,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strDescription,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strEMail,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strNTCredentials,
                                                        [MarshalAs(UnmanagedType.LPStr)] string strCertCommonName,
                                                        bool bPassAuth, bool bUnixAuth);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_DeleteUser(IntPtr ptConnection,
                                                           [MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// bRemove true removes the user from the group; false adds the user to it.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_MapGroup(IntPtr ptConnection,
                                                         [MarshalAs(UnmanagedType.LPStr)] string strUserName,
                                                         [MarshalAs(UnmanagedType.LPStr)] string strGroupName,
                                                         bool bRemove);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstGroup(IntPtr hConnection,
                                                              ref uint nPos,
                                                              ref TGroup tGroup);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextGroup(IntPtr hConnection,
                                                             ref uint nPos,
                                                             ref TGroup tGroup);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetGroupById(IntPtr hConnection,
                                                             ref TGroup tGroup,
                                                             uint nGroupId);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetGroupCount(IntPtr hConnection,
                                                              ref uint nGroupCount);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_AddGroup(IntPtr ptConnection,
                                                         [MarshalAs(UnmanagedType.LPStr)] string strName,
                                                         [MarshalAs(UnmanagedType.LPStr)] string strDescription);
        
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_DeleteGroup(IntPtr ptConnection,
                                                            [MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// No position argument; the cursor is kept inside the connection. Interleaving two walks
        /// on the same connection would disturb each other.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstClientConnection(IntPtr hConnection,
                                                                         ref TClientConnection tClientConnection);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextClientConnection(IntPtr hConnection,
                                                                        ref TClientConnection tClientConnection);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetClientConnectionCount(IntPtr hConnection,
                                                                         ref uint nConnCount);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_RefreshConnection(IntPtr hConnection);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstLicense(IntPtr hConnection,
                                                                ref uint nPos,
                                                                ref TLicense tLicense);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextLicense(IntPtr hConnection,
                                                               ref uint nPos,
                                                               ref TLicense tLicense);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetLicenseCount(IntPtr hConnection,
                                                                ref uint nLicenseCount);

        /// <summary>
        /// The position is pointer-sized, unlike the uint cursors used elsewhere, and must
        /// round-trip unchanged to Next.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstIssueType(IntPtr hConnection,ref IntPtr pnPos,ref TIssueType tIssueType);
        
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextIssueType(IntPtr hConnection,ref IntPtr pnPos,ref TIssueType tIssueType);
    
        
		
		[DllImport(DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeById(IntPtr hConnection,ref TIssueType tIssueType,uint nIssueTypeId);
        /// <summary>
        /// ptXRC returns the type's layout text in strXRC.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeXRC(IntPtr hConnection,ref TIssueXRC  ptXRC,uint nIssueTypeId);
        [DllImport(DLLNAME)] internal static extern TPCMReturnCode PCM_GetIssueTypeCount(IntPtr ptConnection,  ref uint pnIssueTypeCount);

		/// <summary>
		/// Cursor is IntPtr and the walk is scoped to nIssueTypeId; pass the same type id to First
		/// and Next.
		/// </summary>
		[DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssueField   (IntPtr hConnection,uint nIssueTypeId,ref IntPtr nPos,ref TIssueField tIssueField);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssueField    (IntPtr hConnection,uint nIssueTypeId,ref IntPtr nPos,ref TIssueField tIssueField);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueFieldCount   (IntPtr ptConnection,uint nIssueType,ref uint nCount);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueFieldById    (IntPtr hConnection,ref TIssueField  tIssueField,uint nIssueFieldId);


		[DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssueState   (IntPtr hConnection,uint nIssueTypeId,ref IntPtr nPos,ref TIssueState tIssueState);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssueState    (IntPtr hConnection,uint nIssueTypeId,ref IntPtr nPos,ref TIssueState tIssueState);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueStateCount   (IntPtr ptConnection,uint nIssueType,ref uint nCount);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueStateById    (IntPtr hConnection,ref TIssueState  tIssueState,uint nStateId);


		/// <summary>
		/// TIssueAction holds four 64-element arrays; allocate each one before the call.
		/// </summary>
		[DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssueAction    (IntPtr hConnection,uint nIssueTypeId,ref IntPtr  nPos,ref TIssueAction tIssueAction);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssueAction     (IntPtr hConnection,uint nIssueTypeId,ref IntPtr  nPos,ref TIssueAction tIssueAction);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueActionCount    (IntPtr ptConnection,uint nIssueType,ref uint nCount);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueActionById     (IntPtr hConnection,ref TIssueAction tIssueAction,uint nIssueActionId);


        /// <summary>
        /// Lists the child views under nParentId; the cursor is a uint.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssueView    (IntPtr ptConnection,uint nReposId,uint nParentId,ref uint pnPos,ref TIssueView ptIssueView);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssueView     (IntPtr ptConnection,uint nReposId,uint nParentId,ref uint pnPos,ref TIssueView ptIssueView);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueViewCount    (IntPtr ptConnection,uint nReposId,uint nParentId,ref uint nCount);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueViewById     (IntPtr ptConnection,uint nReposId,ref TIssueView ptIssueView,uint nIssueViewId);
        /// <summary>
        /// String without a CharSet marshals as ANSI by default.
        /// </summary>
        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern  TPCMReturnCode PCM_GetIssueViewByName   (IntPtr ptConnection,uint nReposId,ref TIssueView ptIssueView,  String strName);
		
        /// <summary>
        /// Returns a query handle; zero means failure. Free it with PCM_DestroyIssueQueryHandle.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern IntPtr PCM_CreateIssueQueryHandle(IntPtr ptConnection,uint nReposId,uint nIssueViewId);
        [DllImport(DLLNAME)] internal static extern IntPtr PCM_CreateAllIssuesQueryHandle(IntPtr ptConnection,uint nReposId);
        [DllImport(DLLNAME)] internal static extern  void  PCM_DestroyIssueQueryHandle   (IntPtr ptIssueQueryHandle);
        /// <summary>
        /// Walks issues through the query handle; the cursor is kept in the handle.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssue         (IntPtr ptConnection,IntPtr ptIssueQueryHandle,ref TIssue    ptIssue);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssue          (IntPtr ptConnection,IntPtr ptIssueQueryHandle,ref TIssue    ptIssue);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueById          (IntPtr ptConnection,ref TIssue ptIssue,uint nReposId,uint nIssueId);
        [DllImport(DLLNAME, BestFitMapping = false, ThrowOnUnmappableChar = true)] internal static extern  TPCMReturnCode PCM_GetIssueByRef         (IntPtr ptConnection,ref TIssue ptIssue,uint  nReposId,String strIssueRef);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueCount         (IntPtr ptConnection,IntPtr ptIssueQueryHandle,ref uint pnIssueCount);
		
		[DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetFirstIssueValue    (IntPtr ptConnection,uint nReposId, uint nIssueId,ref uint pnPos,ref TIssueValue ptIssueValue);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetNextIssueValue     (IntPtr ptConnection,uint nReposId,uint nIssueId,ref uint pnPos,ref TIssueValue ptIssueValue);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueValueCount    (IntPtr ptConnection,uint nReposId,uint nIssueId,ref uint nCount);
        /// <summary>
        /// The value id is ushort, unlike the uint ids elsewhere, so it must be within 0 to 65535.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueValueById     (IntPtr ptConnection,uint nReposId,uint nIssueId,ref TIssueValue  ptIssueValue,ushort nIssueValueId);
		
        /// <summary>
        /// Begins a value set: add values with PCM_AddIssueValueForUpdate, pass the handle to
        /// PCM_UpdateIssueValues or PCM_CreateNewIssue, then free it with
        /// PCM_DestroyIssueValuesHandle.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern  IntPtr PCM_StartIssueSave();
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_AddIssueValueForUpdate(IntPtr poIssueValuesHandle, ref TIssueValue ptIssueValue);
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_UpdateIssueValues(IntPtr ptConnection,uint nReposId, uint nIssueId,IntPtr poIssueValuesHandle);

        /// <summary>
        /// nNewIssueId receives the id of the created issue. poIssueValuesHandle comes from
        /// PCM_StartIssueSave.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CreateNewIssue(IntPtr ptConnection,uint  nReposId, uint nTypeId,
            IntPtr poIssueValuesHandle, uint nEndUserId, string strDescription, uint nTime, ref uint nNewIssueId);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_PerformIssueAction(IntPtr ptConnection, uint nReposId, uint  nIssueId, uint nActionId, uint nEndUserId,
            string strDescription, uint  nTime);
        
        [DllImport(DLLNAME)] internal static extern  TPCMReturnCode PCM_GetIssueChangeset(IntPtr ptConnection,uint nReposId, uint nIssueId, ref TChangeset tChange);
        
        /// <summary>
        /// Frees a handle returned by PCM_StartIssueSave.
        /// </summary>
        [DllImport(DLLNAME)] internal static extern  void PCM_DestroyIssueValuesHandle(IntPtr  poIssueValuesHandle);

        /// <summary>
        /// Call this before walking streams so that First/Next see current data.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_RefreshStreams(IntPtr ptConnection,
                                                               uint nReposId);

        /// <summary>
        /// The pointer-sized cursor must be passed unchanged from First to Next.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstStream(IntPtr ptConnection,
                                                               uint nReposId,
                                                               ref IntPtr pnPos,
                                                               ref TStream ptStream);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextStream(IntPtr ptConnection,
                                                              uint nReposId,
                                                              ref IntPtr pnPos,
                                                              ref TStream ptStream);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetStreamById(IntPtr hConnection,
                                                              uint nReposId,
                                                              ref TStream tStream,
                                                              uint nStreamId);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetStreamByName(IntPtr hConnection,
                                                                uint nReposId,
                                                                ref TStream tStream,
                                                                [MarshalAs(UnmanagedType.LPStr)] string strName);

        /// <summary>
        /// nBaseStreamID and nBaseChangeRef give the stream and changeset the new stream branches
        /// from.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CreateStream(IntPtr ptConnection,
                                                             uint nReposId,
                                                             uint nFolderID,
                                                             [MarshalAs(UnmanagedType.LPStr)] string strName,
                                                             [MarshalAs(UnmanagedType.LPStr)] string strDescription,
                                                             uint nBaseStreamID,
                                                             uint nBaseChangeRef);

        /// <summary>
        /// Returns a query handle; zero means failure. Free it with
        /// PCM_DestroyStreamFolderQueryHandle.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr PCM_CreateStreamFolderQueryHandle(IntPtr ptConnection,
                                                                      uint nReposId,
                                                                      uint nStreamId,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string pszRelativePath);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstStreamFolder(IntPtr ptConnection,
                                                                     IntPtr ptQueryHandle,
                                                                     ref TPCMStreamFolder ptStreamFolder);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextStreamFolder(IntPtr ptConnection,
                                                                    IntPtr ptQueryHandle,
                                                                    ref TPCMStreamFolder ptStreamFolder);

        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyStreamFolderQueryHandle(IntPtr ptQueryHandle);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetStreamFile(IntPtr ptConnection,
                                                              uint nReposId,
                                                              uint nStreamId,
                                                              [MarshalAs(UnmanagedType.LPStr)] string pszRelativePath,
                                                              ref TPCMStreamFile ptStreamFile);

        /// <summary>
        /// Returns a handle to be freed with PCM_DestroyStreamFileQueryHandle.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr PCM_CreateStreamFileQueryHandle(IntPtr ptConnection,
                                                                    uint nReposId,
                                                                    uint nStreamId,
                                                                    [MarshalAs(UnmanagedType.LPStr)] string pszRelativePath);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstStreamFile(IntPtr ptConnection,
                                                                   IntPtr ptQueryHandle,
                                                                   ref TPCMStreamFile ptStreamFile);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextStreamFile(IntPtr ptConnection,
                                                                  IntPtr ptQueryHandle,
                                                                  ref TPCMStreamFile ptStreamFile);

        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyStreamFileQueryHandle(IntPtr ptQueryHandle);

        /// <summary>
        /// Handle for listing the revisions of one file; free it with
        /// PCM_DestroyStreamFileRevQueryHandle.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateStreamFileRevQueryHandle(IntPtr ptConnection,
                                                                       uint nReposId,
                                                                       uint nStreamId,
                                                                       uint nFileId);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstStreamFileRev(IntPtr ptConnection,
                                                                      IntPtr ptQueryHandle,
                                                                      ref TPCMStreamFileRev ptStreamFile);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextStreamFileRev(IntPtr ptConnection,
                                                                     IntPtr ptQueryHandle,
                                                                     ref TPCMStreamFileRev ptStreamFile);

        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyStreamFileRevQueryHandle(IntPtr ptQueryHandle);

        /// <summary>
        /// Returns an open read handle, zero on failure. Read with PCM_ReadFromStream and close
        /// with PCM_CloseStream.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_OpenStreamFileRev(IntPtr ptConnection,
                                                          uint nReposID,
                                                          uint nStreamID,
                                                          uint nFileID,
                                                          uint nRevision);

        [DllImport(DLLNAME)]
        internal static extern void PCM_CloseStream(IntPtr ptStream);

        /// <summary>
        /// Returns the number of bytes read into pbyBuffer at nOffset. nOffset plus nSize must fit
        /// within the array, since the native side writes into the pinned buffer.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern uint PCM_ReadFromStream(IntPtr ptStream,
                                                       [MarshalAs(UnmanagedType.LPArray)] byte[] pbyBuffer,
                                                       uint nOffset,
                                                       uint nSize);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CreateClientWorkspace(IntPtr ptConnection,
                                                                      uint nReposId,
                                                                      uint nStreamId,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string pszStreamFolderPath,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string pszOSRootPath,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string pszFriendlyName);

        /// <summary>
        /// The four flags control updating, download of every revision, where the database is
        /// stored, and whether files are made read-only.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CreateClientWorkspaceAdvanced(IntPtr ptConnection,
                                                                              uint nReposId,
                                                                              uint nStreamId,
                                                                              [MarshalAs(UnmanagedType.LPStr)] string pszStreamFolderPath,
                                                                              [MarshalAs(UnmanagedType.LPStr)] string pszOSRootPath,
                                                                              [MarshalAs(UnmanagedType.LPStr)] string pszFriendlyName,
                                                                              bool bUpdate,
                                                                              bool bDownloadAllRevisions,
                                                                              bool bStoreDatabaseInHomeDir,
                                                                              bool bMakeFilesReadOnly);

        /// <summary>
        /// Returns a handle; zero means failure. Free it with PCM_DestroyChangesetsQueryHandle.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateChangesetsQueryHandle(IntPtr ptConnection,
                                                                    uint nReposId,
                                                                    uint nStreamId);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr PCM_CreateChangesetQueryHandleForName(IntPtr ptConnection,
                                                                          uint nReposId,
                                                                          [MarshalAs(UnmanagedType.LPStr)] string strChangeName);

        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateChangesetQueryHandleForId(IntPtr ptConnection,
                                                                        uint nReposId,
                                                                        uint nChangeId);

        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateWSChangesetsQueryHandle(IntPtr ptConnection,
                                                                      IntPtr ptWorkspace,
                                                                      TPCMWSChangesType tType);

        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyChangesetsQueryHandle(IntPtr ptChangesetsQueryHandle);

        /// <summary>
        /// The copy is independent and must be destroyed on its own.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CopyChangesetsQueryHandle(IntPtr ptChangesetsQueryHandle);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstChangeset(IntPtr ptConnection,
                                                                  IntPtr ptChangesetsQueryHandle,
                                                                  ref TChangeset ptChangeset);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextChangeset(IntPtr ptConnection,
                                                                 IntPtr ptChangesetsQueryHandle,
                                                                 ref TChangeset ptChangeset);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetChangesetCount(IntPtr ptConnection,
                                                                  IntPtr ptChangesetsQueryHandle,
                                                                  ref uint pnChangesetCount);

        /// <summary>
        /// Returns a change query handle, freed with PCM_DestroyChangeQueryHandle.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr PCM_CreateChangeQueryHandle(IntPtr ptConnection,
                                                                uint nReposId,
                                                                string strChangeId);

        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateWSChangeQueryHandle(IntPtr ptConnection,
                                                                  IntPtr ptWorkspace,
                                                                  TPCMWSChangesType tType,
                                                                  uint nID);

        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyChangeQueryHandle(IntPtr ptChangeQueryHandle);

        /// <summary>
        /// The copy needs its own PCM_DestroyChangeQueryHandle.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CopyChangeQueryHandle(IntPtr ptChangeQueryHandle);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstChangeItem(IntPtr ptConnection,
                                                                   IntPtr ptChangeQueryHandle,
                                                                   ref TChangeItem ptChangeItem);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextChangeItem(IntPtr ptConnection,
                                                                  IntPtr ptChangeQueryHandle,
                                                                  ref TChangeItem ptChangeItem);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetChangeItemCount(IntPtr ptConnection,
                                                                   IntPtr ptChangeQueryHandle,
                                                                   ref uint pnChangesetCount);

        /// <summary>
        /// Blocks until a server event arrives. PCM_WakeUpSysEvents on the same connection releases
        /// a waiting caller.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_WaitForSysEvent(IntPtr hConnection,
                                                                ref TSysEvent tEvent);

        /// <summary>
        /// Releases a thread blocked in PCM_WaitForSysEvent.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_WakeUpSysEvents(IntPtr hConnection);

        /// <summary>
        /// Reports the last error; tType is pcmExceptNone when there is nothing to report.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetErrorStatus(IntPtr hConnection,
                                                               ref TExceptionInfo ptExceptionInfo);

        /// <summary>
        /// Properties are scoped to the repository and stream; use the same ids on every call in a
        /// walk.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstCustomProperty(IntPtr ptConnection,
                                                                       uint nReposId,
                                                                       uint nStreamId,
                                                                       ref uint nPos,
                                                                       ref TCustomProperty tProperty);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextCustomProperty(IntPtr ptConnection,
                                                                      uint nReposId,
                                                                      uint nStreamId,
                                                                      ref uint nPos,
                                                                      ref TCustomProperty tProperty);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetCustomPropertyCount(IntPtr ptConnection,
                                                                       uint nReposId,
                                                                       uint nStreamId,
                                                                       ref uint nCount);

        /// <summary>
        /// nPos is updated as well as tProperty.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetCustomPropertyValueByName(IntPtr ptConnection,
                                                                             uint nReposId,
                                                                             uint nStreamId,
                                                                             ref uint nPos,
                                                                             string strName,
                                                                             ref TCustomProperty tProperty);

        /// <summary>
        /// Bools use UnmanagedType.Bool, which is a four-byte BOOL. nCustomActionID identifies
        /// which event's custom action is being answered.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_CustomActionReply(IntPtr hConnection,
                                                                  [MarshalAs(UnmanagedType.Bool)] bool bHandled,
                                                                  [MarshalAs(UnmanagedType.Bool)] bool bSuccess,
                                                                  string strMessage,
                                                                  uint nCustomActionID);

        /// <summary>
        /// The cursor is kept inside the connection for each repository; there is no position
        /// argument.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstFileType(IntPtr hConnection,
                                                                 uint nReposId,
                                                                 ref TFileType tFileType);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextFileType(IntPtr hConnection,
                                                                uint nReposId,
                                                                ref TFileType tFileType);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCM_GetFileType(IntPtr hConnection,
                                                            uint nReposId,
                                                            ref TFileType tFileType,
                                                            string strFileType);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFileTypeCount(IntPtr hConnection,
                                                                 uint nReposId,
                                                                 ref uint nFileTypeCount);

        /// <summary>
        /// Cursor is internal to the connection, as with file types.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstPolicySet(IntPtr hConnection,
                                                                  ref TPolicySet tPolicySet);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextPolicySet(IntPtr hConnection,
                                                                 ref TPolicySet tPolicySet);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetPolicySet(IntPtr hConnection,
                                                             ref TPolicySet tPolicySet,
                                                             uint nPolicySetId);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetPolicySetCount(IntPtr hConnection,
                                                                  ref uint nPolicySetCount);

        /// <summary>
        /// The position is the last argument here, after the struct, unlike most First/Next pairs.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstPolicy(IntPtr hConnection,
                                                               uint nPolicySetId,
                                                               ref TPolicy tPolicy,
                                                               ref uint pnPos);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextPolicy(IntPtr hConnection,
                                                              uint nPolicySetId,
                                                              ref TPolicy tPolicy,
                                                              ref uint pnPos);

        /// <summary>
        /// Counts the policies in one policy set.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetPolicyCount(IntPtr ptConnection,
                                                               uint nPolicySetId,
                                                               ref uint nCount);

        /// <summary>Create a stream type query object for all stream types at or below a certain point in the hierarchy</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposId">The repository</param>
        /// <param name="nParentId">The stream type ID of a query root stream type; the query will include this stream type</param>
        /// <param name="nOptions">Query options for the root stream type - see TStreamDataGetOptions</param>
        /// <param name="nRecursiveOptions">Query options for child stream types - see TStreamDataGetOptions</param>
        /// <returns>Valid query object if successful; use <see cref="PCM_GetFirstStreamType"/> or <see cref="PCM_GetNextStreamType"/> to fetch stream types</returns>
        /// <returns>Null pointer if not successful</returns>
        /// <seealso cref="SDK.TStreamDataGetOption"/>
        /// <seealso cref="PCM_GetFirstStreamType"/>
        /// <seealso cref="PCM_GetNextStreamType"/>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateChildStreamTypesHandle(IntPtr ptConnection,
                                                                     uint nReposId,
                                                                     uint nParentId,
                                                                     uint nOptions,
                                                                     uint nRecursiveOptions);

        /// <summary>Create a stream type query object of the stream types implicated by a given changeset</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposId">The repository</param>
        /// <param name="nChangeRef">The changeset numeric reference to query</param>
        /// <returns>A valid query object which is populated with the stream types implicated by the given changeset, in no particular order</returns>
        /// <returns>Null pointer if not successful</returns>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateChangesetStreamTypesHandle(IntPtr ptConnection,
                                                                         uint nReposId,
                                                                         uint nChangeRef);

        /// <summary>Create a stream type query object for any updated tasks since a certain date</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposId">The repository</param>
        /// <param name="nProjectId">The parent project ID stream type or zero to include all projects</param>
        /// <param name="tLastUpdateTime">The date and time to begin the query at</param>
        /// <returns>A valid query object which is initialised with all tasks updated since the date and time given</returns>
        /// <returns>Null pointer if not successful</returns>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CreateUpdatedTasksStreamTypesHandle(IntPtr ptConnection,
                                                                            uint nReposId,
                                                                            uint nProjectId,
                                                                            TDateTime tLastUpdateTime);

        /// <summary>Destroy a stream type query object</summary>
        /// <param name="ptQueryHandle">The query handle</param>
        [DllImport(DLLNAME)]
        internal static extern void PCM_DestroyStreamTypesHandle(IntPtr ptQueryHandle);
        
        /// <summary>Copy a stream type query object</summary>
        /// <param name="ptQueryHandle">The query handle to copy from</param>
        /// <returns>Non-zero:a valid query handle that is destroyed with <see cref="PCM_DestroyStreamTypesHandle"/></returns>
        [DllImport(DLLNAME)]
        internal static extern IntPtr PCM_CopyStreamTypesHandle(IntPtr ptQueryHandle);

        /// <summary>Retrieve a particular stream type object given its stream type id</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="nStreamTypeID">The stream type ID to retrieve</param>
        /// <param name="tStreamType">Populated with data upon successful return</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetStreamTypeByID(IntPtr ptConnection,
                                                                  uint nReposID,
                                                                  uint nStreamTypeID,
                                                                  ref TStreamType tStreamType);

        /// <summary>Retrieve a stream type ID of a stream in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="nStreamID">The MeltaTra stream ID</param>
        /// <returns>The stream type ID of the given stream if there is one and no errors during the query</returns>
        /// <returns>Zero if not successful</returns>
        [DllImport(DLLNAME)]
        internal static extern uint PCM_GetStreamTypeIDFromStreamID(IntPtr ptConnection,
                                                                  uint nReposID,
                                                                  uint nStreamID);

        /// <summary>Fetch the first stream type from a stream type query object</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="ptQueryHandle">The query object</param>
        /// <param name="tStreamType">Populated with data upon successful return</param>
        /// <returns>pcmSuccess: <paramref name="tStreamType"/> is populated with valid data, and <see cref="PCM_GetNextStreamType"/> can be called to retrieve the next stream type object in the query</returns>
        /// <returns>pcmNoMore: there is not another stream type object in the query</returns>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetFirstStreamType(IntPtr ptConnection,
                                                                   IntPtr ptQueryHandle,
                                                                   ref TStreamType tStreamType);

        /// <summary>Fetch the next stream type from a stream type query object</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="ptQueryHandle">The query object</param>
        /// <param name="tStreamType">Populated with data upon successful return</param>
        /// <returns>pcmSuccess: <paramref name="tStreamType"/> is populated with valid data, and <see cref="PCM_GetNextStreamType"/> can be called to retrieve the next stream type object in the query</returns>
        /// <returns>pcmNoMore: there is not another stream type object in the query</returns>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetNextStreamType(IntPtr ptConnection,
                                                                  IntPtr ptQueryHandle,
                                                                  ref TStreamType tStreamType);

        /// <summary>Count the number of stream type objects in a stream type query object</summary>
        /// <param name="hConnection">The PCM connection</param>
        /// <param name="ptQueryHandle">The query object</param>
        /// <param name="nCount">Populated with the number of stream type objects in the query upon successful return</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_GetStreamTypeCount(IntPtr hConnection,
                                                                   IntPtr ptQueryHandle,
                                                                   ref uint nCount);

        /// <summary>Create a stream type object in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="ptQueryHandle">Empty or non-empty query object</param>
        /// <param name="tStreamType">The stream type parameters like ID, parent ID and name - this will be updated to contain actual values from PCM upon successful return</param>
        /// <remarks><paramref name="ptQueryHandle"/> may be empty or may contain stream types; allocation of stream IDs will be checked for validity against any stream type objects in the query</remarks>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_CreateStreamType(IntPtr ptConnection,
                                                                 IntPtr ptQueryHandle,
                                                                 ref TStreamType tStreamType);

        /// <summary>Update a stream type object in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="tStreamType">The stream type parameters</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_UpdateStreamType(IntPtr ptConnection,
                                                                     uint nReposID,
                                                                     ref TStreamType tStreamType);  
        /// <summary>Create a stream for a stream type object in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="tStreamType">The stream type, also updated with author details</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_CreateStreamTypeStream(IntPtr ptConnection,
                                                                       uint nReposID,
                                                                       ref TStreamType tStreamType);      
        /// <summary>Move a stream type object in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="tChildStreamType">The child stream type to move</param>
        /// <param name="tParentStreamType">The stream type to move the child to</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_MoveStreamType(IntPtr ptConnection,
                                                               uint nReposID,
                                                               ref TStreamType tChildStreamType,
                                                               ref TStreamType tParentStreamType);

        /// <summary>Add changetset reference number to stream type object in MeltaTra</summary>
        /// <param name="ptConnection">The PCM connection</param>
        /// <param name="nReposID">The repository</param>
        /// <param name="nTaskID">The stream type ID to add the changeset ref to</param>
        /// <param name="nChangeRef">The changeset reference</param>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCM_AddTaskChangeset(IntPtr ptConnection,
                                                               uint nReposID,
                                                               uint nTaskID,
                                                               uint nChangeRef);        

        /// <summary>
        /// Translates an id between the plugin's numbering and the server's for one plugin type.
        /// The result is a raw uint.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern uint PCM_GetPluginIDFromPureCMID(IntPtr ptConnection,
                                                               uint nReposID,
                                                               uint nPluginType,
                                                               uint nPureCMID);

        [DllImport(DLLNAME)]
        internal static extern uint PCM_GetPureCMIDFromPluginID(IntPtr ptConnection,
                                                               uint nReposID,
                                                               uint nPluginType,
                                                               uint nPluginID);

        /// <summary>
        /// Stores the mapping read by the two lookups above.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern uint PCM_SetPluginIDForPureCMID(IntPtr ptConnection,
                                                               uint nReposID,
                                                               uint nPluginType,
                                                               uint nPureCMID,
                                                               uint nPluginID);

        /// <summary>
        /// The return value is a uint, not a TPCMReturnCode.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern uint PCM_SetTraceMask(uint nTraceMask);

        /// <summary>
        /// pnID receives the plugin id that all PCMSERVER plugin calls take.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern TPCMReturnCode PCMSERVER_AddPlugin(
                                            string strAssembly,
                                            string strClass,
                                            string strInstance,
                                            out uint pnID);

        /// <summary>
        /// out parameter: the enum is filled in by the native side.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCMSERVER_GetPluginRequest(
                                            uint nPluginID,
                                            out TPCMPluginRequest ptRequest);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCMSERVER_SetPluginRequest(
                                            uint nPluginID,
                                            TPCMPluginRequest tRequest);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCMSERVER_GetPluginStatus(
                                            uint nPluginID,
                                            out TPCMPluginStatus ptStatus);

        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCMSERVER_SetPluginStatus(
                                            uint nPluginID,
                                            TPCMPluginStatus tStatus);

        /// <summary>
        /// Returns the plugin's connection handle through out.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern TPCMReturnCode PCMSERVER_GetPluginConnection(
                                            uint nPluginID,
                                            out IntPtr hConnection);

        /// <summary>
        /// Message is ANSI; characters that cannot be mapped throw before the call is made.
        /// </summary>
        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void PCMSERVER_LogInfo(string strMessage);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void PCMSERVER_LogWarning(string strMessage);

        [DllImport(DLLNAME, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern void PCMSERVER_LogError(string strMessage);

        /// <summary>
        /// A port number returned as ushort.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern ushort PCMSERVER_GetPortNo();

        [DllImport(DLLNAME)]
        internal static extern uint PCMSERVER_GetPluginPwd();

        /// <summary>
        /// ref string is marshalled as an ANSI in/out string.
        /// </summary>
        [DllImport(DLLNAME)]
        internal static extern void PCMSERVER_GetPluginPath(IntPtr ptConnection,
                                                            ref string strPath);

        //PCM_GetWSFileStatus.
		public static TPCMReturnCode GetWSFileStatus(IntPtr ptFolder, string strPath, ref uint pnStatus)
        {
            // Public entry point for the internal import. Its arguments and return code are passed
            // through unchanged.
            return (PCM_GetWSFileStatus(ptFolder, strPath, ref pnStatus));
        }

        //----------------------
        // the structure TDateTime
        //----------------------
        /// <summary>Data and time</summary>
        public struct TDateTime
        {
            /// <summary>
            /// Six four-byte ints in this order. The native side reads them by position, so the
            /// order must not change.
            /// </summary>
            internal int nYear;     /* year                     */
            internal int nMonth;    /* month of the year        */
            internal int nDay;      /* day of the month         */
            internal int nHour;     /* hours past midnight      */
            internal int nMinute;   /* minutes                  */
            internal int nSecond;   /* seconds                  */

            /// <summary>
            /// Copies the date and time fields only and drops milliseconds and Kind. Local and UTC
            /// values are passed through unchanged, with no conversion. For example, 2020-03-04
            /// 05:06:07.890 becomes 2020,3,4,5,6,7.
            /// </summary>
            internal TDateTime(System.DateTime oDateTime)
            {
                nYear = oDateTime.Year;
                nMonth = oDateTime.Month;
                nDay = oDateTime.Day;
                nHour = oDateTime.Hour;
                nMinute = oDateTime.Minute;
                nSecond = oDateTime.Second;
            }
        }
        //----------------------
        // the structure TChangeItem
        //----------------------
        /// <summary>
        /// Structs without a StructLayout attribute get sequential layout by default, so field
        /// order here must match the native struct exactly. Strings marshal as pointers to ANSI
        /// text.
        /// </summary>
        internal struct TChangeItem
        {
            internal uint nChangeID;
            internal string strChangeID;
            internal uint nItem;
            internal TPCMChangeItemType nType;
            internal uint tFolderID;
            internal uint tFileID;
            internal string strPath;
            internal string strRenamePath;
            internal uint nServerBaseRevision;
            internal uint nServerNewRevision;
            internal uint nLocalBaseRevision;
            internal uint nLocalNewRevision;
            internal TDateTime oTimestamp;
            internal string strMIMEType;
            /// <summary>
            /// System.Boolean fields in a struct marshal as four-byte Win32 BOOL by default, not
            /// one-byte bool.
            /// </summary>
            internal Boolean bReinstate;
            internal Boolean bMerge;
            internal uint dwLockFlags;
            internal Boolean bFileType;
        }
        //----------------------
        // the structure TChangeset
        //----------------------
        internal struct TChangeset
        {
            internal uint nId;
            internal string strId;
            internal uint nClientId;
            internal uint nRefNo;
            internal uint nServerRefNo;
            internal uint nStreamId;
            internal uint nMappingId;
            internal TDateTime oTimestamp;
            internal string strDescription;
            internal string strBriefDescription;
            internal string strClientName;
            internal uint nItemCount;
            internal Boolean bDirtyChangeIntegs;
            internal Boolean bPending;
            internal Boolean bHasConflicts;
            internal Boolean bIsOurChange;
            internal Boolean bIsMergeChange;
            internal Boolean bIsDefault;
        }
        //----------------------
        // the structure TClientConnection
        //----------------------
        internal struct TClientConnection
        {
            internal string strName;
            internal string strClient;
            internal string strIPAddress;
            internal TDateTime tDiscTime;
            internal int nConnCount;
        }
        //----------------------
        // the structure TConnection
        //----------------------
        internal struct TConnection
        {
            internal string strServer;
            internal string strUsername;
            internal uint nPortNo;
            internal TPCMAuthType tAuthType;
            internal Boolean bIsDefault;
        }
        //----------------------
        // the structure TCustomProperty
        //----------------------
        internal struct TCustomProperty
        {
            internal string strName;
            internal string strValue;
        }
        //----------------------
        // the structure TEvent
        //----------------------
        internal struct TEvent
        {
            internal string strId;
            internal TDateTime tDateTime;
            internal string strUser;
            internal string strTitle;
            internal string strType;
            internal string strClient;
            internal string strDescription;
            internal string strRepos;
        }
        //----------------------
        // the structure TExceptionInfo
        //----------------------
        internal struct TExceptionInfo
        {
            internal TExceptionType tType;
            internal string strMessage;
        }
        /// <summary>
        /// Implicit values from 0; pcmExceptNone is 0 and means no error status is pending.
        /// </summary>
        internal enum TExceptionType
        {
            pcmExceptNone,
            pcmExceptDisconnected,
            pcmExceptOther
        }
        //----------------------
        // the structure TFileType
        //----------------------
        internal struct TFileType
        {
            internal string strType;
            internal string strDescription;
            internal string strFilters;
            internal string strFlags;
        }
        //----------------------
        // the structure TGroup
        //----------------------
        internal struct TGroup
        {
            internal uint nId;
            internal string strName;
            internal string strDesc;
            internal TPCMUserType tUserType;
        }
        //----------------------
        // the structure TIssue
        //----------------------
        internal struct TIssue
        {
            internal uint nId;
            internal string strRef;
            internal uint nTypeId;
            internal uint nStateId;
            internal uint nUserId;
            internal uint nReviewChangeId;
        }
        internal struct TIssueAction
        {
            internal uint nId;
            internal uint nType;
            internal string strName;
            internal string strLabel;
            internal uint nEndState;
            internal TPCMIssueActionEndUserType tEndUserType;
            /// <summary>
            /// ByValArray with SizeConst 64 makes the marshaller copy exactly 64 uints inline. The
            /// managed array must be allocated with 64 elements before the struct is passed by ref,
            /// or marshalling throws. Changing the size changes the layout of every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                internal uint[] anValidEndUsers;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                internal uint[] anValidOperators;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                internal uint[] anMandatoryFields;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                internal uint[] anNotifiedUsers;
            internal Boolean bNeedsDescription;
            internal Boolean bRejectChanges;
            internal Boolean bRequiresChange;
            internal Boolean bRequiresTime;
        }
        //----------------------
        // the structure TIssueField
        //----------------------
        internal struct TIssueField
        {
            internal uint nId;
            internal uint nType;
            internal string strName;
            internal string strLabel;
            internal string strDefault;
            internal TPCMIssueValueType tValueType;
            internal Boolean bMultiLine;
            internal uint nMaxChars;
            internal int nMinValue;
            internal int nMaxValue;
            internal string strValues;
        }
        internal struct TIssueState
        {
            internal uint nId;
            internal uint nType;
            internal string strName;
            internal string strLabel;
            internal TPCMIssueImage tImage;
            internal Boolean bActive;
            internal Boolean bChangeAccept;
            internal uint nActivationActionId;
            /// <summary>
            /// Inline fixed arrays: 64 modifiable field ids followed by 16 valid action ids. The
            /// sizes decide the struct layout, so they must stay equal to the native declaration.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                internal uint[] anModifiableFields;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                internal uint[] anValidActions;
        }
        //----------------------
        // the structure TIssueType
        //----------------------
        internal struct TIssueType
        {
            internal uint nId;
            internal string strName;
            internal string strIssueRefFormat;
            internal uint nCreationAction;
            internal uint nDisplayField;
            internal uint nDefaultSubmissionAction;
        }
        internal struct TIssueValue
        {
            internal uint nFieldValueId;
            internal string strFieldValue;
        }
        //----------------------
        // the structure TIssueView
        //----------------------
        internal struct TIssueView
        {
            internal uint nId;
            internal uint nParentId;
            internal string strName;
            internal TPCMIssueViewType tViewType;
            /// <summary>
            /// Fixed inline array of 32 uints. Allocate all 32 elements before passing the struct
            /// by ref, since the marshaller needs exactly SizeConst elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal uint[] anFilterTypes;
            internal uint nUserAccess;
        }
        internal struct TIssueXRC
        {
            internal string strXRC;
        }
        //----------------------
        // the structure TLicense
        //----------------------
        internal struct TLicense
        {
            internal string strName;
            internal string strKey;
            internal string strUsers;
            internal uint nExpires;
            internal string strExpiryVer;
            internal string strState;
        }
        //----------------------
        // the structure TPCMConnection
        //----------------------
        internal struct TPCMConnection
        {
            internal uint nID;
            internal string strServer;
            internal string strUsername;
            internal uint nPortNo;
            internal TPCMAuthType tAuthType;
            internal Boolean bIsDefault;
        }
        /// <summary>
        /// Sets how strPassword in PCM_CreateConnection is read. With pcmauthCertificate it carries
        /// the certificate common name, not a password.
        /// </summary>
        public enum TPCMAuthType
        {
            pcmauthPassword,
            pcmauthWindowsDomain,
            pcmauthCertificate,
            pcmauthUnixPassword
        }
        /// <summary>
        /// Positional values from 0, as read from TChangeItem.nType.
        /// </summary>
        public enum TPCMChangeItemType
        {
            pcmAdd,
            pcmEdit,
            pcmAddFolder,
            pcmDelete,
            pcmDeleteFolder
        }
        /// <summary>
        /// Bit flags: a file's status is the OR of several values. For example, 0x0041 means
        /// checked out and locked by this user. Test each bit with a mask rather than by equality.
        /// </summary>
        public enum TPCMFileStates
        {
            // common to working and stream files states
            pcmFileCheckedOut = 0x0001,             //Checked out by any user
            pcmFileLockedByOthers = 0x0002,         //Checked out by another user

            // working file states - sent to the API
            pcmFileAdding = 0x0010,                 //Added to the workspace but not yet submitted
            pcmFileBeingChanged = 0x0020,           //Checked out to this user with changes not yet submitted
            pcmFileLockedByMe = 0x0040,             //Checked out to this user
            pcmFileOutOfDate = 0x0080,              //Checked out by another user since last refresh
            pcmFileModified = 0x0100,               //Checked out and modified
        }
        /// <summary>
        /// Explicit values 0 to 2 match the integer form read from TIssueAction.tEndUserType.
        /// </summary>
        public enum TPCMIssueActionEndUserType
        {
            pcmEnduserAll = 0,
            pcmEnduserGroup = 1,
            pcmEnduserUser = 2,
        }
        /// <summary>
        /// Sixteen images, in four repeating sets of Inactive, Active, Cleared and Rejected. Each
        /// set's index is its value divided by 4; for example, Cleared3 is 10, which is 2*4+2.
        /// </summary>
        public enum TPCMIssueImage
        {
            pcmIssueimgInactive1 = 0,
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
        /// pcmIssuevalueNone is 5, the last member. Its value depends on the members before it
        /// keeping their order.
        /// </summary>
        public enum TPCMIssueValueType
        {
            pcmIssuevalueString = 0,
            pcmIssuevalueInteger,
            pcmIssuevalueBool,
            pcmIssuevalueEnum,
            pcmIssuevalueDate,
            pcmIssuevalueNone
        }
        /// <summary>
        /// Folder is 0 and View is 1. A view's nParentId can point to a folder view.
        /// </summary>
        public enum TPCMIssueViewType
        {
            pcmIssueviewFolder = 0,
            pcmIssueviewView
        }

        /// <summary>
        /// Read by PCMSERVER_GetPluginStatus and written by PCMSERVER_SetPluginStatus. Values are
        /// positional starting at 0.
        /// </summary>
        public enum TPCMPluginStatus
        {
            pluginStatusStopped,
            pluginStatusRunning,
            pluginStatusError,
            pluginStatusHalted
        }

        /// <summary>
        /// Positional values from 0, so pluginRequestStop is 0, the default value.
        /// </summary>
        public enum TPCMPluginRequest
        {
            pluginRequestStop,
            pluginRequestStart,
            pluginRequestHalt
        }

        /// <summary>
        /// Members have implicit values starting at 0 in this order, so pcmSuccess is 0. Inserting
        /// a member would shift every later value and break decoding of the native result.
        /// </summary>
        public enum TPCMReturnCode
        {
            pcmSuccess,
            pcmNoMore,
            pcmFailure,
            pcmSuccessButArrayTooSmall,
            pcmFailedToConnect,
            pcmAlreadyCheckedOut,
            pcmCheckedOutExclusive,
            pcmNotControlled,
            pcmUnderReview,
            pcmAccessDenied,
            pcmInvalidPath,
            pcmHasConflicts,
            pcmEmptyChangeset
        }

        internal struct TPCMStreamFile
        {
            internal uint nId;
            internal string pszName;
            internal uint nHeadRev;
            internal uint nRevision;
            internal TDateTime tModTime;
            /// <summary>
            /// Two-byte field. Widening it to uint would change the padding and every offset after
            /// it.
            /// </summary>
            internal ushort nState;
            internal string strLockedBy;
            /// <summary>
            /// The field is kept in place because it occupies a slot in the sequential layout.
            /// Removing it would move strMIMEType onto the wrong offset.
            /// </summary>
            internal uint xxxnConflictRev;
            internal string strMIMEType;
        }

        internal struct TPCMStreamFileRev
        {
            internal string pszChangeID;
            internal uint nFileID;
            internal uint nRevision;
            internal TDateTime tModTime;
            internal string pszFileType;
            internal string pszClient;
            /// <summary>
            /// Declared as ushort, not TPCMChangeItemType. Enums marshal as four bytes, so the two
            /// types give different layouts.
            /// </summary>
            internal ushort tChangeItemType;
        }

        internal struct TPCMStreamFolder
        {
            internal uint nId;
            internal string pszName;
        }

        /// <summary>
        /// pcmuserReal is 0. The others are special user kinds that come after it in order.
        /// </summary>
        public enum TPCMUserType
        {
            pcmuserReal = 0,
            pcmuserEveryone,
            pcmuserSelf,
            pcmuserOwner,
            pcmuserNoone,
            pcmuserCreation,
        }

        /// <summary>
        /// Chooses which changes PCM_CreateWSChangesetsQueryHandle and
        /// PCM_CreateWSChangeQueryHandle return for a workspace.
        /// </summary>
        internal enum TPCMWSChangesType
        {
            pcmWSLocalChanges,
            pcmWSIntegChanges
        }

        /// <summary>
        /// Values start at 1, so default(TPCMWSPathType), which is 0, is not a valid member.
        /// </summary>
        public enum TPCMWSPathType
        {
            pcmPathTypeFolderOnly = 1,
            pcmPathTypeFullPath = 2
        }
        //----------------------
        // the structure TPolicy
        //----------------------
        internal struct TPolicy
        {
            internal string strName;
            internal string strDescription;
            internal string strDefault;
            internal Boolean bDefault;
        }
        //----------------------
        // the structure TPolicySet
        //----------------------
        internal struct TPolicySet
        {
            internal uint nID;
            internal uint nReposID;
            internal uint nStreamID;
            internal uint nUserID;
            internal string strPath;
            internal string strName;
            internal string strDescription;
        }
        //----------------------
        // the structure TRepository
        //----------------------
        internal struct TRepository
        {
            internal uint nId;
            /// <summary>
            /// A native handle that is only valid inside the library. Pass it back as hRepos, for
            /// example to PCM_RefreshRepos, and never dereference it.
            /// </summary>
            internal IntPtr tHandle;
            internal string strName;
            internal uint nPermissions;
        }

        //----------------------
        // the structure TStream
        //----------------------
        internal struct TStream
        {
            internal uint nId;
            internal uint nParentId;
            internal string strName;
            internal string strDescription;
            internal uint nRootFolderId;
            internal Boolean bIsFolder;
            internal uint nLastParentRefNo;
            internal uint nLockUserId;
            internal string strStreamPath;
        }

        /// <summary>Interpretation of query options for the <see cref="PCM_GetFirstStreamType"/>.called by  <see cref="PCM_CreateChildStreamTypesHandle"/>
        /// </summary>
        public enum TStreamDataGetOption
        {
            /// <summary>Include task stream types</summary>
            pcmStreamGetTasks          = 0x0001,
            /// <summary>Include feature stream types</summary>
            pcmStreamGetFeatures       = 0x0002,
            /// <summary>Include folder stream types</summary>
            pcmStreamGetFolders        = 0x0004,
            /// <summary>Include release stream types</summary>
            pcmStreamGetReleases       = 0x0008,
            /// <summary>Include version stream types</summary>
            pcmStreamGetVersions       = 0x0010,
            /// <summary>Include project stream types</summary>
            pcmStreamGetProjects       = 0x0020,

            /// <summary>Include tasks in the "created" state</summary>
            pcmStreamGetCreated        = 0x0040,
            /// <summary>Include tasks in the "open" state</summary>
            pcmStreamGetOpen           = 0x0080,
            /// <summary>Include tasks in the "assigned" state</summary>
            pcmStreamGetAssigned       = 0x0100,
            /// <summary>Include tasks in the "working" state</summary>
            pcmStreamGetWorking        = 0x0200,
            /// <summary>Include tasks in the "fixed" state</summary>
            pcmStreamGetFixed          = 0x0400,
            /// <summary>Include tasks in the "closed" state</summary>
            pcmStreamGetClosed         = 0x0800,
            /// <summary>Include tasks in the "rejected" state</summary>
            pcmStreamGetRejected       = 0x1000,

            /// <summary>Include tasks owned by current user</summary>
            pcmStreamGetOwnerMe        = 0x2000,
            /// <summary>Include tasks owned by current user's group</summary>
            pcmStreamGetOwnerMyGroup   = 0x4000,

            /// <summary>Include version folders</summary>
            pcmStreamGetVersionFolders = 0x8000,

            /// <summary>Include active stream types - tasks in created, open, assigned or working states</summary>
            pcmStreamGetActive         = pcmStreamGetCreated | pcmStreamGetOpen | pcmStreamGetWorking | pcmStreamGetAssigned,
            /// <summary>Include inactive stream types - tasks in fixed, closed or rejected states</summary>
            pcmStreamGetInactive       = pcmStreamGetFixed | pcmStreamGetRejected | pcmStreamGetClosed,
            /// <summary>Include task stream types only</summary>
            pcmStreamGetAllTasks       = pcmStreamGetTasks | pcmStreamGetActive | pcmStreamGetInactive,
            /// <summary>Include folders, features, versions, version folders and projects, but not tasks or releases</summary>
            pcmStreamGetAllTypesWithChildren = pcmStreamGetFolders | pcmStreamGetFeatures | pcmStreamGetVersions | pcmStreamGetVersionFolders | pcmStreamGetProjects,

            /// <summary>For use with <paramref name="nRecursiveOptions"/>, this means "recurse no sub-streams"</summary>
            pcmRecurseNone             = 0,
            /// <summary>For use with <paramref name="nRecursiveOptions"/>, this means "recurse active tasks"</summary>
            pcmRecurseActive           = pcmStreamGetVersions | pcmStreamGetVersionFolders | pcmStreamGetProjects | pcmStreamGetFolders | pcmStreamGetFeatures | pcmStreamGetActive,
            /// <summary>For use with <paramref name="nRecursiveOptions"/>, this means "recurse any project stream types"</summary>
            pcmRecurseAll              = pcmStreamGetVersions | pcmStreamGetVersionFolders | pcmStreamGetProjects | pcmStreamGetFolders | pcmStreamGetFeatures | pcmStreamGetActive | pcmStreamGetInactive
        }

        /// <summary>Enumeration of stream data states</summary>
        public enum TStreamDataState
        {
            /// <summary>Stream type is open</summary>
            Open,
            /// <summary>Stream type is completed</summary>
            Completed,
            /// <summary>Stream type is closed</summary>
            Closed,
            /// <summary>Stream type is rejected</summary>
            Rejected,
            /// <summary>Stream type state is unknown or unset</summary>
            Unknown
        }

        /// <summary>Enumeration of stream data types</summary>
        public enum TStreamDataType
        {
            /// <summary>Stream type is a MeltaTra project</summary>
            pcmStreamTypeProject,
            /// <summary>Stream type is a MeltaTra version</summary>
            pcmStreamTypeVersion,
            /// <summary>Stream type is a MeltaTra feature</summary>
            pcmStreamTypeFeature,
            /// <summary>Stream type is a MeltaTra task</summary>
            pcmStreamTypeTask,
            /// <summary>Stream type is a MeltaTra release</summary>
            pcmStreamTypeRelease,
            /// <summary>Stream type is a MeltaTra version folder</summary>
            pcmStreamTypeVersionFolder
        }

        /// <summary>Abstract stream data, a representation of a logical entity such as a task rather than a WS or stream</summary>
        internal struct TStreamType
        {
            /// <summary>Unique stream type ID</summary>
            internal uint nId;

            /// <summary>Parent stream type ID (this will be zero for a project)</summary>
            internal uint nParentId;

            /// <summary>Project ID that this stream type lives in</summary>
            internal uint nProjectId;

            /// <summary>Version ID that this stream type lives in</summary>
            internal uint nVersionId;

            /// <summary>Type of stream type (project, version, feature, task, version folder)</summary>
            internal TStreamDataType tType;

            /// <summary>State of abstract stream (applies to tasks/releases only)</summary>
            internal TStreamDataState tState;

            // UTF-8 encoded name of abstract stream
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            internal string pszName;

            // UTF-8 encoded descripton of abstract stream or null pointer if OK with default
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            internal string pszDescription;

            // True if owner is derived from the first parent abstract stream with an owner
            internal bool bInheritOwnerFromParent;

            // User ID of the owner of this abstract stream or 0 for default
            internal uint nOwnerId;

            // Stream ID, or 0 is not create mode (see bCreateNewStream) or 0xFD for root version folder
            internal uint nStreamId;

            // True if this call should create a new PCM stream to back this abstract stream
            internal bool bCreateNewStream;

            // Stream ID of the parent stream
            internal uint nStreamParentId;

            // Custom estimate of amount of work, or 1 for default
            internal ushort nUnits;

            // Custom priority estimate, or 0 for low; 5 for high, 1 for default
            internal ushort nPriority;

            // True if the stream should be created in an active state
            internal bool bIsActive;

            // UTF-8 encoded URL of abstract stream or null pointer if OK with default
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            internal string strUrl;
        }

        //----------------------
        // the structure TSysEvent
        //----------------------
        internal struct TSysEvent
        {
            internal TSysEventType tType;
            internal string strRepos;
            internal string strStream;
            internal string strUser;
            internal string strClient;
            internal string strAddress;
            internal TDateTime oTimestamp;
            internal string strChangeID;
            internal string strPreChangeID;
            internal string strIssueRef;
            internal string strIssueType;
            internal string strIssueAction;
            internal uint nEventID;
            internal string strCustomAction;
            /// <summary>
            /// ushort, while nEventID above is uint. The width must stay as it is to keep
            /// strMergeStream and the later fields at their native offsets.
            /// </summary>
            internal ushort nCustomActionID;
            internal string strMergeStream;
            internal uint nProjectID;
            internal uint nVersionID;
            internal uint nProjectItemID;
            internal uint nOldID;
            internal uint nNewID;
        }
        /// <summary>
        /// Implicit values from 0, decoded by position from tType. Add new members only at the end.
        /// </summary>
        internal enum TSysEventType
        {
            eventUserConnected,
            eventUserDisconnected,
            eventReposCreated,
            eventReposDeleted,
            eventStreamCreated,
            eventStreamDeleted,
            eventChangeSubmitted,
            eventReviewAssigned,
            eventReviewAccepted,
            eventReviewRejected,
            eventReviewFailed,
            eventIssueAction,
            eventEventCreated,
            eventCustomAction,
            eventAutoMergeFailed,
            eventProjectItemCreated,
            eventProjectItemAssigned,
            eventProjectItemChangedState,
            eventProjectItemMoved,
            eventProjectItemUpdated
        }
        //----------------------
        // the structure TUser
        //----------------------
        internal struct TUser
        {
            internal uint nId;
            internal string strName;
            internal string strDesc;
            internal string strEmail;
            internal string strAuth;
            internal Boolean bPasswordAuth;
            internal string strCertCommonName;
            internal string strNTCredentials;
            internal Boolean bLocked;
            /// <summary>
            /// Fixed inline array of 16 group ids. Allocate 16 elements before passing the struct
            /// by ref. tUserType comes after it in memory, so resizing the array shifts that field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal uint[] anGroupId;
            internal TPCMUserType tUserType;
        }
        //----------------------
        // the structure TWSFileInfo
        //----------------------
        internal struct TWSFileInfo
        {
            /// <summary>
            /// Native handle to the file object; release it with PCM_ReleaseWSFile. nStatus holds
            /// TPCMFileStates bits.
            /// </summary>
            internal IntPtr ptHandle;
            internal uint nHeadRev;
            internal uint nStatus;
        }
        //----------------------
        // the structure TWSFolderInfo
        //----------------------
        internal struct TWSFolderInfo
        {
            /// <summary>
            /// Native handle to the folder object; release it with PCM_ReleaseWSFolder after the
            /// file calls that use it.
            /// </summary>
            internal IntPtr ptHandle;
        }

        //----------------------
        // the structure TWorkspace
        //----------------------
        internal struct TWorkspace
        {
            internal uint nId;
            /// <summary>
            /// Native workspace handle. This is what the workspace, transaction and change-query
            /// calls take.
            /// </summary>
            internal IntPtr tHandle;
            internal string strPath;
            internal uint nStreamID;
            internal string strFriendlyPath;
        }
    }
}
