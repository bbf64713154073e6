/*
 * Hosts the source-control provider inside Visual Studio. When the shell sites the package,
 * SetSite creates SccProviderService, proffers it through IProfferService and registers the
 * provider GUID; QueryService then hands that service object to whoever asks for its GUID. Menu
 * commands of the provider's command set arrive through QueryStatus and Exec, which read the
 * shell's current selection, turn the selected nodes into file paths with GetNodeFiles and pass
 * them to the service. The service calls back into the public members to enumerate projects,
 * resolve file names and refresh glyphs. Views are made on first use and each is kept with the
 * tool-window frame made for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using MeltaTra.UI;
using MeltaTra.Client;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using OLECMD = Microsoft.VisualStudio.OLE.Interop.OLECMD;
using CALPOLESTR = Microsoft.VisualStudio.OLE.Interop.CALPOLESTR;
using CADWORD = Microsoft.VisualStudio.OLE.Interop.CADWORD;
using OLECMDF = Microsoft.VisualStudio.OLE.Interop.OLECMDF;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;

namespace MeltaTra.VSSourceControl
{
	/// <summary>
	/// The package Visual Studio creates and sites. It offers SccProviderService, registers the
	/// provider and turns the commands of GuidSCCProviderCmdSet into calls of the service.
	/// </summary>
	[Guid(GuidStrings.GuidMeltaTraPkg)]
	public class SccProvider : IVsPackage, IOleCommandTarget, IOleServiceProvider
	{
		/// <summary>
		/// Compared with a hierarchy's VSHPROPID_TypeGuid in IsSolutionFolderProject, and used as
		/// the match type when GetSolutionFoldersEnum enumerates projects.
		/// </summary>
		private static readonly Guid s_guidSolutionFolderProject = new Guid("2150E333-8FDC-42A3-9474-1A3956D46DE8");
		/// <summary>
		/// QueryStatus and Exec reject every other command group with OLECMDERR_E_UNKNOWNGROUP;
		/// OnErrorLog posts its command into this group too.
		/// </summary>
		private static readonly Guid s_guidCmdSet = new Guid(GuidStrings.GuidSCCProviderCmdSet);

		/// <summary>
		/// Set by SetSite; until then GetService returns null for every type.
		/// </summary>
		private IOleServiceProvider		m_oSite;
		/// <summary>
		/// Created in SetSite and set back to null by Close; QueryService and QueryStatus check for
		/// null, so after Close the service is reported as absent and the commands as disabled.
		/// </summary>
		private SccProviderService		m_oService;
		/// <summary>
		/// Cookie that ProfferService returns; Close needs it to revoke the same registration.
		/// </summary>
		private uint					m_nProfferCookie;
		/// <summary>
		/// Only read and written through SolutionHasDirtyProps; nothing in this class acts on it.
		/// </summary>
		private bool					m_bSolutionHasDirtyProps;

		// The native UI library keeps these callbacks, so the delegates must stay referenced
		private UISDK.TProgressDelegate	m_oProgressCB;
		private UISDK.TEditorDelegate	m_oEditorCB;
		private UISDK.TErrorLogDelegate	m_oErrorLogCB;
		/// <summary>
		/// Passed by ref to every IVsStatusbar.Progress call, so successive reports update the same
		/// progress bar instead of starting a new one.
		/// </summary>
		private uint					m_nProgressCookie;

		// The views the user opened, each kept with the tool window that shows it
		private WorkspaceChangesetsTab	m_oChangesetsTab;
		private WorkspaceExplorerTab	m_oExplorerTab;
		private LogTab					m_oLogTab;
		private ProjectsWindow			m_oProjectsWindow;
		/// <summary>
		/// Keyed by the view control itself: ShowView makes a frame only for a view not yet in this
		/// map, and later calls reuse the stored frame.
		/// </summary>
		private Dictionary<Control, IVsWindowFrame>	m_dictViewFrames = new Dictionary<Control, IVsWindowFrame>();

		#region IVsPackage

		/// <summary>
		/// The order of steps matters: the site is needed by GetService, and the service object
		/// must exist before it is proffered so that QueryService can answer any request that
		/// follows the proffer.
		/// </summary>
		public int SetSite(IOleServiceProvider psp)
		{
			m_oSite = psp;

			m_oService = new SccProviderService(this);

			IProfferService oProffer = (IProfferService)GetService(typeof(SProfferService));
			Guid guidService = typeof(SccProviderService).GUID;
			// A failed proffer throws through ThrowOnFailure, while the HRESULT of the
			// registration below becomes SetSite's own return value.
			ErrorHandler.ThrowOnFailure(oProffer.ProfferService(ref guidService, this, out m_nProfferCookie));

			IVsRegisterScciProvider oRegister = (IVsRegisterScciProvider)GetService(typeof(IVsRegisterScciProvider));
			return oRegister.RegisterSourceControlProvider(new Guid(GuidStrings.GuidSccProvider));
		}

		public int QueryClose(out int pfCanClose)
		{
			pfCanClose = 1;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Revoking and disposing happen only while the service exists, so a second Close does
		/// nothing and still returns S_OK.
		/// </summary>
		public int Close()
		{
			if (m_oService != null)
			{
				IProfferService oProffer = (IProfferService)GetService(typeof(SProfferService));
				oProffer.RevokeService(m_nProfferCookie);

				m_oService.Dispose();
				m_oService = null;
			}
			return VSConstants.S_OK;
		}

		public int GetAutomationObject(string pszPropName, out object ppDisp)
		{
			ppDisp = null;
			return VSConstants.E_NOTIMPL;
		}

		public int CreateTool(ref Guid rguidPersistenceSlot)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int ResetDefaults(uint grfFlags)
		{
			return VSConstants.S_OK;
		}

		public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
		{
			return VSConstants.E_NOTIMPL;
		}

		#endregion

		#region IServiceProvider (answers the proffered SccProviderService)

		/// <summary>
		/// Gets the service's IUnknown, queries the requested riid on it, and releases the
		/// temporary IUnknown so that only the reference handed out in ppvObject remains.
		/// QueryInterface's HRESULT is returned unchanged.
		/// </summary>
		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (guidService != typeof(SccProviderService).GUID || m_oService == null)
				return VSConstants.E_NOINTERFACE;

			IntPtr pUnk = Marshal.GetIUnknownForObject(m_oService);
			int hr = Marshal.QueryInterface(pUnk, ref riid, out ppvObject);
			Marshal.Release(pUnk);
			return hr;
		}

		/// <summary>Gets a service of the shell through the site</summary>
		public object GetService(Type tService)
		{
			// The service GUID comes from the type's GUID; null is returned when there is no site,
			// when QueryService fails or when it gives a null pointer.
			Guid guidService = tService.GUID;
			Guid guidUnknown = VSConstants.IID_IUnknown;
			IntPtr pUnk;
			if (m_oSite == null || m_oSite.QueryService(ref guidService, ref guidUnknown, out pUnk) != VSConstants.S_OK || pUnk == IntPtr.Zero)
				return null;

			// GetObjectForIUnknown takes its own reference for the runtime callable wrapper, so
			// the raw pointer from QueryService is released at once.
			object oService = Marshal.GetObjectForIUnknown(pUnk);
			Marshal.Release(pUnk);
			return oService;
		}

		#endregion

		#region IOleCommandTarget

		/// <summary>
		/// Every command of the group is reported as supported, whatever its ID, so the menu items
		/// stay visible and only their enabled state changes.
		/// </summary>
		public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
		{
			if (pguidCmdGroup != s_guidCmdSet)
				return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;

			// The commands are there while this provider is the active one
			for (int i = 0; i < cCmds; ++i)
				prgCmds[i].cmdf = (uint)OLECMDF.OLECMDF_SUPPORTED | (m_oService != null && m_oService.Active ? (uint)OLECMDF.OLECMDF_ENABLED : 0);

			return VSConstants.S_OK;
		}

		/// <summary>
		/// The owner window and the files of the whole selection are gathered before the switch for
		/// every command. Commands that act on a single file use only the first file gathered.
		/// </summary>
		public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
		{
			if (pguidCmdGroup != s_guidCmdSet)
				return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;

			IntPtr hWnd;
			((IVsUIShell)GetService(typeof(SVsUIShell))).GetDialogOwnerHwnd(out hWnd);

			IList<VSITEMSELECTION> lstNodes = GetSelectedNodes();
			List<string> lstFiles = new List<string>();
			bool bSolutionSelected = false;
			IVsHierarchy pSolutionHier = (IVsHierarchy)GetService(typeof(SVsSolution));
			foreach (VSITEMSELECTION vsItem in lstNodes)
			{
				// The solution node is the root item with either no hierarchy or the solution's
				// own hierarchy; the check compares the wrapper objects by reference.
				if (vsItem.itemid == VSConstants.VSITEMID_ROOT && (vsItem.pHier == null || vsItem.pHier == pSolutionHier))
					bSolutionSelected = true;
				// Files are appended node by node in selection order, so lstFiles[0] is the first
				// file of the first selected node.
				lstFiles.AddRange(GetNodeFiles(vsItem.pHier, vsItem.itemid));
			}

			switch ((int)nCmdID)
			{
				case CommandId.icmdSelectRepos:
					m_oService.SelectActiveRepos(hWnd);
					break;
				case CommandId.icmdGetSolution:
					m_oService.GetSolution(hWnd);
					break;
				case CommandId.icmdAddToSourceControl:
					// With the solution selected, the whole solution is added together with the
					// loaded controllable projects whose project file status compares below
					// scsCheckedIn. The solution hierarchy is skipped because
					// GetLoadedControllableProjectsEnum adds it as a key.
					if (bSolutionSelected)
					{
						// The projects whose project file is not under source control yet
						Hashtable hashUncontrolledProjects = new Hashtable();
						foreach (IVsHierarchy pHier in GetLoadedControllableProjectsEnum().Keys)
						{
							if (pHier != pSolutionHier
								&& m_oService.Cache.GetFileStatus(GetProjectFileName((IVsSccProject2)pHier)) < SourceControlStatus.scsCheckedIn)
								hashUncontrolledProjects[pHier] = true;
						}
						// The table goes by ref, so the service may hand back a different one.
						// RefreshWorkspace follows so that the cache, the glyphs and the views are
						// read again after the add.
						m_oService.AddSolutionToSourceControl(ref hashUncontrolledProjects, hWnd);
						RefreshWorkspace();
					}
					else
					{
						// Copied into an IList<string> variable because a ref argument must have
						// exactly the parameter's type.
						IList<string> lstAdd = lstFiles;
						m_oService.AddFilesToSourceControl(ref lstAdd, hWnd);
					}
					break;
				case CommandId.icmdCheckout:
					m_oService.CheckoutFiles(lstFiles, true);
					break;
				case CommandId.icmdRevert:
					m_oService.RevertFiles(lstFiles);
					break;
				case CommandId.icmdDiffFile:
					// Diff, history and annotate act only on the first selected file, and they do
					// nothing when the selection gave no files.
					if (lstFiles.Count > 0)
						m_oService.DiffFile(lstFiles[0], hWnd);
					break;
				case CommandId.icmdFileHistory:
					if (lstFiles.Count > 0)
						m_oService.FileHistory(lstFiles[0], hWnd);
					break;
				case CommandId.icmdFileAnnotate:
					if (lstFiles.Count > 0)
						m_oService.FileAnnotate(lstFiles[0]);
					break;
				case CommandId.icmdUpdateToLatest:
					m_oService.UpdateToLatest(hWnd);
					break;
				case CommandId.icmdCheckConsistency:
					m_oService.CheckConsistency(hWnd);
					break;
				case CommandId.icmdSubmit:
					// Submit gets null here and the selected files under icmdSubmitSelected;
					// LaunchSubmitWindow passes its caller's list the same way.
					m_oService.Submit(hWnd, null);
					break;
				case CommandId.icmdSubmitSelected:
					m_oService.Submit(hWnd, lstFiles);
					break;
				case CommandId.icmdWorkOnTask:
					m_oService.WorkOnTask(hWnd);
					break;
				case CommandId.icmdRefreshWorkspace:
					RefreshWorkspace();
					break;
				case CommandId.icmdViewChangesets:
				case CommandId.icmdViewExplorer:
				case CommandId.icmdViewProjects:
					// The three workspace views need the solution's workspace. Without one the
					// command does nothing, yet Exec still returns S_OK.
					Workspace oWS = m_oService.Cache.Workspace;
					if (oWS == null)
						break;
					if (nCmdID == CommandId.icmdViewChangesets)
					{
						// Each view is made once, bound to the connection and path of the
						// workspace that is current at first use, and reused afterwards. ShowView
						// shows its frame, then the view is refreshed.
						if (m_oChangesetsTab == null)
							m_oChangesetsTab = new WorkspaceChangesetsTab(oWS.Repository.Connection, oWS.Path);
						ShowView(m_oChangesetsTab, Properties.Resources.WorkspaceChangesetsTabCaption);
						RefreshWorkspaceChangesets();
					}
					else if (nCmdID == CommandId.icmdViewExplorer)
					{
						if (m_oExplorerTab == null)
							m_oExplorerTab = new WorkspaceExplorerTab(oWS.Repository.Connection, oWS.Path);
						ShowView(m_oExplorerTab, Properties.Resources.WorkspaceExplorerCaption);
						RefreshWorkspaceExplorer();
					}
					else
					{
						if (m_oProjectsWindow == null)
							m_oProjectsWindow = new ProjectsWindow(oWS.Repository.Connection.Id, oWS.Repository.Id);
						ShowView(m_oProjectsWindow, Properties.Resources.ProjectsPaneCaption);
						m_oProjectsWindow.RefreshWindow();
					}
					break;
				case CommandId.icmdViewLog:
					// Unlike the workspace views, the log view needs no workspace.
					if (m_oLogTab == null)
						m_oLogTab = new LogTab();
					ShowView(m_oLogTab, Properties.Resources.LogCaption);
					m_oLogTab.RefreshTab();
					break;
				case CommandId.icmdConnect:
				case CommandId.icmdDisconnect:
					// Connect and disconnect act on the connection of the workspace's repository,
					// and do nothing without a workspace.
					Workspace poWS = m_oService.Cache.Workspace;
					if (poWS != null)
					{
						if (nCmdID == CommandId.icmdConnect)
							poWS.Repository.Connection.Connect();
						else
							poWS.Repository.Connection.Disconnect();
					}
					break;
				default:
					// Unknown command IDs within this group return OLECMDERR_E_NOTSUPPORTED, so
					// the shell can pass them on.
					return (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
			}

			return VSConstants.S_OK;
		}

		/// <summary>Shows a view in its tool window, made through the shell on first use</summary>
		private void ShowView(Control oView, string strCaption)
		{
			// For a new view, CTW_fInitNew makes a tool window around a ViewPane holding the view,
			// with the view type's GUID as its persistence slot. The frame is stored, so the next
			// call for the same view only shows it.
			IVsWindowFrame oFrame;
			if (!m_dictViewFrames.TryGetValue(oView, out oFrame))
			{
				IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
				Guid guidEmpty = Guid.Empty;
				Guid guidSlot = oView.GetType().GUID;
				ErrorHandler.ThrowOnFailure(uiShell.CreateToolWindow((uint)__VSCREATETOOLWIN.CTW_fInitNew, 0, new ViewPane(oView),
					ref guidEmpty, ref guidSlot, ref guidEmpty, null, strCaption, null, out oFrame));
				m_dictViewFrames[oView] = oFrame;
			}
			ErrorHandler.ThrowOnFailure(oFrame.Show());
		}

		/// <summary>The nodes selected in the shell (IVsMonitorSelection)</summary>
		private IList<VSITEMSELECTION> GetSelectedNodes()
		{
			// A multiple selection is read through IVsMultiItemSelect, and a single item arrives
			// as a raw hierarchy pointer with its item ID. With nothing selected the list is
			// returned empty.
			IList<VSITEMSELECTION> lstNodes = new List<VSITEMSELECTION>();
			IVsMonitorSelection oMonitor = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));

			IntPtr pHier, pContainer;
			uint nItemId;
			IVsMultiItemSelect oMultiSelect;
			ErrorHandler.ThrowOnFailure(oMonitor.GetCurrentSelection(out pHier, out nItemId, out oMultiSelect, out pContainer));

			if (nItemId == VSConstants.VSITEMID_SELECTION && oMultiSelect != null)
			{
				uint nCount;
				int bSingleHierarchy;
				ErrorHandler.ThrowOnFailure(oMultiSelect.GetSelectionInfo(out nCount, out bSingleHierarchy));
				// The array is sized from the count GetSelectionInfo reports and is filled by one
				// GetSelectedItems call.
				VSITEMSELECTION[] aItems = new VSITEMSELECTION[nCount];
				ErrorHandler.ThrowOnFailure(oMultiSelect.GetSelectedItems(0, nCount, aItems));
				foreach (VSITEMSELECTION vsItem in aItems)
					lstNodes.Add(vsItem);
			}
			else if (pHier != IntPtr.Zero)
			{
				VSITEMSELECTION vsItem;
				// The wrapper holds its own reference, so the raw pointer can still be released
				// below.
				vsItem.pHier = (IVsHierarchy)Marshal.GetObjectForIUnknown(pHier);
				vsItem.itemid = nItemId;
				lstNodes.Add(vsItem);
			}

			// GetCurrentSelection returns referenced pointers, so both are released on every path,
			// including the multiple-selection one.
			if (pHier != IntPtr.Zero)
				Marshal.Release(pHier);
			if (pContainer != IntPtr.Zero)
				Marshal.Release(pContainer);

			return lstNodes;
		}

		#endregion

		#region Members the service calls

		/// <summary>Called by the service when it becomes active or inactive</summary>
		public void OnActiveStateChange()
		{
			// Redraws every glyph, so the nodes reflect the status this provider reports in its
			// new state.
			RefreshAllGlyphs();
		}

		/// <summary>Hands the native UI library its callbacks and starts its idle timer</summary>
		public void SetActive()
		{
			m_oProgressCB = new UISDK.TProgressDelegate(OnProgress);
			m_oEditorCB = new UISDK.TEditorDelegate(OnOpenEditor);
			m_oErrorLogCB = new UISDK.TErrorLogDelegate(OnErrorLog);

			// The user-data pointers are IntPtr.Zero because the callbacks reach this package
			// through the delegates' target object.
			UISDK.PCMUI_SetProgressCB(m_oProgressCB, IntPtr.Zero);
			UISDK.PCMUI_SetEditorCB(m_oEditorCB, IntPtr.Zero);
			UISDK.PCMUI_SetErrorLogCB(m_oErrorLogCB, IntPtr.Zero);

			UISDK.StartIdleTimer();
		}

		private void OnProgress(IntPtr pvUserData, string strMsg, int nProgress, int nProgressMax)
		{
			IVsStatusbar oStatusbar = (IVsStatusbar)GetService(typeof(SVsStatusbar));
			// The bar stays in progress while nProgress is below nProgressMax and is cleared once
			// the maximum is reached. For example, 3 of 10 shows progress, while 10 of 10 passes 0
			// and ends it.
			oStatusbar.Progress(ref m_nProgressCookie, nProgress < nProgressMax ? 1 : 0, strMsg, (uint)nProgress, (uint)nProgressMax);
		}

		private void OnOpenEditor(IntPtr pvUserData, string strPath)
		{
			IVsUIShellOpenDocument oOpenDoc = (IVsUIShellOpenDocument)GetService(typeof(SVsUIShellOpenDocument));
			Guid guidView = VSConstants.LOGVIEWID_Primary;
			IOleServiceProvider oSP;
			IVsUIHierarchy pHier;
			uint nItemId;
			IVsWindowFrame oFrame;
			// Opens the file through the project that owns it, in its primary logical view; the
			// frame is shown only when the open succeeded and returned a frame.
			if (oOpenDoc.OpenDocumentViaProject(strPath, ref guidView, out oSP, out pHier, out nItemId, out oFrame) == VSConstants.S_OK && oFrame != null)
				oFrame.Show();
		}

		private void OnErrorLog(IntPtr pvUserData)
		{
			// The log view shows what the native library logged
			IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
			Guid guidCmdSet = s_guidCmdSet;
			object oIn = null;
			// Posting queues icmdViewLog to run later through Exec, so the log view is opened
			// outside this native callback.
			uiShell.PostExecCommand(ref guidCmdSet, CommandId.icmdViewLog, 0, ref oIn);
		}

		public bool SolutionHasDirtyProps
		{
			get { return m_bSolutionHasDirtyProps; }
			set { m_bSolutionHasDirtyProps = value; }
		}

		public string ProviderName
		{
			get { return Properties.Resources.ProviderName; }
		}

		/// <summary>
		/// Returns false whenever the shell property cannot be read.
		/// </summary>
		public bool InCommandLineMode()
		{
			IVsShell oShell = (IVsShell)GetService(typeof(SVsShell));
			object oValue;
			if (oShell.GetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, out oValue) == VSConstants.S_OK)
				return (bool)oValue;
			return false;
		}

		public string GetSolutionFileName()
		{
			IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
			string strDirectory, strFile, strUserOptions;
			if (solution.GetSolutionInfo(out strDirectory, out strFile, out strUserOptions) == VSConstants.S_OK)
				return strFile;
			return null;
		}

		/// <summary>
		/// The project file is the first SCC file of the project's root node; the result is null
		/// when the root reports no files.
		/// </summary>
		public string GetProjectFileName(IVsSccProject2 pscp2Project)
		{
			IList<string> lstFiles = GetNodeFiles(pscp2Project, VSConstants.VSITEMID_ROOT);
			return lstFiles.Count > 0 ? lstFiles[0] : null;
		}

		/// <summary>The files of a node; the solution node gives the solution file. Never null.</summary>
		public IList<string> GetNodeFiles(IVsHierarchy pHier, uint nItemId)
		{
			return GetNodeFiles(pHier as IVsSccProject2, nItemId);
		}

		/// <summary>
		/// Without IVsSccProject2, only the root item yields a file: the solution file, which is
		/// null when GetSolutionInfo fails. Other items of such hierarchies yield nothing.
		/// </summary>
		public IList<string> GetNodeFiles(IVsSccProject2 pscp2Project, uint nItemId)
		{
			List<string> lstFiles = new List<string>();
			if (pscp2Project == null)
			{
				if (nItemId == VSConstants.VSITEMID_ROOT)
					lstFiles.Add(GetSolutionFileName());
				return lstFiles;
			}

			CALPOLESTR[] aPaths = new CALPOLESTR[1];
			CADWORD[] aFlags = new CADWORD[1];
			// When GetSccFiles fails, the list is returned empty and nothing is freed.
			if (pscp2Project.GetSccFiles(nItemId, aPaths, aFlags) != VSConstants.S_OK)
				return lstFiles;

			// TakeString reads and frees each path. The flags array, when present, holds one
			// 32-bit value per path, read at byte offset i*4: for i = 2 that is offset 8.
			for (int i = 0; i < aPaths[0].cElems; ++i)
			{
				string strPath = TakeString(aPaths[0].pElems, i);
				lstFiles.Add(strPath);

				// A flagged file has special files (hidden files the node carries with it)
				if (aFlags[0].cElems > 0 && Marshal.ReadInt32(aFlags[0].pElems, i * 4) != 0)
				{
					CALPOLESTR[] aSpecial = new CALPOLESTR[1];
					CADWORD[] aSpecialFlags = new CADWORD[1];
					if (pscp2Project.GetSccSpecialFiles(nItemId, strPath, aSpecial, aSpecialFlags) == VSConstants.S_OK)
					{
						for (int j = 0; j < aSpecial[0].cElems; ++j)
							lstFiles.Add(TakeString(aSpecial[0].pElems, j));
						// The special-file arrays are freed only after a successful call; their
						// strings were already freed one by one by TakeString.
						Marshal.FreeCoTaskMem(aSpecial[0].pElems);
						Marshal.FreeCoTaskMem(aSpecialFlags[0].pElems);
					}
				}
			}
			// The outer arrays are freed only after every string in them has been taken, since the
			// caller of GetSccFiles owns this CoTaskMem memory.
			Marshal.FreeCoTaskMem(aPaths[0].pElems);
			Marshal.FreeCoTaskMem(aFlags[0].pElems);

			return lstFiles;
		}

		/// <summary>Reads and frees the n-th string of a CALPOLESTR's array</summary>
		private static string TakeString(IntPtr pElems, int n)
		{
			// Entries are pointer-sized, so the n-th lies at n*IntPtr.Size: 24 bytes for n = 3 in
			// a 64-bit process. The string is copied into managed memory before its block is
			// freed.
			IntPtr pString = Marshal.ReadIntPtr(pElems, n * IntPtr.Size);
			string strValue = Marshal.PtrToStringUni(pString);
			Marshal.FreeCoTaskMem(pString);
			return strValue;
		}

		/// <summary>The files of an item and of all items below it</summary>
		public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project, uint nStartItemId)
		{
			// Depth-first: the item's own files come first, then the subtree of each child in
			// sibling order.
			List<string> lstFiles = new List<string>(GetNodeFiles(pscp2Project, nStartItemId));

			IVsHierarchy pHier = (IVsHierarchy)pscp2Project;
			object oChild;
			// Convert.ToInt64 accepts both types, and unchecked turns -1 into 0xFFFFFFFF, which is
			// VSITEMID_NIL, so the loop ends whichever type the property comes as.
			if (pHier.GetProperty(nStartItemId, (int)__VSHPROPID.VSHPROPID_FirstChild, out oChild) != VSConstants.S_OK)
				return lstFiles;

			// Item ids come as int or uint
			for (uint nChild = unchecked((uint)Convert.ToInt64(oChild)); nChild != VSConstants.VSITEMID_NIL; nChild = unchecked((uint)Convert.ToInt64(oChild)))
			{
				// A failed NextSibling lookup ends the walk, and the files gathered so far are
				// kept.
				lstFiles.AddRange(GetProjectFiles(pscp2Project, nChild));
				if (pHier.GetProperty(nChild, (int)__VSHPROPID.VSHPROPID_NextSibling, out oChild) != VSConstants.S_OK)
					break;
			}

			return lstFiles;
		}

		public bool IsSolutionFolderProject(IVsHierarchy pHier)
		{
			Guid guidType;
			// False for null, for a hierarchy whose type GUID cannot be read, or for any other
			// type.
			return pHier != null
				&& pHier.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_TypeGuid, out guidType) == VSConstants.S_OK
				&& guidType == s_guidSolutionFolderProject;
		}

		/// <summary>Sets the glyphs of the given nodes from the service's glyphs</summary>
		public void RefreshNodesGlyphs(IList<VSITEMSELECTION> lstNodes)
		{
			// Each node takes one of three paths. A root without IVsSccProject2 is set directly; a
			// project root asks the project to query all its glyphs again; any other project item
			// gets the glyph of its first file. Items below the root of hierarchies without
			// IVsSccProject2 are skipped.
			foreach (VSITEMSELECTION vsItem in lstNodes)
			{
				IVsSccProject2 pscp2Project = vsItem.pHier as IVsSccProject2;
				if (vsItem.itemid == VSConstants.VSITEMID_ROOT && pscp2Project == null)
				{
					// The solution node (or a solution folder) is set directly in its hierarchy
					IVsHierarchy pHier = vsItem.pHier != null ? vsItem.pHier : (IVsHierarchy)GetService(typeof(SVsSolution));
					VsStateIcon[] aGlyphs = new VsStateIcon[1];
					// Both kinds of root without IVsSccProject2 get their glyph from the status of
					// the solution file.
					m_oService.GetSccGlyph(1, new string[] { GetSolutionFileName() }, aGlyphs, new uint[1]);
					pHier.SetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_StateIconIndex, aGlyphs[0]);
				}
				else if (vsItem.itemid == VSConstants.VSITEMID_ROOT)
				{
					// The project asks GetSccGlyph again for all its nodes
					pscp2Project.SccGlyphChanged(0, null, null, null);
				}
				else if (pscp2Project != null)
				{
					IList<string> lstFiles = GetNodeFiles(pscp2Project, vsItem.itemid);
					// An item that reports no files keeps its current glyph.
					if (lstFiles.Count > 0)
					{
						VsStateIcon[] aGlyphs = new VsStateIcon[1];
						uint[] aStatus = new uint[1];
						m_oService.GetSccGlyph(1, new string[] { lstFiles[0] }, aGlyphs, aStatus);
						pscp2Project.SccGlyphChanged(1, new uint[] { vsItem.itemid }, aGlyphs, aStatus);
					}
				}
			}
		}

		/// <summary>The solution folders of the solution, as keys</summary>
		public Hashtable GetSolutionFoldersEnum()
		{
			// EPF_MATCHTYPE limits the enumeration to hierarchies of the solution-folder type, and
			// all of them are kept, whether or not they are controllable.
			return GetProjectsEnum((uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE), s_guidSolutionFolderProject, false);
		}

		/// <summary>The loaded projects that can be controlled and the solution's own hierarchy, as keys</summary>
		public Hashtable GetLoadedControllableProjectsEnum()
		{
			// Only IVsSccProject2 hierarchies are kept, and the solution hierarchy is added as one
			// more key, which is why Exec skips it when it looks for uncontrolled projects.
			Hashtable hashProjects = GetProjectsEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, Guid.Empty, true);
			hashProjects[(IVsHierarchy)GetService(typeof(SVsSolution))] = true;
			return hashProjects;
		}

		private Hashtable GetProjectsEnum(uint nFlags, Guid guidType, bool bControllableOnly)
		{
			// Used as a set: each hierarchy is a key mapped to true, so a hierarchy enumerated
			// twice is held once.
			Hashtable hashProjects = new Hashtable();
			IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
			IEnumHierarchies oEnum;
			ErrorHandler.ThrowOnFailure(solution.GetProjectEnum(nFlags, ref guidType, out oEnum));

			IVsHierarchy[] aHier = new IVsHierarchy[1];
			uint nFetched;
			// Hierarchies are fetched one at a time until Next stops returning S_OK or fetches
			// none.
			while (oEnum.Next(1, aHier, out nFetched) == VSConstants.S_OK && nFetched == 1)
			{
				if (!bControllableOnly || aHier[0] is IVsSccProject2)
					hashProjects[aHier[0]] = true;
			}
			return hashProjects;
		}

		/// <summary>Reads the workspace again: the workspace lists, the cache, the glyphs, then the views</summary>
		public void RefreshWorkspace()
		{
			foreach (Connection oConnection in ConnectionFactory.All)
				foreach (Repository oRepos in oConnection.Repositories)
					oRepos.RefreshWorkspaces();
			// This must follow the repository refresh: CloseWorkspace(false) clears the statuses
			// and lets the cache look the workspace up again, and that lookup should see the new
			// lists. The glyph redraw then reads the statuses again.
			m_oService.Cache.CloseWorkspace(false);
			RefreshAllGlyphs();
			RefreshWorkspaceChangesets();
			RefreshWorkspaceExplorer();
		}

		private void RefreshAllGlyphs()
		{
			// Starts with the solution root (no hierarchy) and adds the root of each controllable
			// loaded project. VSITEMSELECTION is a struct, so each Add stores a copy and changing
			// pHier afterwards leaves earlier entries as they were.
			IList<VSITEMSELECTION> lstNodes = new List<VSITEMSELECTION>();
			VSITEMSELECTION vsItem;
			vsItem.itemid = VSConstants.VSITEMID_ROOT;
			vsItem.pHier = null;
			lstNodes.Add(vsItem);
			foreach (IVsHierarchy pHier in GetProjectsEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, Guid.Empty, true).Keys)
			{
				vsItem.pHier = pHier;
				lstNodes.Add(vsItem);
			}
			RefreshNodesGlyphs(lstNodes);
		}

		/// <summary>Refreshes the workspace changesets view when it is open</summary>
		public void RefreshWorkspaceChangesets()
		{
			if (m_oChangesetsTab != null)
				m_oChangesetsTab.RefreshTab();
		}

		/// <summary>Refreshes the workspace explorer view when it is open</summary>
		public void RefreshWorkspaceExplorer()
		{
			if (m_oExplorerTab != null)
				m_oExplorerTab.RefreshTab();
		}

		public void LaunchSubmitWindow(IList<string> lstFiles)
		{
			// Gets the dialog owner window from the shell the same way Exec does before handing
			// the files to Submit.
			IntPtr hWnd;
			((IVsUIShell)GetService(typeof(SVsUIShell))).GetDialogOwnerHwnd(out hWnd);
			m_oService.Submit(hWnd, lstFiles);
		}

		#endregion
	}
}
