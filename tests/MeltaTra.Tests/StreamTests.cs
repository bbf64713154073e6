/*
 * Tests streams, workspaces and workspace transactions. NewWorkspace reuses repository Main and
 * stream Main when they exist, so several workspaces of one store share them, and it then fetches
 * the workspace for its folder from ConnectionFactory. AddAndSubmit adds a file and checks it in
 * within one transaction. Tests keep one transaction open and call Commit after each group of
 * steps, checking the file's state on disk and in the workspace between commits.
 */
using System;
using System.IO;
using MeltaTra.Client;
using Xunit;
using Stream = MeltaTra.Client.Stream;

namespace MeltaTra.Tests
{
	public class StreamTests
	{
		/// <summary>
		/// A repository with the stream Main and a workspace of it in the store's folder.
		/// </summary>
		internal static Workspace NewWorkspace(Store oStore, Connection oConnection, string strFolder)
		{
			// The ?? fallbacks let a second call in the same store reuse what the first created.
			Repository oRepos = oConnection.Repositories.ByName("Main") ?? oConnection.Repositories.CreateNew("Main");
			Stream oStream = oRepos.Streams.ByPath("Main") ?? oRepos.Streams.CreateNew(null, null, null, "Main", "");
			string strPath = Path.Combine(oStore.Folder, strFolder);
			Assert.True(oStream.CreateWorkspace("", strPath, strFolder));
			// The workspace is found again by its folder.
			return ConnectionFactory.WorkspaceForPath(strPath);
		}

		internal static void AddAndSubmit(Workspace oWS, string strName, string strContent)
		{
			File.WriteAllText(Path.Combine(oWS.Path, strName), strContent);
			using (WorkspaceTxn oTxn = oWS.BeginTransaction())
			{
				Assert.Equal(TWSTxnResult.Success, oTxn.AddFile(Path.Combine(oWS.Path, strName)));
				Assert.Equal(TWSTxnResult.Success, oTxn.CheckinFile(Path.Combine(oWS.Path, strName)));
				oTxn.Commit();
			}
		}

		[Fact]
		public void CreatedStreamIsFound()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = oStore.Connect().Repositories.CreateNew("Main");
				Stream oMain = oRepos.Streams.CreateNew(null, null, null, "Main", "the main line");
				Stream oDev = oRepos.Streams.CreateNew(oMain, null, null, "Dev", "");
				Assert.Equal("the main line", oMain.Description);
				// Lookups by id, by full path and by path under a parent all return the same
				// instance.
				Assert.Same(oDev, oRepos.Streams.ById(oDev.Id));
				Assert.Same(oDev, oRepos.Streams.ByPath("Main/Dev"));
				Assert.Same(oDev, oRepos.Streams.ForParent(oMain.Id).ByPath("Dev"));
				Assert.Equal(2, oRepos.Streams.Count);
				// A second Dev under the same parent is refused with null.
				Assert.Null(oRepos.Streams.CreateNew(oMain, null, null, "Dev", ""));
			}
		}

		[Fact]
		public void WorkspaceHoldsTheStreamFiles()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = ConnectionFactory.Default;
				AddAndSubmit(NewWorkspace(oStore, oConnection, "ws1"), "a.txt", "one");
				Repository oRepos = oConnection.Repositories.ByName("Main");
				string strPath = Path.Combine(oStore.Folder, "ws2");
				Assert.True(oRepos.Streams.ByPath("Main").CreateWorkspace("", strPath, "ws2", false, false, false));
				// The new workspace is filled with the file ws1 submitted.
				Assert.Equal("one", File.ReadAllText(Path.Combine(strPath, "a.txt")));
				Assert.Equal(2, oRepos.Workspaces.Count);
				// A path inside the workspace resolves to the workspace, whose Path is the root
				// folder.
				Workspace oWS = ConnectionFactory.WorkspaceForPath(Path.Combine(strPath, "a.txt"));
				Assert.Equal(strPath, oWS.Path);
				Assert.Same(oWS, ConnectionFactory.WorkspaceForID(oWS.Identity));
				// Any path below the root counts as managed even if it does not exist; the folder
				// above does not.
				Assert.True(oWS.ManagesPath(Path.Combine(strPath, "sub", "b.txt")));
				Assert.False(oWS.ManagesPath(oStore.Folder));
				// Delete removes the registration, the repository's record and the folder on disk.
				Assert.True(oWS.Delete(true, false));
				Assert.Null(ConnectionFactory.WorkspaceForPath(strPath));
				Assert.Equal(1, oRepos.Workspaces.Count);
				Assert.False(Directory.Exists(strPath));
			}
		}

		[Fact]
		public void FileStatusFollowsEachTransaction()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				string strA = Path.Combine(oWS.Path, "a.txt"), strB = Path.Combine(oWS.Path, "b.txt"), strC = Path.Combine(oWS.Path, "c.txt");
				File.WriteAllText(strA, "one");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					Assert.Equal(TWSTxnResult.Success, oTxn.AddFile(strA));
					oTxn.Commit();
					// After the add is committed the file is flagged as being added and changed;
					// after check-in the flags are 0.
					Assert.Equal((uint)(SDK.TPCMFileStates.pcmFileAdding | SDK.TPCMFileStates.pcmFileBeingChanged), oWS.File(strA).StatusFlags);
					Assert.Equal(TWSTxnResult.Success, oTxn.CheckinFile(strA));
					oTxn.Commit();
					Assert.Equal(0u, oWS.File(strA).StatusFlags);
					Assert.Equal(TWSTxnResult.Success, oTxn.CheckoutFile(strA));
					// The first checkout already counts before Commit, so a second one in the same
					// transaction is refused.
					Assert.Equal(TWSTxnResult.AlreadyCheckedOut, oTxn.CheckoutFile(strA));
					oTxn.Commit();
					Assert.True(oWS.File(strA).IsCheckedOut);
					File.WriteAllText(strA, "two");
					Assert.Equal(0x121u, oWS.File(strA).StatusFlags);
					// Revert brings back the submitted content "one".
					Assert.Equal(TWSTxnResult.Success, oTxn.RevertFile(strA));
					oTxn.Commit();
					Assert.Equal("one", File.ReadAllText(strA));
					Assert.Equal(TWSTxnResult.Success, oTxn.CheckoutFile(strA));
					Assert.Equal(TWSTxnResult.Success, oTxn.UndoCheckoutFile(strA));
					oTxn.Commit();
					Assert.False(oWS.File(strA).IsCheckedOut);
					// With true the move is made on disk as well, which File.Exists then shows.
					Assert.Equal(TWSTxnResult.Success, oTxn.MoveFile(strA, strB, true));
					oTxn.Commit();
					Assert.True(File.Exists(strB));
					// Here the file is moved on disk first, and MoveFile without the flag records
					// that move.
					File.Move(strB, strC);
					Assert.Equal(TWSTxnResult.Success, oTxn.MoveFile(strB, strC));
					oTxn.Commit();
					Assert.Null(oWS.File(strB));
					Assert.Equal(0x21u, oWS.File(strC).StatusFlags);
					Assert.Equal(TWSTxnResult.Success, oTxn.DeleteFile(strC));
					oTxn.Commit();
					Assert.False(File.Exists(strC));
					// The deleted file is gone from disk but the workspace still holds a record of
					// it.
					Assert.Equal(0x20u, oWS.File(strC).StatusFlags);
				}
			}
		}

		[Fact]
		public void FolderTransactions()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				string strSub = Path.Combine(oWS.Path, "sub"), strMoved = Path.Combine(oWS.Path, "moved");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					// AddFolder creates the directory on disk.
					Assert.Equal(TWSTxnResult.Success, oTxn.AddFolder(strSub));
					oTxn.Commit();
					Assert.True(Directory.Exists(strSub));
					Assert.Equal(TWSTxnResult.Success, oTxn.MoveFolder(strSub, strMoved));
					oTxn.Commit();
					Assert.True(Directory.Exists(strMoved));
					Assert.Equal(TWSTxnResult.Success, oTxn.DeleteFolder(strMoved));
					oTxn.Commit();
					Assert.False(Directory.Exists(strMoved));
				}
			}
		}

		[Fact]
		public void CheckoutOfAFileNotHeldIsRefused()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					// a file never added is not controlled, and the transaction is disposed
					// without a Commit.
					Assert.Equal(TWSTxnResult.NotControlled, oTxn.CheckoutFile(Path.Combine(oWS.Path, "none.txt")));
				}
			}
		}
	}
}
