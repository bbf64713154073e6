/*
 * Exercises changesets through workspaces made by StreamTests.NewWorkspace. Pending adds and edits
 * gather in the default local changeset, are submitted to a stream and show up as integrated
 * changesets in a child stream's workspace. Submitted changesets are looked up by name and id, and
 * a second workspace is updated, synchronised and checked for consistency. Files are written to
 * disk first, then registered through a WorkspaceTxn and committed.
 */
using System;
using System.IO;
using MeltaTra.Client;
using Xunit;
using Stream = MeltaTra.Client.Stream;

namespace MeltaTra.Tests
{
	public class ChangesetTests
	{
		[Fact]
		public void LocalAndIntegratedChangesAreListed()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				File.WriteAllText(Path.Combine(oWS.Path, "b.txt"), "two");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.AddFile(Path.Combine(oWS.Path, "b.txt"));
					// a.txt was submitted already, so it becomes an edit with local base revision
					// 1. b.txt is new, so it is an add with base 0.
					oTxn.CheckoutFile(Path.Combine(oWS.Path, "a.txt"));
					oTxn.Commit();
				}
				LocalChangeset oLocal = oWS.LocalChangesets.Default;
				Assert.Equal(2, oLocal.Items.Count);
				foreach (ChangeItem oItem in oLocal.Items)
				{
					Assert.Equal(oItem.Path == "a.txt" ? SDK.TPCMChangeItemType.pcmEdit : SDK.TPCMChangeItemType.pcmAdd, oItem.Type);
					Assert.Equal(oItem.Path == "a.txt" ? 1u : 0u, oItem.LocalBaseRevision);
				}

				Stream oMain = oWS.Stream;
				// Dev is created from Main. The later submit to Main then appears in Dev's
				// workspace as an integrated changeset holding both items.
				Stream oDev = oMain.Repository.Streams.CreateNew(oMain, null, null, "Dev", "");
				Assert.True(oDev.CreateWorkspace("", Path.Combine(oStore.Folder, "dev"), "dev"));
				Workspace oDevWS = ConnectionFactory.WorkspaceForPath(Path.Combine(oStore.Folder, "dev"));
				Assert.Empty(oDevWS.IntegratedChangesets);
				Assert.True(oLocal.Submit("more"));
				Changeset oInteg = oDevWS.IntegratedChangesets.GetLast();
				Assert.Equal("more", oInteg.Description);
				Assert.Equal(2, oInteg.Items.Count);
			}
		}

		[Fact]
		public void SubmittedChangesAreFound()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				File.WriteAllText(Path.Combine(oWS.Path, "a.txt"), "one");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.AddFile(Path.Combine(oWS.Path, "a.txt"));
					oTxn.Commit();
				}
				Assert.True(oWS.LocalChangesets.Default.Submit("first"));
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(Path.Combine(oWS.Path, "a.txt"));
					oTxn.Commit();
				}
				DateTime tImported = new DateTime(2020, 5, 6, 7, 8, 9);
				// SubmitAsImport records the given description, user and time instead of the
				// current ones, and the last changeset's Timestamp is checked against that time.
				Assert.True(oWS.LocalChangesets.Default.SubmitAsImport("imported", "bob", tImported));

				Changesets oChanges = oWS.Stream.SubmittedChangesets;
				// There are three changesets: the one the stream starts with
				// (EmptyChangesetIsNotSubmitted sees it alone), the first submit named Main@2, and
				// the import.
				Assert.Equal(3, oChanges.Count);
				Changeset oFirst = oChanges.ByName("Main@2");
				Assert.Equal("first", oFirst.Description);
				Assert.Same(oWS.Stream, oFirst.Stream);
				Assert.Equal(tImported, oChanges.GetLast().Timestamp);
				Assert.Equal("imported", oWS.Repository.SubmittedChangeset(oChanges.GetLast().Id).Description);
				Assert.Equal(oFirst.Id, oWS.Repository.SubmittedChangeset("Main@2").Id);
				Assert.Equal(oFirst.Id, oChanges.ById(oFirst.Id).Id);
				foreach (ChangeItem oItem in oFirst.Items)
				{
					Assert.Equal("a.txt", oItem.Path);
					Assert.Equal(SDK.TPCMChangeItemType.pcmAdd, oItem.Type);
					Assert.Equal(1u, oItem.LocalNewRevision);
				}
			}
		}

		[Fact]
		public void EmptyChangesetIsNotSubmitted()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				Assert.False(oWS.LocalChangesets.Default.Submit("nothing"));
				// A submit with nothing pending returns false and adds nothing, so the stream
				// keeps only the changeset it was created with.
				Assert.Single(oWS.Stream.SubmittedChangesets);
			}
		}

		[Fact]
		public void UpdateSynchroniseAndCheckConsistency()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws1");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				Workspace oOther = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws2");
				string strA = Path.Combine(oWS.Path, "a.txt"), strOtherA = Path.Combine(oOther.Path, "a.txt");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(strA);
					oTxn.Commit();
					// The checkout and the check-in are committed separately within one
					// transaction. The check-in makes a changeset after Main@2, so Main@2 still
					// holds "one".
					File.WriteAllText(strA, "two");
					oTxn.CheckinFile(strA);
					oTxn.Commit();
				}
				SDK.TPCMReturnCode tRetCode;
				Assert.True(oOther.UpdateToLatest(out tRetCode));
				Assert.Equal("two", File.ReadAllText(strOtherA));
				// Synchronise moves the workspace to the named changeset, so the file goes back to
				// its content at that point.
				Assert.True(oOther.Synchronise("Main@2"));
				Assert.Equal("one", File.ReadAllText(strOtherA));
				Assert.True(oOther.CheckConsistency());
				File.WriteAllText(strOtherA, "changed");
				// Changing the file on disk without a checkout makes the consistency check fail.
				Assert.False(oOther.CheckConsistency());

				using (WorkspaceTxn oTxn = oOther.BeginTransaction())
				{
					oTxn.CheckoutFile(strOtherA);
					oTxn.Commit();
				}
				// With a.txt checked out over a local change, updating to the latest revision
				// stops and reports pcmHasConflicts through the out parameter.
				Assert.False(oOther.UpdateToLatest(out tRetCode));
				Assert.Equal(SDK.TPCMReturnCode.pcmHasConflicts, tRetCode);
			}
		}
	}
}
