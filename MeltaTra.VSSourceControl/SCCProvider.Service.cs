using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using MeltaTra.UI;
using MeltaTra.Client;
using CultureInfo = System.Globalization.CultureInfo;

namespace MeltaTra.VSSourceControl
{
	// The GUID associated with the MeltaTra Provider Service object.
	[Guid("9395C7AF-433E-40ca-95EC-B156E33EC845")]
	public class SccProviderService : IVsSccProvider, IVsSccManager2, IVsSccManagerTooltip, IVsSolutionEvents2,
        IVsSolutionEvents, IVsQueryEditQuerySave2, IVsTrackProjectDocumentsEvents2, IDisposable
	{
		private bool		m_Active; // Service is active

		// Source control package object
		private SccProvider	m_sccProvider;

		// The solution events cookie (for details see: http://msdn.microsoft.com/en-us/library/envdte.solutionevents.aspx)
		private uint		m_vsSolutionEventsCookie;
		// The track project documents events cookie
		private uint		m_tpdTrackProjectDocumentsCookie;

		// String that keeps track of solution location
		private string		m_solutionLocation;

		public	MeltaTraCache		m_oCache;

        public MeltaTraCache Cache
        {
            get { return m_oCache; }
        }

		/// <summary>
		/// This starts as an empty string because OnAfterOpenSolution reads Length on it, and null
		/// would throw there.
		/// </summary>
		private string		m_loadingControlledSolutionLocation = "";
		#region class implementation

		// Provider Service constructor
		public SccProviderService(SccProvider sccProvider)
		{			
			// Set the SCC provider
			m_sccProvider = sccProvider;

			// Both subscriptions store cookies that Dispose uses to unsubscribe, and a zero cookie
			// means not subscribed.
			IVsSolution solution = (IVsSolution)m_sccProvider.GetService(typeof(SVsSolution));
			solution.AdviseSolutionEvents(this, out m_vsSolutionEventsCookie);

			IVsTrackProjectDocuments2 iTPD2 = (IVsTrackProjectDocuments2)m_sccProvider.GetService(typeof(SVsTrackProjectDocuments));
			iTPD2.AdviseTrackProjectDocumentsEvents(this, out m_tpdTrackProjectDocumentsCookie);

			m_oCache = new MeltaTraCache( sccProvider);
		}

        ~SccProviderService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // Only Dispose closes the workspace and unadvises; the finalizer thread touches no
            // managed object or host service.
            if (!bDisposing)
                return;

            Cache.CloseWorkspace(true);

            if (m_vsSolutionEventsCookie != 0)
            {
                IVsSolution solution = (IVsSolution)m_sccProvider.GetService(typeof(SVsSolution));
                solution.UnadviseSolutionEvents(m_vsSolutionEventsCookie);
                // The cookie is zeroed after unsubscribing, so a second Dispose does not
                // unsubscribe again.
                m_vsSolutionEventsCookie = 0;
            }

            if (m_tpdTrackProjectDocumentsCookie != 0)
            {
                IVsTrackProjectDocuments2 iTPD2 = (IVsTrackProjectDocuments2)m_sccProvider.GetService(typeof(SVsTrackProjectDocuments));
                iTPD2.UnadviseTrackProjectDocumentsEvents(m_tpdTrackProjectDocumentsCookie);
                m_tpdTrackProjectDocumentsCookie = 0;
            }
        }

		// Called by Visual Studio when the ToolsOptions Dialog is closed through the OK button
		public int	SetActive()
		{
            if (TraceEnabled)
            {
                TraceMessage(string.Format(CultureInfo.CurrentUICulture, "MeltaTra Provider set active"));
            }

			// m_Active is set before the package is notified, so the package sees the new state
			// during OnActiveStateChange.
			m_Active = true;
            
			m_sccProvider.OnActiveStateChange();

			// The UI SDK and its active repositories are set up before the package is told the
			// provider is active.
			UISDK.EnsureInitialised();
			UISDK.InitialiseActiveRepos();
            m_sccProvider.SetActive(); // inform the package about the new state of this provider
			return VSConstants.S_OK;
		}

		// Called by Visual Studio when the user click the ToolsOptions->Cancel buttons
		public int	SetInactive()
		{
			// Called when active source control plug-in changes.
			// This would be a good place to free up any source-control plug-in resources.
			// It is an opportunity to save the state of the plug-in.
            if (TraceEnabled)
            {
                TraceMessage(string.Format(CultureInfo.CurrentUICulture, "MeltaTra Provider set inactive"));
            }

			// The workspace is closed with false before the provider is marked inactive.
			Cache.CloseWorkspace( false);

			m_Active = false;
			m_sccProvider.OnActiveStateChange();

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Only called if IsInstalled returns 1
		/// This method has been deprecated and will no longer be called by the caller, which is
		/// the shell solution explorer.
		/// </summary>
		/// <param name="pfResult"></param>
		/// <returns></returns>
		public int AnyItemsUnderSourceControl(out int pfResult)
		{
            
			// An inactive provider always reports no controlled items. An active one reports 1
			// only when the cache holds a workspace.
			if (!m_Active)
			{
				pfResult = 0;
			}
			else
			{
                Workspace poWS = Cache.Workspace;

                pfResult = (poWS != null)
                                ? 1
                                : 0;
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Open a 'Projects' and 'Existing Web Site'  dialogue box
		/// to browse and open a version controlled project
		/// Called when:
		/// File\Open Project..
		///	File\Source Control\Change Source Control
		///	File\Source Control\Open Source Control
		/// Open PV project
		/// Select from a list of projects
		/// You pass in the pbstrDirectory to select from a list of projects and pass back the project to open
		/// </summary>
		/// <param name="pbstrDirectory">The database to browse</param>
		/// <param name="pfOK"> 1 - Open Now, 0 Cancel</param>
		/// <returns></returns>
		public int		BrowseForProject( out string pbstrDirectory, out Int32 pfOK)
		{
			// Both outputs are set before E_NOTIMPL, because out parameters must be assigned on
			// every path.
			pbstrDirectory = null;

			pfOK = 0;
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		// It is a notification that it has been cancelled
		// Called after the user has cancelled 'Add New Project' source control dialog
		//(after BrowseForProject has been called).
		/// </summary>
		/// <returns></returns>
		public int		CancelAfterBrowseForProject()
		{
			return VSConstants.E_NOTIMPL;
		}

		/// <summary>
		/// Called at startup to determine if source control package is present
		/// </summary>
		/// <param name="pbInstalled"></param>
		/// <returns></returns>
        public int      IsInstalled(out int pbInstalled)
		{
			// Is source control available and installed? 
			// Called to check if the source control package has been installed. 
			// It decides to hook up the source control plug-in. 
			// The return value must be 1 if the plug-in is installed, 0 if it is not.
		
			pbInstalled = 1; //1 installed, 0 means do not load source control
			
			return VSConstants.S_OK;
		}
		
		/// <summary>
		/// Inquiry function to when it requires special glyphs or status text
		/// </summary>
		/// <param name="cFiles"></param>
		/// <param name="rgpszFullPaths"></param>
		/// <param name="rgsiGlyphs"></param>
		/// <param name="rgdwSccStatus"></param>
		/// <returns></returns>
		public int		GetSccGlyph([In] int cFiles,
									 [In] string[] rgpszFullPaths, 
									 [Out] VsStateIcon[] rgsiGlyphs, 
									 [Out] uint[] rgdwSccStatus)
		{
			try
			{
				// GetFileStatus fills statusBits on every call, so the value never carries over
				// from the previous file.
				UInt32	statusBits = 0;

				for(int i = 0; i < cFiles; ++i)
				{
                    SourceControlStatus fileStat = Cache.GetFileStatus( rgpszFullPaths[i], out statusBits);
					if( SourceControlStatus.scsNoWorkspace == fileStat
					 || SourceControlStatus.scsUncontrolled == fileStat)
					{
						// Files outside a workspace or not controlled get no source control glyph
						rgsiGlyphs[i] = VsStateIcon.STATEICON_BLANK;

						// rgdwSccStatus may be null, while rgsiGlyphs must hold at least cFiles
						// entries.
						if (rgdwSccStatus != null)
							rgdwSccStatus[i] = (uint)__SccStatus.SCC_STATUS_NOTCONTROLLED;
					}
					else
					{
                        // The glyph depends only on the bits: being changed gives a checked-out
                        // glyph, made exclusive when locked by me is also set. Otherwise locked by
                        // others gives the exclusive-by-other glyph, and anything else shows
                        // checked in.
                        if( 0 != (statusBits & (uint)SDK.TPCMFileStates.pcmFileBeingChanged))
						{
							if( 0 != (statusBits & (uint)SDK.TPCMFileStates.pcmFileLockedByMe))
								rgsiGlyphs[i] = VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVE;
							else
								rgsiGlyphs[i] = VsStateIcon.STATEICON_CHECKEDOUT;
						}
                        else if (0 != (statusBits & (uint)SDK.TPCMFileStates.pcmFileLockedByOthers))
							rgsiGlyphs[i] = VsStateIcon.STATEICON_CHECKEDOUTEXCLUSIVEOTHER;
						else
							rgsiGlyphs[i] = VsStateIcon.STATEICON_CHECKEDIN;

						if (rgdwSccStatus != null)
							rgdwSccStatus[i] = (uint)__SccStatus.SCC_STATUS_CONTROLLED;
					}
				}
			}
			catch (Exception)
			{
				// Any exception blanks all cFiles entries, including ones already filled, and the
				// call still reports S_OK.
				for(int i = 0; i < cFiles; ++i) 
				{
					rgsiGlyphs[i] = VsStateIcon.STATEICON_BLANK;
					if (rgdwSccStatus != null) 
                        rgdwSccStatus[i] = (uint)__SccStatus.SCC_STATUS_NOTCONTROLLED;
				} 
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Called by solution explore to determine which glyph to use for a given 'docData' status
		/// </summary>
		/// <param name="dwSccStatus"></param>
		/// <param name="psiGlyph"></param>
		/// <returns></returns>
        public int GetSccGlyphFromStatus([In] UInt32 dwSccStatus, [Out] VsStateIcon[] psiGlyph)
		{

			// Only the exact status values match a case, so a value with extra bits combined falls
			// through to the blank glyph.
			switch(dwSccStatus)
			{
			case (uint)__SccStatus.SCC_STATUS_CHECKEDOUT:
				psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
				break;
			case (uint)__SccStatus.SCC_STATUS_CONTROLLED: 
				psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
				break;
			default:
				psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
				break;
			}
			
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Called by shell (solution explorer) to add a project to source control
		///	Right click on Solution\Add Solution to source Control
		///	Right click on Project\Add Project to source control..
		/// </summary>
		/// <param name="pscp2Project"></param>
		/// <param name="pszSccProjectName"></param>
		/// <param name="pszSccAuxPath"></param>
		/// <param name="pszSccLocalPath"></param>
		/// <param name="pszProvider"></param>
		/// <returns></returns>
		public int		RegisterSccProject([In]  IVsSccProject2		pscp2Project, 
											[In]  string			pszSccProjectName, 
											[In]  string			pszSccAuxPath,  
											[In]  string			pszSccLocalPath, 
											[In]  string			pszProvider)
		{
			// This accepts every registration without doing anything, including the call with a
			// null project from OnAfterOpenSolution.
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Called by solution explore to remove a project from source control
		///Right Click On Project\Remove from source control
		/// </summary>
		/// <param name="pscp2Project"></param>
		/// <returns></returns>
		public int		UnregisterSccProject([In]  IVsSccProject2		pscp2Project)
		{
			if ( pscp2Project == null )
			{
                if (TraceEnabled)
                {
                    TraceMessage(string.Format(CultureInfo.CurrentUICulture, "Solution {0} is unregistering with source control.", m_sccProvider.GetSolutionFileName()));
                }

                IVsHierarchy pHier = (IVsHierarchy)m_sccProvider.GetService(typeof(SVsSolution));
            }
			else
			{
                TraceMessage(string.Format(CultureInfo.CurrentUICulture, "Project {0} is unregistering with source control.", m_sccProvider.GetProjectFileName(pscp2Project)));
                
                IVsHierarchy pHier = (IVsHierarchy)pscp2Project;
			}

			return VSConstants.S_OK;
		}


		/// <summary>
		/// Get tip text for source control commands 
		///	Right click on Project\SourceControl=>Show Tip, This will display the state in   a tool tip windows next to the icon
		///	Toggle icons for: Checkin, Checkout, Not Controlled, Out of sysnc
		/// Invoked by the plus icons and also by context menu on project item project files
		/// </summary>
		/// <param name="phierHierarchy"></param>
		/// <param name="itemidNode"></param>
		/// <param name="pbstrTooltipText"></param>
		/// <returns></returns>
		public int GetGlyphTipText([In] IVsHierarchy phierHierarchy, [In] UInt32 itemidNode, out string pbstrTooltipText)
		{
			pbstrTooltipText = "";

			IList<string>	lstrFile = m_sccProvider.GetNodeFiles(phierHierarchy, itemidNode);
			if (lstrFile.Count == 0)
				return VSConstants.S_OK;

			// Only the first file of the node decides the tip. For any other status, the
			// pending-add text appears only when a controlled project contains the file; otherwise
			// the tip stays empty.
			switch( Cache.GetFileStatus(lstrFile[ 0]))
			{
				case SourceControlStatus.scsCheckedIn:
					pbstrTooltipText = Properties.Resources.ResourceManager.GetString( "Status_CheckedIn");
					break;
				case SourceControlStatus.scsCheckedOut:
					pbstrTooltipText = Properties.Resources.ResourceManager.GetString( "Status_CheckedOut");
					break;
				default:
					if( GetControlledProjectsContainingFile( lstrFile[0]).Count > 0)
						pbstrTooltipText = Properties.Resources.ResourceManager.GetString( "Status_PendingAdd");
					break;
			}

			return VSConstants.S_OK;
		}


		#endregion
		#region IVsSolutionEvents

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnAfterCloseSolution(object pUnkReserved)
		{
			// State is reset before the cache closes, so nothing refers to the closed solution's
			// location afterwards.
			m_sccProvider.SolutionHasDirtyProps = false;
			m_loadingControlledSolutionLocation = String.Empty;
			m_solutionLocation = String.Empty;

			Cache.CloseSolution();

			ConnectionFactory.Refresh();
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
		{
			// Handle solution folder
			if(m_sccProvider.IsSolutionFolderProject(pHierarchy) && fAdded == 1)
			{
				// Set glyphs on solution folder
				IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
				VSITEMSELECTION vsItem;
				vsItem.itemid = VSConstants.VSITEMID_ROOT;
				vsItem.pHier = pHierarchy;
				nodes.Add(vsItem);
				m_sccProvider.RefreshNodesGlyphs(nodes);
			}
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
		{
            // The cache loads for every opened solution, controlled or not, before the pending
            // location is checked.
            Cache.LoadSolution(m_sccProvider.GetSolutionFileName());

			// If the user has opened a controlled package this we need to register it with source control
			if (m_loadingControlledSolutionLocation.Length > 0)
			{
				IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();

				// Register solution with source control
				RegisterSccProject(null, m_loadingControlledSolutionLocation, "", "", m_sccProvider.ProviderName);
                // VSITEMSELECTION is a struct, so each Add stores a copy and vsItem can be reused.
                // A null pHier with VSITEMID_ROOT stands for the solution node itself.
                VSITEMSELECTION vsItem;
                
                vsItem.itemid = VSConstants.VSITEMID_ROOT;
				vsItem.pHier = null;
				nodes.Add(vsItem);

				// Add the solution folders to the nodes list
				Hashtable solutionFolders = m_sccProvider.GetSolutionFoldersEnum();
				foreach(IVsHierarchy solutionHierarchy in solutionFolders.Keys)
				{
                    vsItem.itemid = VSConstants.VSITEMID_ROOT;
					vsItem.pHier = solutionHierarchy;
					nodes.Add(vsItem);
				}

				// We refresh the glyphs of the solution node and all its child project and solution folders nodes
				m_sccProvider.RefreshNodesGlyphs(nodes);
			}

			// The pending location is moved into m_solutionLocation and then cleared, so a later
			// open does not register again. A solution that is not controlled leaves both empty.
			m_solutionLocation = m_loadingControlledSolutionLocation;
			m_loadingControlledSolutionLocation = "";

			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnBeforeCloseSolution(object pUnkReserved)
		{						
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
		{							
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnAfterMergeSolution(object pUnkReserved)
		{
			// A merged solution must not be registered as a freshly opened controlled one, so the
			// pending location is dropped.
			m_loadingControlledSolutionLocation = "";

			return VSConstants.S_OK;
		}

		#endregion

		#region IVsQueryEditQuerySave Members

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int BeginQuerySaveBatch()
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int DeclareReloadableFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int DeclareUnreloadableFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int EndQuerySaveBatch()
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int IsReloadable(string pszMkDocument, out int pbResult)
		{
			// Every document is reported as reloadable.
			pbResult = 1;

			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int OnAfterSaveUnreloadableFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
		{
			return VSConstants.S_OK;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int QueryEditFiles(uint rgfQueryEdit, int cFiles, string[] rgpszMkDocuments, uint[] rgrgf, VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo, out uint pfEditVerdict, out uint prgfMoreInfo)
		{
			// Zero in both outputs lets the edit go ahead. Later steps only OR bits in, except the
			// dialog branch, which assigns zero outright. In command-line mode the method returns
			// here, so edits are never blocked there.
			pfEditVerdict = 0;
			prgfMoreInfo = 0;

			// Do not show dialogs if we are being invoked from the command line
			if (m_sccProvider.InCommandLineMode())
				return VSConstants.S_OK;

			try
			{
				List<string> checkedInFiles = new List<string>();
				List<string> readonlyFiles = new List<string>();
				List<string> uncontrolledFiles = new List<string>();

                bool bError = false;

				// Files that do not exist, or exist without the read-only attribute, never reach
				// any list and add no bits, so a writable file is editable without a prompt
				// whatever its status. Only read-only files are sorted into checkedInFiles,
				// readonlyFiles or uncontrolledFiles.
				for (int n = 0; n < cFiles; ++n)
				{
                    SourceControlStatus fileStat = Cache.GetFileStatus( rgpszMkDocuments[n]);

					// if the file exists
                    bool isfile = System.IO.File.Exists(rgpszMkDocuments[n]);
                    bool readonlyset = false;
                    if (isfile)
                    {
                        // does it have readonly set
                        readonlyset = (System.IO.File.GetAttributes(rgpszMkDocuments[n]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
                    }

                    if (isfile)
                    {
                        if (readonlyset)
                        {
                            switch( fileStat)
                            {
                                case SourceControlStatus.scsCheckedIn:
                                    // if we are only querying, then we can stop querying
                                    if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_ReportOnly) != 0)
                                    {
                                        pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;
                                        prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);
                                    }
                                    else
                                    {
                                        checkedInFiles.Add(rgpszMkDocuments[n]);
                                    }
                                    break;

                                case SourceControlStatus.scsCheckedOut:
                                    // if we are only querying, then we can stop querying
                                    if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_ReportOnly) != 0)
                                    {
                                        pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;
                                        prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);
                                    }
                                    else
                                    {
                                        // A file the cache calls checked out but that is still
                                        // read-only on disk is asked about again through the
                                        // workspace (the SDK's status query takes the handle of
                                        // the file's folder, not of the workspace). Only when the
                                        // workspace holds it and its status says being changed
                                        // does it go down the checkout path; a missing workspace
                                        // or file sends it to the read-only list for the dialog
                                        // instead.
                                        bool bCanCheckout = false;
                                        if( Cache.Workspace != null)
                                        {
                                            Workspace poWS = Cache.Workspace;
                                            WSFile oFile = poWS.File(rgpszMkDocuments[n]);
                                            if (oFile != null &&
                                                 0 != (oFile.StatusFlags & (uint)SDK.TPCMFileStates.pcmFileBeingChanged))
                                            {
                                                bCanCheckout = true;
                                            }
                                        }

                                        if (bCanCheckout)
                                            checkedInFiles.Add(rgpszMkDocuments[n]);
                                        else
                                            readonlyFiles.Add(rgpszMkDocuments[n]);
                                    }
                                    break;

                                case SourceControlStatus.scsNoWorkspace:
                                case SourceControlStatus.scsUncontrolled:
                                    // but if we are only querying, then we can allow editing
                                    if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_ReportOnly) != 0)
                                    {
                                        pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;
                                        prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_EditNotPossible | tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc);
                                    }
                                    else
                                    {
                                        // otherwise ask the user first
                                        uncontrolledFiles.Add(rgpszMkDocuments[n]);
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
				}

				// ask the user about uncontrolled and read-only files
				if (uncontrolledFiles.Count + readonlyFiles.Count > 0)
				{
                    // bAllControlled turns false as soon as one listed file is really
                    // scsUncontrolled. Files listed because they are scsNoWorkspace keep it true.
                    // Without a workspace the dialog always receives false.
                    bool bAllControlled = true;
                    foreach( string sFile in uncontrolledFiles)
                    {
                        if( Cache.GetFileStatus(sFile) == SourceControlStatus.scsUncontrolled)
                        {
                            bAllControlled = false;
                            break;
                        }
                    }

					DlgQueryEditReadOnlyFile dlg = new DlgQueryEditReadOnlyFile(uncontrolledFiles, readonlyFiles, (!Cache.HasWorkspace)
                                                                                                                ? false
                                                                                                                : bAllControlled);

					// In silent mode no dialog is shown and answer 2 is taken, so read-only
					// flags are cleared without asking.
					if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_SilentMode) != 0)
						dlg.Answer = 2;
					else
						dlg.ShowDialog();

					bool bEditSetByGUI = false;
					if (dlg.Answer == 1) // Add to source control
					{
						// Add the files into source control
						if (AddFiles(uncontrolledFiles))
						{
							pfEditVerdict |= 0;               // unset failure bit
							prgfMoreInfo |= (uint)tagVSQueryEditResultFlags.QER_MaybeCheckedout;
						}
						else
						{
							pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK; // also set failure bit in case adding the file to source control failed
							prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);

							bError = true;
						}

						bEditSetByGUI = true;
					}

					// Answer 1 with read-only files present also clears their read-only flag after
					// the add. bError keeps any failure from AddFiles above, so its failure bit stays
					// and the checkout step below is still skipped.
					if (dlg.Answer == 2 || (dlg.Answer == 1 && readonlyFiles.Count > 0))
					{
						if (dlg.Answer == 2)
						{
							// Clear read-only flag of uncontrolled files
							foreach (string strFile in  uncontrolledFiles)
								System.IO.File.SetAttributes(strFile, System.IO.FileAttributes.Normal);
						}

						// Clear read-only flag of read only files
						foreach (string strFile in readonlyFiles)
							System.IO.File.SetAttributes(strFile, System.IO.FileAttributes.Normal);

						if (!bError)
							pfEditVerdict = 0;                // unset failure bit
						bEditSetByGUI = true;
					}

					// Any answer other than 1 or 2, such as closing the dialog, denies the edit.
					if (!bEditSetByGUI)
					{
						pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;               // also set failure bit in case edit was not set
						prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);

						bError = true;
					}
				}

				// Are files to set EDIT on?
                if (!bError && checkedInFiles.Count > 0)
                {
					// In silent mode check out without asking
					bool bCheckout = false;
					if ((rgfQueryEdit & (uint)tagVSQueryEditFlags.QEF_SilentMode) != 0)
                    {
						bCheckout = true;     
					}
					else
					{
						// Check HKEY_CURRENT_USER\Software\MeltaTra Client\Options registry value 'SilentEditCheckedIn'
						bCheckout = ShouldCheckoutCheckedInFilesForEdit(checkedInFiles);
					}

					if (bCheckout)
                    {
						if( CheckoutFiles( checkedInFiles, true))
						{
							pfEditVerdict |= 0;               // unset failure bit
							prgfMoreInfo |= (uint)tagVSQueryEditResultFlags.QER_MaybeCheckedout;
						}
						else // Checkout failed
						{
							pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;               // also set failure bit in case checkout failed
							prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);
							bError = true;
						}
					}
					else // check out was declined
					{
						pfEditVerdict |= (uint)tagVSQueryEditResult.QER_EditNotOK;               // also set failure bit in case checkout was declined
						prgfMoreInfo |= (uint)(tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed | tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);
					}
				}
			}
			catch (Exception e)
			{
				// Both outputs are assigned here, not ORed, so bits set before the exception are
				// dropped.
				ReportException(e, "In QueryEditFiles");
				pfEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK; // Deny edit if something unexpected went wrong
				prgfMoreInfo = (uint)tagVSQueryEditResultFlags.QER_EditNotPossible;
			}

			return VSConstants.S_OK;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		public int QuerySaveFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQSResult)
		{
			// The single-file form passes rgf both as the batch flags and as the only per-file
			// flag.
			string[] rgpszMkDocuments = new string[1];
			uint[] rgrgf = new uint[1];
			rgpszMkDocuments[0] = pszMkDocument;
			rgrgf[0] = rgf;
			return QuerySaveFiles(rgf, 1, rgpszMkDocuments, rgrgf, pFileInfo, out pdwQSResult);
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
        public int QuerySaveFiles([In] uint rgfQuerySave,
			[In] int cFiles,
			[In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.LPCOLESTR")] string[] rgpszMkDocuments,
			[In] uint[] rgrgf,
			[In] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
			[Out] out uint pdwQSResult)
		{
			// Zero lets the save go ahead. In command-line mode the silent flag is forced on, so
			// checked-in files are checked out without a dialog.
			pdwQSResult = 0;

			// Do not show dialogs if we are being invoked from the command line
			if (m_sccProvider.InCommandLineMode())
				rgfQuerySave |= (uint)tagVSQuerySaveFlags.QSF_SilentMode;

			try
			{
				List<string> checkedInFiles = new List<string>();
				// Checked-in files skip the read-only clearing through continue and wait for the
				// checkout decision below. Files that do not exist are ignored.
				for (int n = 0; n < cFiles; ++n)
				{
					// if the file exists
                    if ( System.IO.File.Exists( rgpszMkDocuments[ n]))
					{
                        switch( Cache.GetFileStatus( rgpszMkDocuments[ n]))
						{
                            case SourceControlStatus.scsCheckedIn:
                                checkedInFiles.Add(rgpszMkDocuments[n]);
                                continue;

                            default:
                                break;
                        }

                        if( ( System.IO.File.GetAttributes( rgpszMkDocuments[ n]) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                            // readonly off since since under source control checkout
                            System.IO.File.SetAttributes(rgpszMkDocuments[n], System.IO.FileAttributes.Normal);

                        pdwQSResult = 0;
					}
				}

				// Are there any checked in files?
				if (checkedInFiles.Count > 0)
				{
                    int iAnswer = 4;
					if ((rgfQuerySave & (uint)(tagVSQuerySaveFlags.QSF_SilentMode)) != 0)
					{
						iAnswer = 1;
					}
					else
					{
						iAnswer = ShouldCheckoutReadonlyFilesForSave(checkedInFiles);
					}

					// Dialog answers map as follows: 1 checks out and then saves (QSR_SaveOK; a
					// failed checkout gives QSR_NoSave_Cancel), 3 cancels (QSR_NoSave_Cancel), 2
					// saves without checkout, under another name since the file stays read-only
					// (QSR_ForceSaveAs), and anything else, including the default 4, gives
					// QSR_NoSave_Cancel.
					switch (iAnswer)
					{
						case 1: // DCF_AUTOCHECKOUT					0x00000001
							pdwQSResult = CheckoutFiles(checkedInFiles, true) ? (uint)tagVSQuerySaveResult.QSR_SaveOK : (uint)tagVSQuerySaveResult.QSR_NoSave_Cancel;
							break;
						case 3: // User is cancelling Save
							pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Cancel;
							break;
						case 2: // User has said to ignore and just save
							pdwQSResult = (uint)tagVSQuerySaveResult.QSR_ForceSaveAs;
							break;
						default: // DCF_NONE								0x00000004
							pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Cancel;
							break;
					}
				}
			}
			catch (Exception e)
			{
				ReportException(e, "In QuerySaveFiles");

				pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Cancel;
			}

			return VSConstants.S_OK;
		}

		#endregion

		#region IVsTrackProjectDocumentsEvents2 Members

		///////////////////////////////////////////////////////////////////////////////
		/// <summary> This function is called before the specified files are added to a project.</summary>
        public int OnQueryAddFiles( IVsProject pProject,
									int cFiles,
									string[] rgpszMkDocuments,
									VSQUERYADDFILEFLAGS[] rgFlags,
									VSQUERYADDFILERESULTS[] pSummaryResult,
									VSQUERYADDFILERESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary> This function is called after the caller adds the specified files to the project.
		/// Users can be prompted to add files to MeltaTra </summary>
        public int OnAfterAddFilesEx(int cProjects,
									int cFiles,
									IVsProject[] rgpProjects,
									int[] rgFirstIndices,
									string[] rgpszMkDocuments,
									VSADDFILEFLAGS[] rgFlags)
		{
			// Determine silent option from the registry
			int answer = 0; 
			// SilentAddFiles decides everything below: 0 asks, 1 adds without asking, and 2 or
			// more skips both the add and the glyph refresh. A missing key asks.
			RegistryKey poKey = Registry.CurrentUser;
			poKey = poKey.OpenSubKey("Software\\MeltaTra Client\\Options");
			if (poKey != null)
			{
				answer = (int)poKey.GetValue("SilentAddFiles", 0);
				poKey.Close();
			}

			// Ask the user to add the uncontrolled files (if any)
			if (answer < 2)
			{
                try
				{                    
					List<string> added = new List<string>();
					// Only files the cache reports as scsUncontrolled are offered. Files with no
					// workspace or already controlled are left alone.
					for( int i = 0; i < cFiles; ++i)
					{
                        SourceControlStatus fileStatus = Cache.GetFileStatus( rgpszMkDocuments[ i]);
						if( fileStatus == SourceControlStatus.scsUncontrolled)
							added.Add(rgpszMkDocuments[ i]);
					}

					if (added.Count > 0)
					{
						DlgQueryAddFile dlg = new DlgQueryAddFile(added);
						if (answer == 1)
							dlg.Answer = 1;
						else
							dlg.ShowDialog();

						if (dlg.Answer == 1) // Add to source control
						{
							// Add the files into source control
							AddFiles(added);
						}
					}
				}
				catch (Exception e)
				{
                    ReportException( e, "In AfterAddFilesEx");
				}

				// Refresh all added files
				for (int i = 0; i < cProjects; i++)
				{
					int nFrom = rgFirstIndices[i];
					int nTo = cFiles;
					if (i < cProjects - 1)
						nTo = rgFirstIndices[i + 1];
					for (int j = nFrom; j < nTo; j++)
						RefreshFileStatus(rgpszMkDocuments[j]);
				}
			}

			return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called before the user adds a directory to a project.</summary>
        public int OnQueryAddDirectories(IVsProject pProject,
										int cDirectories,
										string[] rgpszMkDocuments,
										VSQUERYADDDIRECTORYFLAGS[] rgFlags,
										VSQUERYADDDIRECTORYRESULTS[] pSummaryResult,
										VSQUERYADDDIRECTORYRESULTS[] rgResults)
		{
			return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after the user adds a directory to a project.</summary>
        public int OnAfterAddDirectoriesEx(int cProjects,
											int cDirectories,
											IVsProject[] rgpProjects,
											int[] rgFirstIndices,
											string[] rgpszMkDocuments,
											VSADDDIRECTORYFLAGS[] rgFlags)
		{
			return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called before the user removes files from a project.</summary>
        public int OnQueryRemoveFiles(IVsProject pProject,
										int cFiles,
										string[] rgpszMkDocuments,
										VSQUERYREMOVEFILEFLAGS[] rgFlags,
										VSQUERYREMOVEFILERESULTS[] pSummaryResult,
										VSQUERYREMOVEFILERESULTS[] rgResults)
		{
			// Every result starts as RemoveOK and is overwritten with RemoveNotOK only on failure.
			// pSummaryResult must hold at least one element, while rgResults may be null.
			pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
			if (rgResults != null)
				for (int i = 0; i < cFiles; ++i)
					rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;


			bool bSuccess = true;
			try
			{
				IList<string> ctrl = new List<string>();
				for (int i = 0; i < cFiles; ++i)
				{
                    SourceControlStatus fileStatus = Cache.GetFileStatus( rgpszMkDocuments[ i]);
					// This relies on the enum order: every status at or after scsCheckedIn counts
					// as controlled and triggers the delete prompt.
					if( fileStatus >= SourceControlStatus.scsCheckedIn)
						ctrl.Add(rgpszMkDocuments[i]);
				}

				// if all are uncontrolled, then we can not need to do anything more, otherwise
				if (ctrl.Count > 0)
				{
					IVsUIShell uiShell = (IVsUIShell)m_sccProvider.GetService(typeof(SVsUIShell));

					Guid guid = Guid.Empty;
					int iAnswer = 0;

					string msgBoxTitle = "Delete files in MeltaTra";

                    string msgBoxMsg;

					// The single-file message is used only when exactly one file is removed, and
					// it names that file even if it is not controlled.
					if (cFiles == 1)
						msgBoxMsg = string.Format(CultureInfo.CurrentUICulture, "Do you want to delete '{0}' inside your MeltaTra workspace?", rgpszMkDocuments[0]);
					else
						msgBoxMsg = "Do you want to delete these files from your MeltaTra workspace?";

					// A failed message box or Cancel blocks the removal. Yes deletes the files
					// in the workspace. Any other answer leaves bSuccess true, so the
					// project removes the files while the workspace keeps them.
					if (uiShell.ShowMessageBox(0, ref guid, msgBoxTitle, msgBoxMsg, string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_YESNOCANCEL, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, OLEMSGICON.OLEMSGICON_QUERY, 0, out iAnswer)
						!= VSConstants.S_OK || iAnswer == (int)VSConstants.MessageBoxResult.IDCANCEL)
					{
						// the user has selected CANCEL, and we do nothing else
						bSuccess = false;
					}
					else if (iAnswer == (int)VSConstants.MessageBoxResult.IDYES)
					{
						// the response was YES, and we can delete all files now
						Workspace poWS = Cache.Workspace;
						if( poWS != null)
						{
							using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
							{
								if( poWSTxn != null)
								{
									// The loop stops at the first result other than Success, and
									// then nothing is committed. With no workspace or no
									// transaction, bSuccess stays true and the removal goes ahead.
									for( int i = 0; bSuccess && i < ctrl.Count; i++)
                                    {
										TWSTxnResult eTxnResult = poWSTxn.DeleteFile( ctrl[ i]);
										switch( eTxnResult)
                                        {
                                            case TWSTxnResult.Success:
                                                continue;

                                            default:
                                                bSuccess = false;
                                                break;
                                        }
									}

									if( bSuccess)
                                    {
										poWSTxn.Commit();
										m_sccProvider.RefreshWorkspace();
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
                ReportException( e, "In OnQueryRemoveFiles");

				bSuccess = false;
			}

			if (!bSuccess)
            {
				pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
				if (rgResults != null)
					for (int i = 0; i < cFiles; ++i)
						rgResults[i] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
			}

			return VSConstants.S_OK;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after a project has removed the files from itself.</summary>
        public int OnAfterRemoveFiles(int cProjects,
										int cFiles,
										IVsProject[] rgpProjects,
										int[] rgFirstIndices,
										string[] rgpszMkDocuments,
										VSREMOVEFILEFLAGS[] rgFlags)
		{
            return VSConstants.E_NOTIMPL;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called before removing directories from the specified project.</summary>
        public int OnQueryRemoveDirectories(IVsProject pProject,
											int cDirectories,
											string[] rgpszMkDocuments,
											VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags,
											VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult,
											VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
		{
            return VSConstants.E_NOTIMPL;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after a project has removed directories from itself</summary>
        public int OnAfterRemoveDirectories(int cProjects,
										int cDirectories,
										IVsProject[] rgpProjects,
										int[] rgFirstIndices,
										string[] rgpszMkDocuments,
										VSREMOVEDIRECTORYFLAGS[] rgFlags)
		{
            return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called before items are renamed within a project.</summary>
        public int OnQueryRenameFiles(IVsProject pProject,
										int cFiles,
										string[] rgszMkOldNames,
										string[] rgszMkNewNames,
										VSQUERYRENAMEFILEFLAGS[] rgFlags,
										VSQUERYRENAMEFILERESULTS[] pSummaryResult,
										VSQUERYRENAMEFILERESULTS[] rgResults)
		{
            return VSConstants.E_NOTIMPL;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after items have been renamed within a project.</summary>
        public int OnAfterRenameFiles(int cProjects,
										int cFiles,
										IVsProject[] rgpProjects,
										int[] rgFirstIndices,
										string[] rgszMkOldNames,
										string[] rgszMkNewNames,
										VSRENAMEFILEFLAGS[] rgFlags)
		{
			bool bSuccess = true; // presume that if we by-pass everything below, we were successful

            try
            {
                IList<string> oldNames = new List<string>();
                IList<string> newNames = new List<string>();
                
                for (int i = 0; i < cFiles; ++i)
                {
                    SourceControlStatus fileStatus = Cache.GetFileStatus(rgszMkOldNames[i]);
                    // Status is read from the old path because that is the name the cache knows
                    // the controlled file by. Old and new names are added in pairs so both lists
                    // keep the same index.
                    if (fileStatus >= SourceControlStatus.scsCheckedIn)
                    {
                        oldNames.Add(rgszMkOldNames[i]);
                        newNames.Add(rgszMkNewNames[i]);
                    }
                }

                if (oldNames.Count > 0)
                {
                    Workspace poWS = Cache.Workspace;
                    if (poWS != null)
                    {
                        using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
                        {
                            if (poWSTxn != null)
                            {
                                for (int i = 0; bSuccess && i < oldNames.Count; i++)
                                {
                                    // we want to MOVE the file, but not rename it, because that will have been done by the time we get here in the file system
                                    TWSTxnResult ec = poWSTxn.MoveFile(oldNames[i], newNames[i], false);
                                    if (ec != TWSTxnResult.Success)
                                        bSuccess = false;
                                }

                                if (bSuccess)
                                {
                                    poWSTxn.Commit();
                                    m_sccProvider.RefreshWorkspace();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ReportException(e, "In OnAfterRenameFiles");
                bSuccess = false;
            }

			// With no controlled files, or with no workspace or transaction, this still returns
			// S_OK. E_FAIL comes only from a failed move or an exception.
			if (bSuccess)
				return VSConstants.S_OK;

			return VSConstants.E_FAIL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called before a project renames existing project directories.</summary>
        public int OnQueryRenameDirectories(IVsProject pProject,
										int cDirs,
										string[] rgszMkOldNames,
										string[] rgszMkNewNames,
										VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags,
										VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult,
										VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
		{
            return VSConstants.E_NOTIMPL;
		}


		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after a project has renamed the specified number of project directories.</summary>
        public int OnAfterRenameDirectories(int cProjects,
											int cDirs,
											IVsProject[] rgpProjects,
											int[] rgFirstIndices,
											string[] rgszMkOldNames,
											string[] rgszMkNewNames,
											VSRENAMEDIRECTORYFLAGS[] rgFlags)
		{
            return VSConstants.E_NOTIMPL;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>This function is called after a file's source-control status has changed.</summary>
        public int OnAfterSccStatusChanged(int cProjects,
                                            int cFiles,
                                            IVsProject[] rgpProjects,
                                            int[] rgFirstIndices,
                                            string[] rgpszMkDocuments,
                                            uint[] rgdwSccStatus)
		{
            return VSConstants.E_NOTIMPL;
		}
		#endregion

		#region Properties

		public bool Active
		{
			get { return m_Active; }
		}
		
		public string LoadingControlledSolutionLocation
		{
			set { m_loadingControlledSolutionLocation = value; }
		}
		#endregion

		#region Internal Utility functions and methods

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Toggle file offline flag</summary>
        public void ToggleOfflineStatus(IVsHierarchy pHier)
		{
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Adds array of files to Source Control</summary>
        public bool AddFilesToSourceControl(ref IList<string> lFiles, IntPtr hWnd)
        {
            Workspace poWS = Cache.Workspace;
            if ( poWS != null
                 &&
                 new AddToMeltaTraWiz().ShowAddToMeltaTraWiz(poWS.Repository.Connection, poWS.Path, m_sccProvider.GetSolutionFileName(), lFiles, hWnd))
            {
                // Glyphs and explorer views refresh only when the wizard reports success.
                foreach (string strFile in lFiles)
                    RefreshFileStatus(strFile);

                m_sccProvider.RefreshWorkspace();
                m_sccProvider.RefreshWorkspaceChangesets();
                m_sccProvider.RefreshWorkspaceExplorer();

                return true;
            }

            return false;
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Adds all not controlled files of the solution to Source Control</summary>
        public bool AddSolutionToSourceControl(ref Hashtable hashUncontrolledProjects, System.IntPtr hWnd)
        {
            IList<string> lUncontrolledFiles = new List<string>();
			foreach (IVsHierarchy pHier in hashUncontrolledProjects.Keys)
			{
                IVsSccProject2 pSccProject2 = (IVsSccProject2)pHier;

                IList<string> projectFiles = m_sccProvider.GetProjectFiles(pSccProject2, VSConstants.VSITEMID_ROOT);
                foreach( string strFile in projectFiles)
                    lUncontrolledFiles.Add(strFile);
			}

			string solutionFile = m_sccProvider.GetSolutionFileName();

            // The solution file is always added after the project files.
            lUncontrolledFiles.Add(solutionFile);

            AddToMeltaTraWiz oWiz = new AddToMeltaTraWiz();
            Workspace poWS = Cache.Workspace;
            bool bResult = false;

            // With a workspace, only files still scsUncontrolled go to the wizard. Without one,
            // every project file and the solution are passed to the wizard overload that takes no
            // connection.
            if( poWS != null)
            {
                IList<string> lstFiles = new List<string>();
                foreach (string sFile in lUncontrolledFiles)
                {
                    if (Cache.GetFileStatus(sFile) == SourceControlStatus.scsUncontrolled)
                        lstFiles.Add(sFile);
                }
                
                bResult = oWiz.ShowAddToMeltaTraWiz(poWS.Repository.Connection, poWS.Path, m_sccProvider.GetSolutionFileName(), lstFiles, hWnd);
            }
            else
                bResult = oWiz.ShowAddToMeltaTraWiz(m_sccProvider.GetSolutionFileName(), lUncontrolledFiles, hWnd);

            // The workspace is closed after either result, so the cache opens it again on next
            // use.
            Cache.CloseWorkspace( false);

			return bResult;
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Schedules refresh of glyphs</summary>
        public void	RefreshNodes(IList<VSITEMSELECTION> oNodes)
		{
			m_sccProvider.RefreshNodesGlyphs(oNodes);
		}

		#endregion

		#region Internal Utility functions and methods

		///////////////////////////////////////////////////////////////////////////////
		/// <summary></summary>
		private void DisplayWarning(string strTitle, string strError)
		{
			IVsUIShell uiShell = (IVsUIShell)m_sccProvider.GetService(typeof(SVsUIShell));

			Guid guid = Guid.Empty;
			int iAnswer = 0;

			uiShell.ShowMessageBox(0, ref guid, strTitle, strError, string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, OLEMSGICON.OLEMSGICON_WARNING, 0, out iAnswer);
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Adds a list of files to the workspace</summary>
        public bool AddFiles(List<string> lFiles)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
                    {
                        if (poWSTxn != null)
                        {
                            // The first failing file shows a warning and returns false before
                            // Commit. An empty list commits an empty transaction and returns true.
                            // A missing workspace or transaction also returns false.
                            foreach (string sFile in lFiles)
                            {
                                TWSTxnResult eTxnResult = poWSTxn.AddFile(sFile);
                                switch (eTxnResult)
                                {
                                    case TWSTxnResult.Success:
                                        continue;

                                    default:
                                        DisplayWarning("Failed to add file '" + sFile + "'.", "Please consult the event log.");
                                        return false;
                                }
                            }

                            poWSTxn.Commit();

                            foreach (string strFile in lFiles)
                                RefreshFileStatus(strFile);

                            m_sccProvider.RefreshWorkspaceChangesets();
                            m_sccProvider.RefreshWorkspaceExplorer();

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, "AddFiles");
            }

            return false;
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Check a singe file in, will be called in response to
		///	the user checking in a file from the source control explorer</summary>
		/// strFile - the file to be checked in
		public void	CheckinFile(string strFile)
		{
			try
			{
				IVsSolution solution = (IVsSolution)m_sccProvider.GetService(typeof(SVsSolution));
	
				// Check-in goes ahead only when saving the solution returns S_OK, so unsaved edits
				// are written before the file is checked in.
				if ( solution.SaveSolutionElement(0, null, 0) == VSConstants.S_OK )
				{
                    Workspace poWS = Cache.Workspace;
					if( poWS != null)
					{
						using( WorkspaceTxn poWSTxn = poWS.BeginTransaction())
						{
							if( poWSTxn != null)
							{
								TWSTxnResult eTxnResult = poWSTxn.CheckinFile( strFile);
								switch( eTxnResult)
                                {
                                    case TWSTxnResult.Success:
                                        {
									        poWSTxn.Commit();

									        RefreshFileStatus(strFile);

									        m_sccProvider.RefreshWorkspaceChangesets();
									        m_sccProvider.RefreshWorkspaceExplorer();
                                        }
                                        break;

                                    default:
                                        DisplayWarning("Failed to check in file '" + strFile + "'.", "Please consult the event log.");
                                        break;
                                }
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ReportException( e, "CheckinFile");
			}
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Checkout a single file, will be called in response to
		///	the user checking out a file from the source control explorer</summary>
		/// strFile - the file to be checked out
		public void	CheckoutFile(string strFile)
		{
			List<string> lstFiles = new List<string>();
			lstFiles.Add(strFile);

			CheckoutFiles(lstFiles, true);
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Checkout a list of files</summary>
        public bool CheckoutFiles(List<string> lFiles, bool bFromUIThread)
        {
            try
            {
                Workspace poWS = Cache.Workspace;

                if( TraceEnabled)
                    TraceMessage( string.Format( "CheckoutFiles: number of files={0}", lFiles.Count));

				if (poWS != null)
				{
                    using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
                    {
                        if ( poWSTxn != null)
                        {
                            foreach (string sFile in lFiles)
                            {
                                // AlreadyCheckedOut counts as success, so checking out an
                                // already checked-out file does not abort the batch. A locked file
                                // or any other result aborts before commit, and nothing is
                                // committed.
                                TWSTxnResult eTxnResult = poWSTxn.CheckoutFile(sFile);
                                switch( eTxnResult)
                                {
                                    case TWSTxnResult.CheckedOutExclusive:
                                        DisplayWarning("Failed to check out file '" + sFile + "'.", "The file is locked by another user.");
                                        return false;

                                    case TWSTxnResult.Success:
                                    case TWSTxnResult.AlreadyCheckedOut:
                                        continue;

                                    default:
                                        DisplayWarning("Failed to check out file '" + sFile + "'.", "Please consult the event log.");
                                        return false;
                                }
                            }

                            poWSTxn.Commit();

                            // When bFromUIThread is false, no glyphs or windows are refreshed
                            // after commit, and the caller has to refresh them.
                            if (bFromUIThread)
                            {
                                foreach (string strFile in lFiles)
                                    RefreshFileStatus(strFile);
																	
                                m_sccProvider.RefreshWorkspaceChangesets();
                                m_sccProvider.RefreshWorkspaceExplorer();
                            }

                            if (TraceEnabled)
                                TraceMessage("CheckoutFiles: Success");
                            
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, "CheckoutFiles");
            }

            return false;
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Revert a singe file,  will be called in response to
		///	the user undo-ing or reverting a checkout from the source control explorer</summary>
		/// strFile - a single file to be reverted
        public void RevertFile(string strFile)
        {
            List<string> lstFiles = new List<string>();
            lstFiles.Add(strFile);

            RevertFiles(lstFiles);
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Revert a list of files,  will be called in response to
		///	the user undo-ing or reverting a checkout from the source control explorer</summary>
		/// lstFiles - the files to be reverted
        public void RevertFiles(List<string> lstFiles)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
                    {
                        if( poWSTxn != null)
                        {
                            // The first failure ends the method without Commit or refresh.
                            foreach (string sFile in lstFiles)
                            {
                                TWSTxnResult eTxnResult = poWSTxn.RevertFile(sFile);
                                switch( eTxnResult)
                                {
                                    case TWSTxnResult.Success:
                                        continue;

                                    default:
                                        DisplayWarning("Failed to revert file '" + sFile + "'.", "Please consult the event log.");
                                        return;
                                }
                            }

                            poWSTxn.Commit();

                            foreach (string strFile in lstFiles)
                                RefreshFileStatus(strFile);
							
                            m_sccProvider.RefreshWorkspaceChangesets();
                            m_sccProvider.RefreshWorkspaceExplorer();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, "RevertFiles");
            }
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Finds all hierarchies belonging to controlled projects and solution
		/// folders that contain the specified file.
		/// <param name="strFile">file to find</param></summary>
        public IList<VSITEMSELECTION> GetControlledProjectsContainingFile(string strFile)
		{
			IList<VSITEMSELECTION> nodes = new List<VSITEMSELECTION>();
			Hashtable projects = m_sccProvider.GetLoadedControllableProjectsEnum();

			IVsHierarchy solutionHier = (IVsHierarchy)m_sccProvider.GetService(typeof(SVsSolution));
            VSITEMSELECTION vsItem;
            foreach ( IVsHierarchy pHier in projects.Keys)
			{
                // Take note that pHier can be the Solution node or a Solution Folder node
				if(pHier == solutionHier) // Solution node
				{
					// The solution file is matched case-insensitively by lowering both names, and
					// it is returned with a null pHier to mean the solution node.
					if(strFile.ToLower().CompareTo(m_sccProvider.GetSolutionFileName().ToLower()) == 0)
					{
						vsItem.itemid = VSConstants.VSITEMID_ROOT;
						vsItem.pHier = null;
						nodes.Add(vsItem);
					}
				}
				else // Project or solution folder node
				{
                    // Hierarchies that do not implement IVsProject2 are skipped silently.
                    IVsProject2 pProject2 = pHier as IVsProject2;

                    // The one-element arrays only serve as out slots for IsDocumentInProject.
                    uint[] uiFoundItem = new uint[1];
					int[] piFound = new int[1];
                    VSDOCUMENTPRIORITY[] pdwPriority = new VSDOCUMENTPRIORITY[1];

                    if (pProject2 != null
                        && pProject2.IsDocumentInProject(strFile, out piFound[ 0], pdwPriority, out uiFoundItem[ 0]) == VSConstants.S_OK
                        &&  piFound[ 0] != 0)
                    {
						vsItem.itemid = uiFoundItem[ 0];
						vsItem.pHier = pHier;
						nodes.Add(vsItem);						
					}
				}
			}

			return nodes;
		}

        public void DiffFile(string strFile, IntPtr hParentWnd)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    DiffWindow dlgDiff = new DiffWindow();
                    dlgDiff.LoadDiffWithLocal(poWS.Repository.Connection, strFile, hParentWnd);
                }
            }
            catch (Exception e)
            {
                ReportException(e, "DiffFile");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void FileHistory(string strFile, IntPtr hParentWnd)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    HistoryWindow dlgHistory = new HistoryWindow();
                    dlgHistory.LoadFileHistory(poWS.Repository.Connection, strFile, hParentWnd);
                }
            }
            catch (Exception e)
            {
                ReportException(e, "FileHistory");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void FileAnnotate(string strFile)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    AnnotateWindow dlgAnnotate = new AnnotateWindow();
                    dlgAnnotate.ShowFileHistory(poWS.Repository.Connection, strFile, IntPtr.Zero);
                }
            }
            catch (Exception e)
            {
                ReportException(e, "FileAnnotate");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void UpdateToLatest(IntPtr hWnd)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    SDK.TPCMReturnCode eULRC;
                    // The resolve window opens only when the update fails with
                    // pcmHasConflicts. The workspace refreshes after any update
                    // attempt.
                    if (!poWS.UpdateToLatest(out eULRC) && eULRC == SDK.TPCMReturnCode.pcmHasConflicts)
                    {
                        ResolveWindow dlg = new ResolveWindow();
                        dlg.ShowResolveWindow(poWS.Repository.Connection, poWS.Path, hWnd);
                    }
                    m_sccProvider.RefreshWorkspace();
                }
            }
            catch (Exception e)
            {
                ReportException(e, "UpdateToLatest");
            }
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary> Invoked via SCC UI command</summary>
        public void Submit(IntPtr hWnd, IList<string> listFiles)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
					IVsSolution solution = (IVsSolution)m_sccProvider.GetService(typeof(SVsSolution));		
					// The solution is saved first, and a failed or cancelled save stops the submit
					// before the window opens.
					if (solution.SaveSolutionElement(0, null, 0) != VSConstants.S_OK)
						return;

                    SubmitWindow dlg = new SubmitWindow();
                    // A null listFiles becomes an empty array, not a null one.
                    int length = 0;
                    if (listFiles != null)
                        length = listFiles.Count;

                    string[] aFiles = new string[length];
                    for (int i = 0; i < length; ++i)
                        aFiles[i] = listFiles[i];

                    UISDK.TPCMUIReturnCode eSubmitRC = dlg.ShowSubmitWindow(poWS.Repository.Connection, poWS.Path, hWnd, aFiles);
                    // Codes not listed here do nothing more.
                    switch (eSubmitRC)
                    {
                        case UISDK.TPCMUIReturnCode.pcmOK:
                        case UISDK.TPCMUIReturnCode.pcmCancel:
                            m_sccProvider.RefreshWorkspace();
                            break;

                        case UISDK.TPCMUIReturnCode.pcmNoChanges:
                            IVsUIShell uiShell = (IVsUIShell)m_sccProvider.GetService(typeof(SVsUIShell));
                            Guid guid = Guid.Empty;
                            int iAnswer = 0;
                            uiShell.ShowMessageBox(0, ref guid, "There are no changes to submit.", "", string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, OLEMSGICON.OLEMSGICON_INFO, 0, out iAnswer);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                ReportException(e, "Submit");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void CheckConsistency(IntPtr hWnd)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    CheckConsistencyWiz oCheckConsistencyWiz = new CheckConsistencyWiz();
                    oCheckConsistencyWiz.ShowCheckConsistencyWiz(poWS.Repository.Connection, poWS.Path, hWnd);
                }

                // The workspace refreshes even when there is no workspace and no wizard was shown.
                m_sccProvider.RefreshWorkspace();
            }
            catch (Exception e)
            {
                ReportException(e, "CheckConsistency");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void WorkOnTask(IntPtr hWnd)
        {
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    WorkOnTaskDlg dlg = new WorkOnTaskDlg();

                    dlg.ShowWorkOnTaskDlg(poWS.Repository.Connection, poWS.Path, hWnd);
                }

                m_sccProvider.RefreshWorkspaceChangesets();
            }
            catch (Exception e)
            {
                ReportException(e, "WorkOnTask");
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>Invoked via SCC UI command</summary>
        public void SelectActiveRepos(IntPtr hWnd)
        {
            SelectActiveReposDlg dlg = new SelectActiveReposDlg();
            dlg.ShowSelectActiveReposDlg(hWnd);
        }

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Imports a MeltaTra solution and opens it</summary>
        public void GetSolution(IntPtr hWnd)
        {
            WorkspacePropSheet oWPS = new WorkspacePropSheet();
            UInt32 ulWSHandle = 0;
            StringBuilder oSLNLoc = new StringBuilder();
            oSLNLoc.Capacity = 256;
            // The selected solution path is written into oSLNLoc, sized to 256 characters. The
            // solution opens only when the workspace handle loads.
            if (oWPS.SelectSolutionFromMeltaTra(ref ulWSHandle, oSLNLoc, hWnd))
            {
                Workspace poWS = Cache.LoadWorkspace(ulWSHandle);
				if( poWS != null)
				{
					IVsSolution solution = (IVsSolution)m_sccProvider.GetService(typeof(SVsSolution));		
					// A failed open throws, and this method does not catch it.
					ErrorHandler.ThrowOnFailure(solution.OpenSolutionFile(0,oSLNLoc.ToString()));
				}
			}
		}

		#endregion

		#region Recently renamed files

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>Delete one or more renamed files from disk</summary>
        public void DeleteOldSCCFiles(List<string> astrFiles)
        {
			bool bRefresh = false;
            bool bNeedCheckouts = false;

            List<string> remainingFiles = new List<string>();
            try
            {
                Workspace poWS = Cache.Workspace;
                if (poWS != null)
                {
                    using (WorkspaceTxn poWSTxn = poWS.BeginTransaction())
                    {
                        if (poWSTxn != null)
                        {
                            foreach (string sFile in astrFiles)
                            {
                                // Files the transaction deletes are counted as deleted, and any
                                // other file is kept for deletion straight from disk below. With
                                // no workspace or no transaction, every file is deleted from disk.
                                TWSTxnResult eTxnResult = poWSTxn.DeleteFile( sFile);
                                if( eTxnResult == TWSTxnResult.Success)
                                {
                                    bNeedCheckouts = true;
                                    continue;
                                }
                                remainingFiles.Add( sFile);
                            }

                            // Commit happens only when at least one workspace delete succeeded,
                            // and the same flag then opens the submit window for the pending
                            // deletes.
                            if( bNeedCheckouts)
                            {
                                poWSTxn.Commit();
                                bRefresh = true;
                            }
                        }
                        else
                            remainingFiles = astrFiles;
                    }
                }
                else
                    remainingFiles = astrFiles;
            }
            catch( Exception ex)
            {
               // An exception leaves remainingFiles with only the failures gathered so far, and
               // those are still deleted from disk below.
               ReportException( ex, "In DeleteOldSCCFiles");
            }

            foreach (string sFile in remainingFiles)
            {
                if (File.Exists(sFile))
                {
                    File.Delete(sFile);
					bRefresh = true;
				}
			}
			if ( bRefresh)
				m_sccProvider.RefreshWorkspace();

			if( bNeedCheckouts)
				m_sccProvider.LaunchSubmitWindow(null);

        }

		private bool ShouldCheckoutCheckedInFilesForEdit(List<string> lstFiles)
		{
			bool check_out = false;
			bool silent_edit = false;

			// Determine silent option from the registry
			RegistryKey poKey = Registry.CurrentUser;
			poKey = poKey.OpenSubKey("Software\\MeltaTra Client\\Options");
			// Only the value 1 checks out without asking. Any other value, or no key, shows the dialog.
			if (poKey != null)
			{
				int nReg = (int)poKey.GetValue("SilentEditCheckedIn", 0);
				silent_edit = (nReg == 1);
				poKey.Close();
			}

			if (silent_edit)
			{
				check_out = true;
			}
			else
			{
				// Ask the user whether to checkout
				try
				{
					DlgQueryEditCheckedInFile dlg = new DlgQueryEditCheckedInFile(lstFiles);
					dlg.ShowDialog();

					check_out = (dlg.Answer == 1);
				}
				catch (Exception e)
				{
                    ReportException( e, "Trying to show DlgQueryEditCheckedInFile");

					// If the dialog cannot be shown, checkout goes ahead rather than blocking the
					// edit.
					check_out = true;
				}
			}

			return check_out;
		}

		private int ShouldCheckoutReadonlyFilesForSave(List<string> lstFiles)
		{
			int			answer = 4;
			bool		silent_edit_and_save = false;

            // Determine silent option from the registry
            RegistryKey poKey = Registry.CurrentUser;
            poKey = poKey.OpenSubKey("Software\\MeltaTra Client\\Options");
            // Only the value 1 skips the dialog, and it answers 1, which means check out and save.
            if (poKey != null)
            {
                int nReg = (int)poKey.GetValue("SilentEditAndSave", 0);
                silent_edit_and_save = nReg == 1;
                poKey.Close();
            }

            // Ask the user to checkout with source control
			if( silent_edit_and_save)
				answer = 1;
			else
			{
                try 
                {

                    DlgQuerySaveCheckedInFile dlg = new DlgQuerySaveCheckedInFile(lstFiles);
                    dlg.ShowDialog();
                    answer = dlg.Answer;
                }
                catch (Exception e)
                {
                    ReportException( e, "Trying to show DlgQuerySaveCheckedInFile");

                    // A dialog failure also answers 1, so the save proceeds with a checkout.
                    answer = 1;
                }
			}

            return answer;
        }

        /// <summary>
        /// Errors are both traced and shown in a critical message box titled with the provider
        /// name, prefixed with the context.
        /// </summary>
        private void ReportException(Exception ex, string strContext)
        {
			IVsUIShell uiShell = (IVsUIShell)m_sccProvider.GetService(typeof(SVsUIShell));

			Guid guid = Guid.Empty;
			int iAnswer = 0;

            string strMsg, strTitle;

            strTitle = "MeltaTra Provider Error";

            strMsg = string.Format("{0}: {1}", strContext, ex.Message);

            if( TraceEnabled)
                TraceMessage( strMsg);

            uiShell.ShowMessageBox(0, ref guid, strTitle, strMsg, string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, OLEMSGICON.OLEMSGICON_CRITICAL, 0, out iAnswer);
        }

        /// <summary>
        /// The cache is invalidated before the nodes are refreshed, so the glyph calls that follow
        /// read the status again rather than the stale entry.
        /// </summary>
        internal void RefreshFileStatus(string strFile)
        {
            Cache.InvalidateCacheForPath( strFile);
            
            IList<VSITEMSELECTION> nodes = GetControlledProjectsContainingFile(strFile);

            // We refresh all nodes, even if there perhaps where no nodes found, or we could have a solution node returned and no project nodes.
            m_sccProvider.RefreshNodesGlyphs(nodes);
        }

        /// <summary>
        /// The flag is read from the registry once and kept in a static, so a change to TraceMask
        /// takes effect only in a new process. A missing key gives false, and only bit 8 of the
        /// value turns tracing on.
        /// </summary>
        internal static bool TraceEnabled
        {
            get
            {
                if( !s_bTraceMessages.HasValue)
                {
                    s_bTraceMessages = false;
                    RegistryKey poKey = Registry.CurrentUser;
                    if (poKey != null)
                    {
                        poKey = poKey.OpenSubKey("Software\\MeltaTra Client\\Options");
                        if (poKey != null)
                        {
                            int nReg = (int)poKey.GetValue("TraceMask", 0);
                            s_bTraceMessages = ((nReg & 8) != 0);
                            poKey.Close();
                        }
                    }
                }

                return s_bTraceMessages.GetValueOrDefault();
            }
        }

        /// <summary>
        /// This checks TraceEnabled itself, so the callers' own checks only save the cost of
        /// formatting the message.
        /// </summary>
        internal static void TraceMessage(string strMsg)
        {
            if( TraceEnabled)
                System.Diagnostics.Trace.WriteLine( string.Format( "traceVSPLUGIN: {0}", strMsg));
        }

        private static bool? s_bTraceMessages;

#endregion
	}

}
