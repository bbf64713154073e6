/*
 * Checks that each MeltaTra UI wrapper opens its dialog against a workspace in a temporary store,
 * and that the dialog's effect reaches the workspace, stream, message handler or UI log. Choices a
 * dialog would ask the user for are fed in through environment variables set before the call. Each
 * test then checks file status flags, handler messages, the last submitted changeset or exact log
 * lines. The helpers point the log into the store folder, format a window handle as the log writes
 * it, and test one status bit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MeltaTra.Client;
using MeltaTra.UI;
using Xunit;

namespace MeltaTra.Tests
{
	public class UITests
	{
		// The UI stand-in writes a line for each dialog it shows to the file MELTATRA_UI_LOG names.
		static string UILog(Store oStore)
		{
			// The variable is process-wide, so it stays set after the test; the path is returned
			// so callers can read the lines back.
			string strLog = Path.Combine(oStore.Folder, "ui.log");
			Environment.SetEnvironmentVariable("MELTATRA_UI_LOG", strLog);
			return strLog;
		}

		static string Hex(IntPtr h)
		{
			// Lowercase hex with no padding, e.g. a handle of 4660 gives "0x1234", matching the
			// parent= field in the expected log lines.
			return "0x" + h.ToString("x");
		}

		static bool IsPendingAdd(Workspace oWS, string strFile)
		{
			// Masking tests only the adding bit, so a file still counts as pending when other bits
			// such as being-changed are set too.
			return (oWS.File(strFile).StatusFlags & (uint)SDK.TPCMFileStates.pcmFileAdding) != 0;
		}

		[Fact]
		public void AddWizardAddsTheFiles()
		{
			using (Store oStore = new Store())
			using (Form oForm = new Form())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				string strA = Path.Combine(oWS.Path, "a.txt");
				File.WriteAllText(strA, "one");
				AddToMeltaTraWiz oWiz = new AddToMeltaTraWiz();
				// An empty file list makes the wizard report failure, so success needs at least
				// one file.
				Assert.False(oWiz.ShowAddToMeltaTraWiz(oWS.Repository.Connection, oWS.Path, "", new List<string>(), oForm.Handle));
				// With one file the call succeeds and a.txt becomes a pending add in ws, not yet
				// submitted.
				Assert.True(oWiz.ShowAddToMeltaTraWiz(oWS.Repository.Connection, oWS.Path, "", new List<string> { strA }, oForm.Handle));
				Assert.True(IsPendingAdd(oWS, strA));

				// Without a connection the files go to a new workspace of the repository and stream the user picks.
				Environment.SetEnvironmentVariable("MELTATRA_UI_REPOS", "Main");
				Environment.SetEnvironmentVariable("MELTATRA_UI_STREAM", "Main");
				string strFolder = Path.Combine(oStore.Folder, "new");
				Directory.CreateDirectory(strFolder);
				File.WriteAllText(Path.Combine(strFolder, "b.txt"), "two");
				// This overload gets no connection and the folder lies outside ws, so success
				// depends on the repository and stream named in the two variables above.
				Assert.True(oWiz.ShowAddToMeltaTraWiz("new", new List<string> { Path.Combine(strFolder, "b.txt") }, oForm.Handle));
				// Workspaces are reloaded so the one the wizard just created can be found by path
				// below.
				oWS.Repository.RefreshWorkspaces();
				Assert.True(IsPendingAdd(ConnectionFactory.WorkspaceForPath(strFolder), Path.Combine(strFolder, "b.txt")));
			}
		}

		/// <summary>
		/// An edit made without a checkout is reported by the consistency wizard; then a failed
		/// update is settled in the resolve window.
		/// </summary>
		[Fact]
		public void CheckConsistencyAndResolve()
		{
			using (Store oStore = new Store())
			using (Form oForm = new Form())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws1");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				Workspace oOther = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws2");
				string strA = Path.Combine(oWS.Path, "a.txt"), strOtherA = Path.Combine(oOther.Path, "a.txt");
				List<string> listMessages = new List<string>();
				// GC.KeepAlive at the end keeps this delegate from being collected while it is
				// still registered as the message handler.
				SDK.TMessageDelegate dgMessage = (tType, strMsg, pvUserData) => listMessages.Add(strMsg);
				oOther.Repository.Connection.SetMessageHandler(dgMessage, IntPtr.Zero);
				// Writing a.txt in ws2 with no checkout is the state the wizard must report.
				File.WriteAllText(strOtherA, "mine");
				new CheckConsistencyWiz().ShowCheckConsistencyWiz(oOther.Repository.Connection, oOther.Path, oForm.Handle);
				Assert.Contains("a.txt was changed on disk without a checkout", listMessages);

				// ws2 checks out its copy first, so the newer version that ws1 checks in next
				// meets a checked-out file here.
				using (WorkspaceTxn oTxn = oOther.BeginTransaction())
				{
					oTxn.CheckoutFile(strOtherA);
					oTxn.Commit();
				}
				// Commit runs after the checkout and again after the check-in, so the check-in
				// sees a committed checkout.
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(strA);
					oTxn.Commit();
					File.WriteAllText(strA, "two");
					oTxn.CheckinFile(strA);
					oTxn.Commit();
				}
				SDK.TPCMReturnCode tRetCode;
				// The update reports failure with a.txt checked out in ws2 and a newer version
				// from ws1; tRetCode is not checked.
				Assert.False(oOther.UpdateToLatest(out tRetCode));
				// After resolving, ws2 holds ws1's text "two" and a.txt is no longer checked out.
				new ResolveWindow().ShowResolveWindow(oOther.Repository.Connection, oOther.Path, oForm.Handle);
				Assert.Equal("two", File.ReadAllText(strOtherA));
				Assert.False(oOther.File(strOtherA).IsCheckedOut);
				GC.KeepAlive(dgMessage);
			}
		}

		[Fact]
		public void AnnotateShowsTheFile()
		{
			using (Store oStore = new Store())
			using (Form oForm = new Form())
			{
				string strLog = UILog(oStore);
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				// ShowFileHistory on AnnotateWindow is expected to log a ShowAnnotateDialog line
				// with the full path and the form as parent.
				new AnnotateWindow().ShowFileHistory(oWS.Repository.Connection, Path.Combine(oWS.Path, "a.txt"), oForm.Handle);
				Assert.Contains("ShowAnnotateDialog path=" + Path.Combine(oWS.Path, "a.txt") + " parent=" + Hex(oForm.Handle), File.ReadAllLines(strLog));
			}
		}

		[Fact]
		public void WrappersReachTheirDialogs()
		{
			using (Store oStore = new Store())
			using (Form oForm = new Form())
			{
				string strLog = UILog(oStore);
				// The submit dialog takes this text as the changeset description, checked against
				// the last submitted changeset below.
				Environment.SetEnvironmentVariable("MELTATRA_UI_DESCRIPTION", "from the dialog");
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				Connection oConnection = oWS.Repository.Connection;
				string strSln = Path.Combine(oWS.Path, "app.sln"), strB = Path.Combine(oWS.Path, "b.txt"), strC = Path.Combine(oWS.Path, "c.txt");
				StreamTests.AddAndSubmit(oWS, "app.sln", "solution");
				File.WriteAllText(strB, "two");
				File.WriteAllText(strC, "three");
				// b.txt and c.txt are added but not submitted, so the submit dialog has exactly
				// these two files to take.
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.AddFile(strB);
					oTxn.AddFile(strC);
					oTxn.Commit();
				}
				IntPtr hWnd = oForm.Handle;

				new DiffWindow().LoadDiffWithLocal(oConnection, strSln, hWnd);
				new HistoryWindow().LoadFileHistory(oConnection, strSln, hWnd);
				new WorkOnTaskDlg().ShowWorkOnTaskDlg(oConnection, oWS.Path, hWnd);
				new SelectActiveReposDlg().ShowSelectActiveReposDlg(hWnd);
				// Both paths go into one changeset, hence a count of 2 items below.
				Assert.Equal(UISDK.TPCMUIReturnCode.pcmOK, new SubmitWindow().ShowSubmitWindow(oConnection, oWS.Path, hWnd, new string[] { strB, strC }));
				Assert.Equal("from the dialog", oWS.Stream.SubmittedChangesets.GetLast().Description);
				Assert.Equal(2, oWS.Stream.SubmittedChangesets.GetLast().Items.Count);
				// Both are outputs: the dialog fills in the chosen workspace identity and the
				// solution path, within the 256-character buffer.
				uint nWorkspace = 0;
				StringBuilder oSolution = new StringBuilder(256);
				Assert.True(new WorkspacePropSheet().SelectSolutionFromMeltaTra(ref nWorkspace, oSolution, hWnd));
				Assert.Equal(oWS.Identity, nWorkspace);
				Assert.Equal(strSln, oSolution.ToString());

				// The wrappers log one line each with path and parent; the submit and solution
				// lines also carry files or the chosen results, and all must match exactly.
				string[] astrLines = File.ReadAllLines(strLog);
				Assert.Contains("LocalFileDiffDialog path=" + strSln + " parent=" + Hex(hWnd), astrLines);
				Assert.Contains("ShowHistoryDialog path=" + strSln + " parent=" + Hex(hWnd), astrLines);
				Assert.Contains("WorkOnTaskDlg path=" + oWS.Path + " parent=" + Hex(hWnd), astrLines);
				Assert.Contains("SelectActiveReposDlg parent=" + Hex(hWnd), astrLines);
				Assert.Contains("SubmitChangesetDialog path=" + oWS.Path + " parent=" + Hex(hWnd) + " files=[" + strB + ", " + strC + "]", astrLines);
				Assert.Contains("SelectSolutionFromMeltaTra parent=" + Hex(hWnd) + " workspace=" + nWorkspace + " solution=" + strSln, astrLines);
			}
		}
	}
}
