/*
 * Stands in for the Visual Studio shell around the source-control package, so the package's
 * behaviour can be driven and printed without the IDE. The constructor builds the shell object and
 * sites the provider, then fetches the provider's service through the service provider the package
 * proffered back. OpenSolution reads a .sln, builds a Project per listed project and fires the
 * solution events to the sink the package advised. Run plays one user action, with a timer
 * clicking whatever modal dialog the package shows meanwhile. Report prints each node's glyph, and
 * every printed line also lands in Lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using MeltaTra.VSSourceControl;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using CALPOLESTR = Microsoft.VisualStudio.OLE.Interop.CALPOLESTR;
using CADWORD = Microsoft.VisualStudio.OLE.Interop.CADWORD;

namespace VsHost
{
	/// <summary>
	/// Plays Visual Studio's part for the package: the shell services it asks for (one Stand that
	/// is the solution, its hierarchy, the document tracker, the UI shell, the selection and the
	/// rest), the solution's projects, and the events and commands of a user's actions. The public
	/// methods named as interface members are what the Stand answers with.
	/// </summary>
	public class Host : IOleServiceProvider, IDisposable
	{
		public SccProvider Provider;
		/// <summary>
		/// The provider's service object, fetched in the constructor; Run and Report call it
		/// directly.
		/// </summary>
		public SccProviderService Service;
		/// <summary>
		/// Every line printed, in order, so a caller can compare a whole run's output.
		/// </summary>
		public List<string> Lines = new List<string>();
		// What the user answers: the button of a dialog, Yes / No / Cancel of a message box
		public string Answer = "Yes";

		/// <summary>
		/// The one object from Stand.Make that exposes every interface in s_aServices: QueryService
		/// hands it out for each known service, and Select and Report also use it as the solution's
		/// hierarchy.
		/// </summary>
		private object m_oShell;
		/// <summary>
		/// Set by ProfferService and cleared by RevokeService; the constructor's QueryService call
		/// needs it set.
		/// </summary>
		private IOleServiceProvider m_oPackageServices;
		/// <summary>
		/// The package's sinks. Events reach the package only through these, so OpenSolution and
		/// Run's document actions need them advised.
		/// </summary>
		private IVsSolutionEvents m_oSolutionEvents;
		private IVsTrackProjectDocumentsEvents2 m_oDocumentEvents;
		/// <summary>
		/// Full path of the open .sln, or null when none is open; GetSolutionInfo and Report treat
		/// null as no solution.
		/// </summary>
		private string m_strSolution;
		private List<Project> m_lstProjects = new List<Project>();
		private List<VSITEMSELECTION> m_lstSelection = new List<VSITEMSELECTION>();
		private List<IVsWindowFrame> m_lstToolWindows = new List<IVsWindowFrame>();
		/// <summary>
		/// A Windows Forms timer ticks on the message loop, so it keeps firing while a modal dialog
		/// pumps messages. It runs only during Run.
		/// </summary>
		private Timer m_oUser = new Timer();

		/// <summary>
		/// The interfaces the shell object must implement. IVsHierarchy and IVsMultiItemSelect have
		/// no service ID below: callers reach them by cast or through GetCurrentSelection.
		/// </summary>
		private static readonly Type[] s_aServices =
		{
			typeof(IVsSolution), typeof(IVsHierarchy), typeof(IVsTrackProjectDocuments2), typeof(IVsUIShell), typeof(IVsShell),
			typeof(IVsRegisterScciProvider), typeof(IVsMonitorSelection), typeof(IVsMultiItemSelect), typeof(IProfferService)
		};
		/// <summary>
		/// The only service IDs QueryService answers; any other ID gets E_NOINTERFACE.
		/// </summary>
		private static readonly Guid[] s_aServiceIds =
		{
			typeof(SVsSolution).GUID, typeof(SVsTrackProjectDocuments).GUID, typeof(SVsUIShell).GUID, typeof(SVsShell).GUID,
			typeof(IVsRegisterScciProvider).GUID, typeof(SVsShellMonitorSelection).GUID, typeof(SProfferService).GUID
		};

		/// <summary>Creates and sites the package and makes it the active provider</summary>
		public Host()
		{
			// This must exist before SetSite, because any service the package queries while being
			// sited is this object.
			m_oShell = Stand.Make(this, s_aServices);
			// Every 100 ms the timer answers each visible modal form.
			m_oUser.Interval = 100;
			m_oUser.Tick += delegate { AnswerDialogs(); };

			Provider = new SccProvider();
			// Siting must make the package call ProfferService; otherwise m_oPackageServices is
			// still null at the next step.
			ErrorHandler.ThrowOnFailure(Provider.SetSite(this));

			Guid guidService = typeof(SccProviderService).GUID;
			Guid guidUnknown = VSConstants.IID_IUnknown;
			IntPtr pUnk;
			// QueryService returns an AddRef'd IUnknown pointer. GetObjectForIUnknown takes its
			// own reference, so the Release balances the one from QueryService.
			ErrorHandler.ThrowOnFailure(m_oPackageServices.QueryService(ref guidService, ref guidUnknown, out pUnk));
			Service = (SccProviderService)Marshal.GetObjectForIUnknown(pUnk);
			Marshal.Release(pUnk);
			Service.SetActive();
		}

		private void Print(string strLine)
		{
			Lines.Add(strLine);
			Console.WriteLine(strLine);
		}

		#region The user's actions

		public void OpenSolution(string strSolution)
		{
			// An absolute path, so string comparisons with the absolute paths Run builds can
			// match.
			m_strSolution = Path.GetFullPath(strSolution);
			string strFolder = Path.GetDirectoryName(m_strSolution);
			foreach (string strLine in File.ReadAllLines(m_strSolution))
			{
				// Matches lines of the form Project("<type guid>") = "<name>", "<relative path>":
				// group 1 is the project type and group 2 the path relative to the solution.
				Match oMatch = Regex.Match(strLine, "^Project\\(\"([^\"]*)\"\\) = \"[^\"]*\", \"([^\"]*)\"");
				string strProject = oMatch.Success ? Path.GetFullPath(Path.Combine(strFolder, oMatch.Groups[2].Value.Replace('\\', '/'))) : null;
				// Lines that are not Project entries, and entries whose file is missing, are
				// skipped without notice.
				if (strProject != null && File.Exists(strProject))
					m_lstProjects.Add(new Project(strProject, new Guid(oMatch.Groups[1].Value), m_strSolution));
			}
			// Each project is announced as opened (fAdded 0) before the solution-open event, the
			// order in which the package sees them in the IDE.
			foreach (Project oProject in m_lstProjects)
				m_oSolutionEvents.OnAfterOpenProject((IVsHierarchy)oProject.Hier, 0);
			m_oSolutionEvents.OnAfterOpenSolution(null, 0);
		}

		public void CloseSolution()
		{
			// The package still sees the projects during the before-close event and none after it.
			m_oSolutionEvents.OnBeforeCloseSolution(null);
			m_lstProjects.Clear();
			m_strSolution = null;
			m_oSolutionEvents.OnAfterCloseSolution(null);
		}

		/// <summary>Sends one action with the given files: a solution or document event, or a command by name</summary>
		public void Run(string strAction, IList<string> lstFiles)
		{
			// Full paths, so the files match the entries of Project.Items, which come from
			// Directory.GetFiles on an absolute folder.
			string[] aFiles = lstFiles.Select(s => Path.GetFullPath(s)).ToArray();
			uint nResult, nInfo;
			m_oUser.Start();
			switch (strAction)
			{
				// Opening happens through OpenSolution or OpenSolutionFile, so this action only
				// runs the timer.
				case "open":
					break;
				case "close":
					CloseSolution();
					break;
				case "edit":
					Service.QueryEditFiles(0, aFiles.Length, aFiles, null, null, out nResult, out nInfo);
					Print(string.Format("edit: {0}, 0x{1:X}", (tagVSQueryEditResult)nResult, nInfo));
					break;
				case "save":
					Service.QuerySaveFiles(0, aFiles.Length, aFiles, null, null, out nResult);
					Print("save: " + (tagVSQuerySaveResult)nResult);
					// The file is written only when the package allows the save, the way an editor
					// would write it.
					if (nResult == (uint)tagVSQuerySaveResult.QSR_SaveOK)
						foreach (string strFile in aFiles)
							File.AppendAllText(strFile, "edited\n");
					break;
				case "addfile":
					foreach (string strFile in aFiles)
					{
						if (!File.Exists(strFile))
							File.WriteAllText(strFile, "");
						// The item is added before the event, so the package can already resolve
						// its item ID.
						ProjectOf(strFile).Items.Add(strFile);
					}
					SendToProjects(aFiles, (nProjects, aProjects, aFirst) => m_oDocumentEvents.OnAfterAddFilesEx(nProjects, aFiles.Length, aProjects, aFirst, aFiles, new VSADDFILEFLAGS[aFiles.Length]));
					break;
				case "remove":
					VSQUERYREMOVEFILERESULTS[] aSummary = new VSQUERYREMOVEFILERESULTS[1];
					// The first file's project stands for all files in the query; only the summary
					// result decides whether they are removed.
					m_oDocumentEvents.OnQueryRemoveFiles((IVsProject)ProjectOf(aFiles[0]).Hier, aFiles.Length, aFiles, null, aSummary, null);
					Print("remove: " + aSummary[0]);
					if (aSummary[0] == VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK)
					{
						foreach (string strFile in aFiles)
							ProjectOf(strFile).Items.Remove(strFile);
						// Items leave their project before the after-remove event, matching what a
						// project has done by then.
						SendToProjects(aFiles, (nProjects, aProjects, aFirst) => m_oDocumentEvents.OnAfterRemoveFiles(nProjects, aFiles.Length, aProjects, aFirst, aFiles, null));
					}
					break;
				case "rename":
					// The project renames the file on disk, then tells the trackers
					Project oProject = ProjectOf(aFiles[0]);
					File.Move(aFiles[0], aFiles[1]);
					// Replacing the entry in place keeps the renamed file's item ID (index + 1)
					// unchanged.
					oProject.Items[oProject.Items.IndexOf(aFiles[0])] = aFiles[1];
					Print("rename: " + ErrorName(m_oDocumentEvents.OnAfterRenameFiles(1, 1, new IVsProject[] { (IVsProject)oProject.Hier }, new int[] { 0 },
						new string[] { aFiles[0] }, new string[] { aFiles[1] }, null)));
					break;
				case "checkin":
					// What the package's explorer view calls for a file the user checks in
					Service.CheckinFile(aFiles[0]);
					break;
				case "deleteold":
					// What the package runs for renamed files left on disk
					Service.DeleteOldSCCFiles(aFiles.ToList());
					break;
				default:
					// Maps an action name to a CommandId field. For example, "xyz" looks up a
					// public static field "icmdxyz", ignoring case.
					FieldInfo oCommand = typeof(CommandId).GetField("icmd" + strAction, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
					if (oCommand == null)
						throw new ArgumentException("No action " + strAction);
					// The package reads the selection through GetCurrentSelection and
					// GetSelectedItems, so it must be set before Exec.
					Select(aFiles);
					Guid guidCmdSet = new Guid(GuidStrings.GuidSCCProviderCmdSet);
					// The field's value is a boxed int, so it is unboxed to int before it is
					// converted to the command ID.
					Print(strAction + ": " + ErrorName(((IOleCommandTarget)Provider).Exec(ref guidCmdSet, (uint)(int)oCommand.GetValue(null), 0, IntPtr.Zero, IntPtr.Zero)));
					break;
			}
			m_oUser.Stop();
		}

		private static string ErrorName(int hr)
		{
			return hr == VSConstants.S_OK ? "S_OK" : string.Format("0x{0:X8}", hr);
		}

		private Project ProjectOf(string strFile)
		{
			// The deepest enclosing project wins: for /s/A/B/x.cs with projects at /s/A and
			// /s/A/B, this picks /s/A/B. First throws if no project folder contains the file.
			return m_lstProjects.Where(p => strFile.StartsWith(p.Folder + "/")).OrderByDescending(p => p.Folder.Length).First();
		}

		/// <summary>Calls a tracker event with the files grouped by project, as Visual Studio gives them</summary>
		private void SendToProjects(string[] aFiles, Func<int, IVsProject[], int[], int> fnEvent)
		{
			List<IVsProject> lstProjects = new List<IVsProject>();
			List<int> lstFirst = new List<int>();
			// Only consecutive runs are grouped. Files in projects P, P, Q, P give projects [P, Q,
			// P] and first indices [0, 2, 3].
			for (int i = 0; i < aFiles.Length; i++)
			{
				IVsProject oProject = (IVsProject)ProjectOf(aFiles[i]).Hier;
				if (i == 0 || oProject != lstProjects[lstProjects.Count - 1])
				{
					lstProjects.Add(oProject);
					lstFirst.Add(i);
				}
			}
			fnEvent(lstProjects.Count, lstProjects.ToArray(), lstFirst.ToArray());
		}

		/// <summary>Selects the files' nodes in the solution explorer; no files selects the solution</summary>
		private void Select(string[] aFiles)
		{
			m_lstSelection.Clear();
			VSITEMSELECTION vsItem;
			// VSITEMSELECTION is a struct, so each Add copies vsItem and reusing the variable is
			// harmless.
			vsItem.pHier = (IVsHierarchy)m_oShell;
			vsItem.itemid = VSConstants.VSITEMID_ROOT;
			// The solution node is selected when no files are given or the solution path is among
			// them.
			if (aFiles.Length == 0 || aFiles.Contains(m_strSolution))
				m_lstSelection.Add(vsItem);
			foreach (string strFile in aFiles.Where(s => s != m_strSolution))
			{
				Project oProject = ProjectOf(strFile);
				vsItem.pHier = (IVsHierarchy)oProject.Hier;
				vsItem.itemid = oProject.ItemId(strFile);
				m_lstSelection.Add(vsItem);
			}
		}

		/// <summary>The user answers the package's modal dialogs</summary>
		private void AnswerDialogs()
		{
			// A snapshot list, because clicking a button or closing a form changes
			// Application.OpenForms mid-loop.
			foreach (Form oForm in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
			{
				List<Control> lstControls = oForm.Controls.Cast<Control>().ToList();
				string strText = string.Join(" ", lstControls.OfType<Label>().Select(l => l.Text));
				string strFiles = string.Join(", ", lstControls.OfType<ListBox>().SelectMany(l => l.Items.Cast<string>()).Select(Path.GetFileName));
				// Labels and list boxes are read from the form's top-level controls, but buttons
				// one level deeper. Only an enabled button whose text equals Answer exactly is
				// clicked; otherwise the form is closed.
				Button oButton = lstControls.SelectMany(c => c.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == Answer && b.Enabled);
				Print(string.Format("dialog: {0} [{1}] -> {2}", strText, strFiles, oButton != null ? oButton.Text : "closed"));
				if (oButton != null)
					oButton.PerformClick();
				else
					oForm.Close();
			}
		}

		/// <summary>Prints each node's glyph and tooltip as the solution explorer shows them</summary>
		public void Report()
		{
			int nAny;
			Service.AnyItemsUnderSourceControl(out nAny);
			// Printed even with no solution open.
			Print("AnyItemsUnderSourceControl: " + nAny);
			if (m_strSolution == null)
				return;
			PrintNode(m_strSolution, (IVsHierarchy)m_oShell, VSConstants.VSITEMID_ROOT);
			foreach (Project oProject in m_lstProjects)
			{
				PrintNode(oProject.File, (IVsHierarchy)oProject.Hier, VSConstants.VSITEMID_ROOT);
				foreach (string strFile in oProject.Items)
					PrintNode(strFile, (IVsHierarchy)oProject.Hier, oProject.ItemId(strFile));
			}
		}

		private void PrintNode(string strFile, IVsHierarchy pHier, uint nItemId)
		{
			VsStateIcon[] aGlyphs = new VsStateIcon[1];
			string strTip;
			Service.GetSccGlyph(1, new string[] { strFile }, aGlyphs, null);
			Service.GetGlyphTipText(pHier, nItemId, out strTip);
			string strName = strFile.Substring(Path.GetDirectoryName(m_strSolution).Length + 1);
			Print(string.Format("{0}: {1}{2}", strName, aGlyphs[0].ToString().Replace("STATEICON_", ""), string.IsNullOrEmpty(strTip) ? "" : " (" + strTip + ")"));
		}

		/// <summary>Closes the package as Visual Studio does when it shuts down</summary>
		public void Dispose()
		{
			// Tool windows are closed first, so their panes close while the package is still open.
			foreach (IVsWindowFrame oFrame in m_lstToolWindows)
				oFrame.CloseFrame(0);
			Provider.Close();
		}

		#endregion

		#region The shell's services (the members the package calls)

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (!s_aServiceIds.Contains(guidService))
				return VSConstants.E_NOINTERFACE;
			// Every known service ID returns the same object, and riid is not checked.
			ppvObject = Marshal.GetIUnknownForObject(m_oShell);
			return VSConstants.S_OK;
		}

		public int ProfferService(ref Guid rguidService, IOleServiceProvider psp, out uint pdwCookie)
		{
			// Only one proffered provider is kept, and the cookie is always 1.
			m_oPackageServices = psp;
			pdwCookie = 1;
			return VSConstants.S_OK;
		}

		public int RevokeService(uint dwCookie)
		{
			m_oPackageServices = null;
			return VSConstants.S_OK;
		}

		public int RegisterSourceControlProvider(Guid guidProviderService)
		{
			Print("registered provider " + guidProviderService.ToString().ToUpperInvariant());
			return VSConstants.S_OK;
		}

		public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
		{
			// Only one sink is kept, so a second Advise replaces the first.
			m_oSolutionEvents = pSink;
			pdwCookie = 1;
			return VSConstants.S_OK;
		}

		public int UnadviseSolutionEvents(uint dwCookie)
		{
			m_oSolutionEvents = null;
			return VSConstants.S_OK;
		}

		public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie)
		{
			m_oDocumentEvents = pEventSink;
			pdwCookie = 1;
			return VSConstants.S_OK;
		}

		public int UnadviseTrackProjectDocumentsEvents(uint dwCookie)
		{
			m_oDocumentEvents = null;
			return VSConstants.S_OK;
		}

		public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
		{
			pbstrSolutionDirectory = m_strSolution != null ? Path.GetDirectoryName(m_strSolution) : null;
			pbstrSolutionFile = m_strSolution;
			pbstrUserOptsFile = null;
			return VSConstants.S_OK;
		}

		public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
		{
			bool bMatchType = (grfEnumFlags & (uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE) != 0;
			Guid guidType = rguidEnumOnlyThisType;
			// Without EPF_MATCHTYPE every project is listed. Each call builds a fresh queue, so
			// enumerators do not share position.
			Queue<IVsHierarchy> oQueue = new Queue<IVsHierarchy>(m_lstProjects.Where(p => !bMatchType || p.Type == guidType).Select(p => (IVsHierarchy)p.Hier));
			ppenum = (IEnumHierarchies)Stand.Make(new HierarchyEnum(oQueue), typeof(IEnumHierarchies));
			return VSConstants.S_OK;
		}

		public int OpenSolutionFile(uint grfOpenOpts, string pszFilename)
		{
			Print("open solution " + pszFilename);
			if (m_strSolution != null)
				CloseSolution();
			OpenSolution(pszFilename);
			return VSConstants.S_OK;
		}

		public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
		{
			return VSConstants.S_OK;
		}

		public int GetProperty(int propid, out object pvar)
		{
			// Only command-line mode is answered, with false. Every other property gets null and
			// E_NOTIMPL.
			pvar = propid == (int)__VSSPROPID.VSSPROPID_IsInCommandLineMode ? (object)false : null;
			return pvar != null ? VSConstants.S_OK : VSConstants.E_NOTIMPL;
		}

		public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID,
			OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
		{
			// Win32 dialog result codes: an OK-only box gives 1 (IDOK). Otherwise Answer "Yes"
			// gives 6 (IDYES), "No" gives 7 (IDNO) and anything else gives 2 (IDCANCEL).
			pnResult = msgbtn == OLEMSGBUTTON.OLEMSGBUTTON_OK ? 1 : Answer == "Yes" ? 6 : Answer == "No" ? 7 : 2;
			Print(string.Format("message: {0}: {1}", pszTitle, pszText));
			return VSConstants.S_OK;
		}

		public int GetDialogOwnerHwnd(out IntPtr phwnd)
		{
			phwnd = IntPtr.Zero;
			return VSConstants.S_OK;
		}

		public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot, ref Guid rguidAutoActivate,
			IOleServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
		{
			Print("tool window: " + pszCaption);
			// The frame is kept so Dispose can close it.
			ppWindowFrame = (IVsWindowFrame)Stand.Make(new ToolWindow((IVsWindowPane)punkTool, pszCaption), typeof(IVsWindowFrame));
			m_lstToolWindows.Add(ppWindowFrame);
			return VSConstants.S_OK;
		}

		public int PostExecCommand(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn)
		{
			return VSConstants.S_OK;
		}

		public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
		{
			ppHier = IntPtr.Zero;
			ppSC = IntPtr.Zero;
			// VSITEMID_SELECTION tells the caller the selection is multiple, to be read through
			// ppMIS. That is the shell object, answering with GetSelectionInfo and
			// GetSelectedItems.
			pitemid = VSConstants.VSITEMID_SELECTION;
			ppMIS = (IVsMultiItemSelect)m_oShell;
			return VSConstants.S_OK;
		}

		public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
		{
			pcItems = (uint)m_lstSelection.Count;
			pfSingleHierarchy = 0;
			return VSConstants.S_OK;
		}

		public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
		{
			// cItems is ignored; rgItemSel must hold at least m_lstSelection.Count entries or
			// CopyTo throws.
			m_lstSelection.CopyTo(rgItemSel);
			return VSConstants.S_OK;
		}

		#endregion
	}

	/// <summary>A project of the solution: its file and the files under its folder</summary>
	public class Project
	{
		public string File;
		public string Folder;
		public Guid Type;
		public List<string> Items;
		public object Hier;

		public Project(string strFile, Guid guidType, string strSolution)
		{
			File = strFile;
			Folder = Path.GetDirectoryName(strFile);
			Type = guidType;
			// Every file under the project's folder, recursively, except the project file and the
			// solution, in ordinal order. Index + 1 is each item's ID.
			Items = Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Where(s => s != strFile && s != strSolution).OrderBy(s => s, StringComparer.Ordinal).ToList();
			Hier = Stand.Make(this, typeof(IVsHierarchy), typeof(IVsSccProject2), typeof(IVsProject), typeof(IVsProject2));
		}

		public uint ItemId(string strFile)
		{
			// With Items [a, b], a is 1 and b is 2. A file not listed gives IndexOf -1, which as a
			// uint wraps to 0 after the + 1.
			return strFile == File ? VSConstants.VSITEMID_ROOT : (uint)Items.IndexOf(strFile) + 1;
		}

		public int GetSccFiles(uint itemid, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
		{
			// Each item reports exactly one file with flags 0, in CoTaskMem blocks as COM counted
			// arrays expect the callee to allocate.
			pCaStringsOut[0].cElems = 1;
			pCaStringsOut[0].pElems = Marshal.AllocCoTaskMem(IntPtr.Size);
			Marshal.WriteIntPtr(pCaStringsOut[0].pElems, Marshal.StringToCoTaskMemUni(itemid == VSConstants.VSITEMID_ROOT ? File : Items[(int)itemid - 1]));
			pCaFlagsOut[0].cElems = 1;
			pCaFlagsOut[0].pElems = Marshal.AllocCoTaskMem(4);
			Marshal.WriteInt32(pCaFlagsOut[0].pElems, 0);
			return VSConstants.S_OK;
		}

		public int SccGlyphChanged(int cAffectedNodes, uint[] rgitemidAffectedNodes, VsStateIcon[] rgsiNewGlyphs, uint[] rgdwNewSccStatus)
		{
			return VSConstants.S_OK;
		}

		public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
		{
			pfFound = pszMkDocument == File || Items.Contains(pszMkDocument) ? 1 : 0;
			// A found file gets its item ID; anything else gets VSITEMID_NIL.
			pitemid = pfFound != 0 ? ItemId(pszMkDocument) : VSConstants.VSITEMID_NIL;
			return VSConstants.S_OK;
		}

		// The project's items hang flat under its root: the root's first child is 1, the next sibling of n is n + 1
		public int GetProperty(uint itemid, int propid, out object pvar)
		{
			// Every propid other than FirstChild is treated as next sibling. With 3 items:
			// FirstChild of ROOT is 1, FirstChild of an item is NIL, the next of 2 is 3 and the
			// next of 3 is 4, which exceeds Count and becomes NIL.
			uint nNext = propid != (int)__VSHPROPID.VSHPROPID_FirstChild ? itemid + 1 : itemid == VSConstants.VSITEMID_ROOT ? 1 : VSConstants.VSITEMID_NIL;
			pvar = nNext <= Items.Count ? (int)nNext : unchecked((int)VSConstants.VSITEMID_NIL);
			return VSConstants.S_OK;
		}

		public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
		{
			// Every item and every property gets the project's type GUID.
			pguid = Type;
			return VSConstants.S_OK;
		}
	}

	/// <summary>A tool window's frame: a window of its own that shows the pane</summary>
	public class ToolWindow
	{
		private IVsWindowPane m_oPane;
		private Form m_oForm = new Form();

		public ToolWindow(IVsWindowPane oPane, string strCaption)
		{
			m_oPane = oPane;
			m_oForm.Text = strCaption;
		}

		/// <summary>The first show makes the pane's window in the frame's</summary>
		public int Show()
		{
			IntPtr hwnd;
			// Reading m_oForm.Handle creates the handle, so the pane's window is made only on the
			// first Show.
			if (!m_oForm.IsHandleCreated)
				m_oPane.CreatePaneWindow(m_oForm.Handle, 0, 0, m_oForm.ClientSize.Width, m_oForm.ClientSize.Height, out hwnd);
			m_oForm.Show();
			return VSConstants.S_OK;
		}

		public int CloseFrame(uint grfSaveOptions)
		{
			// The pane closes before its host form goes away.
			m_oPane.ClosePane();
			m_oForm.Close();
			return VSConstants.S_OK;
		}
	}

	/// <summary>IEnumHierarchies over the solution's projects</summary>
	public class HierarchyEnum
	{
		private Queue<IVsHierarchy> m_oQueue;

		public HierarchyEnum(Queue<IVsHierarchy> oQueue)
		{
			m_oQueue = oQueue;
		}

		public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
		{
			pceltFetched = 0;
			// Fetches up to celt hierarchies. With 2 left and celt 3, it fetches 2 and returns
			// S_FALSE; later calls fetch 0.
			for (; pceltFetched < celt && m_oQueue.Count > 0; pceltFetched++)
				rgelt[pceltFetched] = m_oQueue.Dequeue();
			return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
		}
	}
}
