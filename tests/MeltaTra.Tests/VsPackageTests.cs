/*
 * Runs the source control package inside the VsHost test host and checks what Visual Studio would
 * see. Open builds a workspace with a submitted solution App.sln, project and sources, marks A.cs
 * and B.cs read-only and opens the solution. Tests then run host commands by name and check host
 * output lines, glyph reports, workspace status flags and the UI log. Prompt behaviour comes from
 * values under the current user's registry key, which persist between tests, so tests that depend
 * on a prompt set or delete them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MeltaTra.Client;
using Microsoft.Win32;
using VsHost;
using Xunit;

namespace MeltaTra.Tests
{
	/// <summary>
	/// The package as VsHost joins it: a solution App.sln with the project App (App.csproj, A.cs,
	/// B.cs) in a workspace, checked in and read-only on disk.
	/// </summary>
	public class VsPackageTests
	{
		/// <summary>
		/// One project line, App at App\App.csproj, enough for the host to list the solution and
		/// its project; the Lib test reuses it with App replaced.
		/// </summary>
		const string SOLUTION = "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{11111111-2222-3333-4444-555555555555}\"\n";

		static Host Open(Store oStore, out Workspace oWS)
		{
			Environment.SetEnvironmentVariable("MELTATRA_UI_LOG", Path.Combine(oStore.Folder, "ui.log"));
			oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
			Directory.CreateDirectory(Path.Combine(oWS.Path, "App"));
			StreamTests.AddAndSubmit(oWS, "App.sln", SOLUTION);
			// Each file is submitted on its own with the content "x".
			foreach (string strName in new string[] { "App/App.csproj", "App/A.cs", "App/B.cs" })
				StreamTests.AddAndSubmit(oWS, strName, "x");
			// Only A.cs and B.cs are made read-only; App.sln and App.csproj stay writable.
			File.SetAttributes(Path.Combine(oWS.Path, "App/A.cs"), FileAttributes.ReadOnly);
			File.SetAttributes(Path.Combine(oWS.Path, "App/B.cs"), FileAttributes.ReadOnly);
			Host oHost = new Host();
			oHost.OpenSolution(Path.Combine(oWS.Path, "App.sln"));
			return oHost;
		}

		static List<string> Glyphs(Host oHost)
		{
			// Lines collects every host output, so clearing it first makes the returned list hold
			// only this report.
			oHost.Lines.Clear();
			oHost.Report();
			return new List<string>(oHost.Lines);
		}

		static void Option(string strName, int nValue)
		{
			// CreateSubKey opens or creates the key, and the value stays in the registry after the
			// test ends.
			using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey("Software\\MeltaTra Client\\Options"))
				oKey.SetValue(strName, nValue);
		}

		static string UiLog(Store oStore)
		{
			return File.ReadAllText(Path.Combine(oStore.Folder, "ui.log"));
		}

		[Fact]
		public void ControlledSolutionShowsEachFileState()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(Path.Combine(oWS.Path, "App/B.cs"));
					oTxn.Commit();
				}
				// With value 2 the addfile command leaves C.cs as a pending add, as the last
				// expected glyph line shows.
				Option("SilentAddFiles", 2);
				oHost.Run("addfile", new string[] { Path.Combine(oWS.Path, "App/C.cs") });
				// The host logs the package's provider id when it registers; the id is matched as
				// given.
				Assert.Contains("registered provider 3910FF75-D576-4FD8-9365-325FDD96D275", oHost.Lines);
				// The report starts with the any-items flag, then lists the solution, project and
				// files in this order, with B.cs checked out by the transaction above.
				Assert.Equal(new string[] { "AnyItemsUnderSourceControl: 1", "App.sln: CHECKEDIN (Checked in)", "App/App.csproj: CHECKEDIN (Checked in)",
					"App/A.cs: CHECKEDIN (Checked in)", "App/B.cs: CHECKEDOUT (Checked out)", "App/C.cs: BLANK (Pending add)" }, Glyphs(oHost));
			}
		}

		[Fact]
		public void UncontrolledSolutionShowsNoGlyphs()
		{
			using (Store oStore = new Store())
			using (Host oHost = new Host())
			{
				string strFolder = Path.Combine(oStore.Folder, "plain");
				Directory.CreateDirectory(Path.Combine(strFolder, "App"));
				File.WriteAllText(Path.Combine(strFolder, "App.sln"), SOLUTION);
				File.WriteAllText(Path.Combine(strFolder, "App/App.csproj"), "x");
				oHost.OpenSolution(Path.Combine(strFolder, "App.sln"));
				// Outside any workspace the flag reads 0 and every item shows BLANK with the
				// pending-add text.
				Assert.Equal(new string[] { "AnyItemsUnderSourceControl: 0", "App.sln: BLANK (Pending add)", "App/App.csproj: BLANK (Pending add)" }, Glyphs(oHost));
			}
		}

		[Fact]
		public void EditAndSaveCheckOutCheckedInFiles()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				string strA = Path.Combine(oWS.Path, "App/A.cs"), strB = Path.Combine(oWS.Path, "App/B.cs");
				// Without the options key each question is asked.
				Registry.CurrentUser.DeleteSubKeyTree("Software\\MeltaTra Client\\Options", false);
				// Answer is the reply the host gives to the next question dialog.
				oHost.Answer = "Cancel";
				oHost.Run("addfile", new string[] { Path.Combine(oWS.Path, "App/C.cs") });
				oHost.Run("edit", new string[] { strA });
				oHost.Run("save", new string[] { strB });
				// The add question ends as closed, while the edit and save questions take the
				// host's Cancel answer.
				Assert.Contains("dialog: Do you want to add these files to MeltaTra? [C.cs] -> closed", oHost.Lines);
				Assert.Contains("dialog: These files are checked in. Do you want to check them out to edit them? [A.cs] -> Cancel", oHost.Lines);
				Assert.Contains("dialog: These files are checked in. Do you want to check them out before saving? [B.cs] -> Cancel", oHost.Lines);
				// With SilentEditCheckedIn set to 1, edit is expected to return QER_EditOK with
				// 0x1 and A.cs ends checked out.
				Option("SilentEditCheckedIn", 1);
				oHost.Run("edit", new string[] { strA });
				Assert.Contains("edit: QER_EditOK, 0x1", oHost.Lines);
				// With SilentEditAndSave at 0 the save question is asked: Cancel gives
				// QSR_NoSave_Cancel and "Check out" gives QSR_SaveOK.
				Option("SilentEditAndSave", 0);
				oHost.Answer = "Cancel";
				oHost.Run("save", new string[] { strB });
				Assert.Contains("save: QSR_NoSave_Cancel", oHost.Lines);
				oHost.Answer = "Check out";
				oHost.Run("save", new string[] { strB });
				Assert.Contains("dialog: These files are checked in. Do you want to check them out before saving? [B.cs] -> Check out", oHost.Lines);
				Assert.Contains("save: QSR_SaveOK", oHost.Lines);
				// B.cs held "x"; after the checked-out save it reads "xedited\n".
				Assert.Equal("xedited\n", File.ReadAllText(strB));
				List<string> lstGlyphs = Glyphs(oHost);
				Assert.Contains("App/A.cs: CHECKEDOUT (Checked out)", lstGlyphs);
				Assert.Contains("App/B.cs: CHECKEDOUT (Checked out)", lstGlyphs);
			}
		}

		[Fact]
		public void AddedFilesBecomePendingAdds()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				string strC = Path.Combine(oWS.Path, "App/C.cs"), strD = Path.Combine(oWS.Path, "App/D.cs");
				// C.cs is added with value 1 and D.cs with value 2; the status checks below expect
				// the same flags for both.
				Option("SilentAddFiles", 1);
				oHost.Run("addfile", new string[] { strC });
				Option("SilentAddFiles", 2);
				oHost.Run("addfile", new string[] { strD });
				Assert.Contains("App/D.cs: BLANK (Pending add)", Glyphs(oHost));
				// Before this command D.cs shows as a pending add; afterwards it has the adding
				// and being-changed bits and shows as checked out.
				oHost.Run("addtosourcecontrol", new string[] { strD });
				Assert.Equal((uint)(SDK.TPCMFileStates.pcmFileAdding | SDK.TPCMFileStates.pcmFileBeingChanged), oWS.File(strC).StatusFlags);
				Assert.Equal((uint)(SDK.TPCMFileStates.pcmFileAdding | SDK.TPCMFileStates.pcmFileBeingChanged), oWS.File(strD).StatusFlags);
				Assert.Contains("App/D.cs: CHECKEDOUT (Checked out)", Glyphs(oHost));
			}
		}

		[Fact]
		public void SolutionIsAddedByCommand()
		{
			using (Store oStore = new Store())
			using (Host oHost = new Host())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				Directory.CreateDirectory(Path.Combine(oWS.Path, "App"));
				File.WriteAllText(Path.Combine(oWS.Path, "App.sln"), SOLUTION);
				File.WriteAllText(Path.Combine(oWS.Path, "App/App.csproj"), "x");
				oHost.OpenSolution(Path.Combine(oWS.Path, "App.sln"));
				// With no file list the command adds the open solution: App.sln and App.csproj
				// give the 2 items in the default local changeset.
				oHost.Run("addtosourcecontrol", new string[0]);
				Assert.Equal(2, oWS.LocalChangesets.Default.Items.Count);
				Assert.Equal(new string[] { "AnyItemsUnderSourceControl: 1", "App.sln: CHECKEDOUT (Checked out)", "App/App.csproj: CHECKEDOUT (Checked out)" }, Glyphs(oHost));

				// A solution outside every workspace goes to a new workspace of the repository and stream the user picks.
				ConnectionFactory.Default.Repositories.CreateNew("Other").Streams.CreateNew(null, null, null, "Dev", "");
				Environment.SetEnvironmentVariable("MELTATRA_UI_REPOS", "Other");
				Environment.SetEnvironmentVariable("MELTATRA_UI_STREAM", "Dev");
				string strFolder = Path.Combine(oStore.Folder, "plain");
				Directory.CreateDirectory(Path.Combine(strFolder, "Lib"));
				File.WriteAllText(Path.Combine(strFolder, "Lib.sln"), SOLUTION.Replace("App", "Lib"));
				File.WriteAllText(Path.Combine(strFolder, "Lib/Lib.csproj"), "x");
				File.WriteAllText(Path.Combine(strFolder, "Lib/Z.cs"), "x");
				// The first solution is closed before the second one opens.
				oHost.CloseSolution();
				oHost.OpenSolution(Path.Combine(strFolder, "Lib.sln"));
				oHost.Run("addtosourcecontrol", new string[0]);
				Workspace oNew = ConnectionFactory.WorkspaceForPath(strFolder);
				Assert.Equal("Dev", oNew.Stream.Name);
				// Three items: Lib.sln, Lib.csproj and Z.cs, all in the new workspace on the Dev
				// stream.
				Assert.Equal(3, oNew.LocalChangesets.Default.Items.Count);
				Assert.Equal(new string[] { "AnyItemsUnderSourceControl: 1", "Lib.sln: CHECKEDOUT (Checked out)", "Lib/Lib.csproj: CHECKEDOUT (Checked out)",
					"Lib/Z.cs: CHECKEDOUT (Checked out)" }, Glyphs(oHost));
			}
		}

		[Fact]
		public void CheckoutRevertCheckinAndSubmitByCommand()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				string strA = Path.Combine(oWS.Path, "App/A.cs"), strB = Path.Combine(oWS.Path, "App/B.cs");
				// One checkout command takes both files.
				oHost.Run("checkout", new string[] { strA, strB });
				Assert.Contains("App/B.cs: CHECKEDOUT (Checked out)", Glyphs(oHost));
				oHost.Run("revert", new string[] { strB });
				Assert.Contains("App/B.cs: CHECKEDIN (Checked in)", Glyphs(oHost));
				// A.cs is read-only from Open, so the attribute is cleared before writing.
				File.SetAttributes(strA, FileAttributes.Normal);
				File.WriteAllText(strA, "y");
				oHost.Run("checkin", new string[] { strA });
				Assert.Contains("App/A.cs: CHECKEDIN (Checked in)", Glyphs(oHost));
				// With B.cs reverted and A.cs checked in, nothing is pending, so submit only shows
				// the no-changes message.
				oHost.Run("submit", new string[0]);
				Assert.Contains("message: There are no changes to submit.: ", oHost.Lines);
				oHost.Run("checkout", new string[] { strB });
				File.SetAttributes(strB, FileAttributes.Normal);
				File.WriteAllText(strB, "y");
				// The submit dialog gets only B.cs; the log shows parent=(nil) instead of a hex
				// handle.
				oHost.Run("submitselected", new string[] { strB });
				Assert.Contains("SubmitChangesetDialog path=" + oWS.Path + " parent=(nil) files=[" + strB + "]", UiLog(oStore));
				Assert.Contains("App/B.cs: CHECKEDIN (Checked in)", Glyphs(oHost));
			}
		}

		[Fact]
		public void DialogCommandsReachTheirWindows()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				string strB = Path.Combine(oWS.Path, "App/B.cs");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(strB);
					oTxn.Commit();
				}
				// ws2 checks in a new B.cs while ws has it checked out, so updateToLatest in ws
				// leads to the resolve dialog.
				Assert.True(oWS.Stream.CreateWorkspace("", Path.Combine(oStore.Folder, "ws2"), "ws2"));
				Workspace oWS2 = ConnectionFactory.WorkspaceForPath(Path.Combine(oStore.Folder, "ws2"));
				using (WorkspaceTxn oTxn = oWS2.BeginTransaction())
				{
					oTxn.CheckoutFile(Path.Combine(oWS2.Path, "App/B.cs"));
					File.WriteAllText(Path.Combine(oWS2.Path, "App/B.cs"), "changed");
					oTxn.CheckinFile(Path.Combine(oWS2.Path, "App/B.cs"));
					oTxn.Commit();
				}
				// File commands log their dialog with B.cs's path; the workspace commands below
				// log with the workspace path.
				foreach (string strCommand in new string[] { "diffFile", "fileHistory", "fileAnnotate" })
					oHost.Run(strCommand, new string[] { strB });
				foreach (string strCommand in new string[] { "updateToLatest", "checkConsistency", "workOnTask", "selectRepos", "refreshWorkspace" })
					oHost.Run(strCommand, new string[0]);
				string strLog = UiLog(oStore);
				foreach (string strDialog in new string[] { "LocalFileDiffDialog path=" + strB, "ShowHistoryDialog path=" + strB, "ShowAnnotateDialog path=" + strB,
					"ResolveConflictsDialog path=" + oWS.Path, "CheckConsistencyWiz path=" + oWS.Path, "WorkOnTaskDlg path=" + oWS.Path, "SelectActiveReposDlg" })
					Assert.Contains(strDialog, strLog);

				// getSolution makes the host open the workspace's App.sln.
				oHost.Run("getSolution", new string[0]);
				Assert.Contains("open solution " + Path.Combine(oWS.Path, "App.sln"), oHost.Lines);
				// disconnect and connect act on the connection behind the service cache's
				// workspace.
				oHost.Run("disconnect", new string[0]);
				Assert.False(oHost.Service.Cache.Workspace.Repository.Connection.IsConnected());
				oHost.Run("connect", new string[0]);
				Assert.True(oHost.Service.Cache.Workspace.Repository.Connection.IsConnected());
			}
		}

		[Fact]
		public void OpenChangesetsViewIsRefreshedAfterAChange()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				// Opening the view logs its first contents, with nothing pending yet.
				oHost.Run("viewChangesets", new string[0]);
				Assert.Contains("tool window: Workspace Changesets", oHost.Lines);
				Assert.Contains("pending=[] submitted=", UiLog(oStore));
				oHost.Run("checkout", new string[] { Path.Combine(oWS.Path, "App/A.cs") });
				// Each refresh adds a log line, so FindLast takes the newest one for this
				// workspace, which should now list A.cs as pending.
				string strLast = Array.FindLast(UiLog(oStore).Split('\n'), s => s.StartsWith("RefreshWorkspaceChangesetsTab path=" + oWS.Path));
				Assert.Contains("pending=[App/A.cs] submitted=", strLast);
			}
		}

		[Fact]
		public void RemoveRenameDeleteOldAndClose()
		{
			Workspace oWS;
			using (Store oStore = new Store())
			using (Host oHost = Open(oStore, out oWS))
			{
				string strA = Path.Combine(oWS.Path, "App/A.cs"), strB = Path.Combine(oWS.Path, "App/B.cs"), strE = Path.Combine(oWS.Path, "App/E.cs");
				oHost.Run("remove", new string[] { strB });
				Assert.Contains("message: Delete files in MeltaTra: Do you want to delete '" + strB + "' inside your MeltaTra workspace?", oHost.Lines);
				// After the delete question B.cs keeps only the being-changed bit, with no adding
				// bit.
				Assert.Equal((uint)SDK.TPCMFileStates.pcmFileBeingChanged, oWS.File(strB).StatusFlags);
				oHost.Run("rename", new string[] { strA, strE });
				Assert.Contains("rename: S_OK", oHost.Lines);
				Assert.Contains("App/E.cs: CHECKEDOUT (Checked out)", Glyphs(oHost));
				// A.cs is written back to disk after the rename so that deleteold has a leftover
				// file to remove.
				File.WriteAllText(strA, "left over");
				oHost.Run("deleteold", new string[] { strA });
				Assert.False(File.Exists(strA));
				oHost.Run("close", new string[0]);
				// Once the solution is closed only the flag line remains, and it reads 0.
				Assert.Equal(new string[] { "AnyItemsUnderSourceControl: 0" }, Glyphs(oHost));
			}
		}
	}
}
