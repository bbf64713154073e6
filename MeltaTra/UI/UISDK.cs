/*
 * P/Invoke declarations for the native meltatra-ui.dll, all using StdCall. Dialog functions take a
 * connection handle, a path and a parent window handle. Embeddable windows return a handle through
 * a ref or out parameter, and that handle is then passed to the matching Resize, Refresh or Detach
 * call. Callbacks are registered as delegates together with an IntPtr of user data. A few void
 * wrappers call the native initialise and dispose entries and discard their return codes.
 */
using System;
using System.Runtime.InteropServices;

namespace MeltaTra.UI
{

public class UISDK
{
	/// <summary>
	/// The runtime loads this library by name on the first call to any of its entry points.
	/// </summary>
	const string DLLNAME = "meltatra-ui.dll";

	// DLL function delegate
	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	public delegate void TProgressDelegate(IntPtr pvUserData, string strMsg, int nProgress, int nProgressMax);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	public delegate void TEditorDelegate(IntPtr pvUserData, string strPath);

	[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
	public delegate void TErrorLogDelegate(IntPtr pvUserData);

	/// <summary>
	/// These values are the integers the native functions return, so they must match the native
	/// codes exactly. Success and Failure sit alongside dialog outcomes such as OK, Cancel, Abort
	/// and NoChanges.
	/// </summary>
	public enum TPCMUIReturnCode
	{
		pcmSuccess = 0,
		pcmFailure = 1,

		pcmOK = 2,
		pcmCancel = 3,
		pcmAbort = 4,
		pcmNoChanges = 5
	}

	#region SDK DLL Wrapper

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_EnsureInitialised();

	/// <summary>
	/// The native return code is dropped, so callers of these void wrappers cannot see a failure.
	/// </summary>
	public static void EnsureInitialised()
	{
		PCMUI_EnsureInitialised();
	}

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_InitialiseActiveRepos();

	public static void InitialiseActiveRepos()
	{
		PCMUI_InitialiseActiveRepos();
	}

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_StartIdleTimer();

	public static void StartIdleTimer()
	{
		PCMUI_StartIdleTimer();
	}

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_OnDispose();

	public static void OnDispose()
	{
		PCMUI_OnDispose();
	}

	/// <summary>
	/// The callback is registered together with pvUserData. Keep the delegate in a field so it
	/// outlives the registration.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_SetProgressCB(TProgressDelegate pfnCB, IntPtr pvUserData);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_SetEditorCB(TEditorDelegate pfnCB, IntPtr pvUserData);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_SetErrorLogCB(TErrorLogDelegate pfnCB, IntPtr pvUserData);

	/// <summary>
	/// Plain string parameters here use DllImport's default string marshalling, while the file
	/// arrays further down are explicitly marshalled as LPWStr.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_LocalFileDiffDialog(IntPtr hConnection, string strFilePath, IntPtr hParentWnd);

	/// <summary>
	/// The handle written into hDiffWndHandle is the one ResizeDiffWnd expects later.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_AttachDiffWnd(IntPtr hConnection, string strFilePath, IntPtr hParentWnd, ref IntPtr hDiffWndHandle);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeDiffWnd(IntPtr hDiffWndHandle);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ShowHistoryDialog(IntPtr hConnection, string strFilePath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ShowAnnotateDialog(IntPtr hConnection, string strFilePath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeAnnotateWindow(IntPtr hAnnotateHandle);

	/// <summary>
	/// These take no arguments; the answer comes back as a TPCMUIReturnCode.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_ShouldEnableProjectWindow();

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_AttachHistoryWnd(IntPtr hConnHandle, string strPath, IntPtr hParentWnd, ref IntPtr phHistoryWndHandle);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_ResizeHistoryWnd(IntPtr hHistoryWndHandle);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_ShouldEnableProjectsWindow();

	/// <summary>
	/// Unlike the other Attach calls, this one takes numeric connection and repository IDs instead
	/// of a connection handle. The same IDs are passed again to RefreshProjectsWindow.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_AttachProjectsWindow(IntPtr hParentWnd, ref IntPtr hProjectsWindowHandle, UInt32 nConnectionID, UInt32 nReposID);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_RefreshProjectsWindow(IntPtr hProjectsWindowHandle, UInt32 nConnectionID, UInt32 nReposID);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	public static extern TPCMUIReturnCode PCMUI_ResizeProjectsWindow(IntPtr hProjectsWindowHandle);

	/// <summary>
	/// The native side receives only a pointer to an array of wide-string pointers. nSize carries
	/// the count, so pass arrstrFiles.Length.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_SubmitChangesetDialog(IntPtr hConnection, string strPath, IntPtr hParentWnd, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr)] string[] arrstrFiles, int nSize);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ShowChangesetProperties(IntPtr hConnection, string strPath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ShowWorkspaceProperties(IntPtr hConnection, string strPath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeSubmitWindow(IntPtr hSubmitHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResolveConflictsDialog(IntPtr hConnection, string strPath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeResolveWindow(IntPtr hResolveHandle);

    [DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
    internal static extern TPCMUIReturnCode PCMUI_CheckConsistencyWiz(IntPtr hConnection, string strPath, IntPtr hParentWnd, int nAddOnly);

    [DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
    internal static extern TPCMUIReturnCode PCMUI_ResizeCheckConsistencyWiz(IntPtr hCheckConsistencyHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_WorkOnTaskDlg(IntPtr hConnection, string strWorkspacePath, IntPtr hParentWnd);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_AddToMeltaTraWiz(IntPtr hConnection, string strPath, IntPtr hParentWnd, string strName, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr)] string[] arrstrFiles, int nSize);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_SelectActiveReposDlg(IntPtr hParentWnd);
	
	/// <summary>
	/// The StringBuilder is marshalled as a writable buffer, so its Capacity must be large enough
	/// before the call. nNewWorkspace is both read and written through ref.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_GetSolutionFromMeltaTra(IntPtr hParentWnd, ref uint nNewWorkspace, System.Text.StringBuilder strSolutionName);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_SelectSolutionFromMeltaTra(IntPtr hParentWnd, ref uint nNewWorkspace, System.Text.StringBuilder strSolutionName);

	/// <summary>
	/// Lifecycle for the changesets tab: Attach returns the handle, and Refresh, Resize and Detach
	/// all take it. Refresh here also needs the connection and workspace path, whereas the explorer
	/// tab's Refresh needs only its handle.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_AttachWorkspaceChangesetsTab(IntPtr hConnection, string strWorkspacePath, IntPtr hParentWnd, ref IntPtr hChangesetsTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_DetachWorkspaceChangesetsTab(IntPtr hChangesetsTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_RefreshWorkspaceChangesetsTab(IntPtr hConnection, string strWorkspacePath, IntPtr hChangesetsTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeWorkspaceChangesetsTab(IntPtr hChangesetsTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_AttachWorkspaceExplorerTab(IntPtr hConnection, string strWorkspacePath, IntPtr hParentWnd, ref IntPtr hExplorerTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_DetachWorkspaceExplorerTab(IntPtr hExplorerTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_RefreshWorkspaceExplorerTab(IntPtr hExplorerTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeWorkspaceExplorerTab(IntPtr hExplorerTabHandle);

	/// <summary>
	/// The log tab uses out, so no input value is read from hLogTabHandle, unlike the ref handles
	/// of the other Attach calls.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_AttachLogTab(IntPtr hParentWnd, out IntPtr hLogTabHandle);

	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_RefreshLogTab(IntPtr hLogTabHandle);

	[DllImport(DLLNAME, CallingConvention=CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ResizeLogTab(IntPtr hLogTabHandle);

	/// <summary>
	/// Takes the handle returned by AttachLogTab and reports its answer through the return code.
	/// </summary>
	[DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
	internal static extern TPCMUIReturnCode PCMUI_ShouldShowLogTab(IntPtr hLogTabHandle);


    /// <summary>
    /// TPCMTheme is nested in UISDK and is marshalled as its integer value. Declaring it after this
    /// use is fine in C#.
    /// </summary>
    [DllImport(DLLNAME, CallingConvention = CallingConvention.StdCall)]
    public static extern TPCMUIReturnCode PCMUI_SetTheme(TPCMTheme tTheme);

	public enum TPCMTheme
	{
		pcmThemeClassic = 0,
		pcmThemeLight = 1,
		pcmThemeDark = 2,
	}

	#endregion
}
}
