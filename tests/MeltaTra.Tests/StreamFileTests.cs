/*
 * Tests browsing the files of a stream, their revisions and content, file types and custom
 * properties. Each test builds a workspace on the default connection through
 * StreamTests.NewWorkspace. Submit writes the file to disk and, in one transaction, adds it if new
 * or checks it out if known, checks it in and commits. Read drains a revision's Content to a
 * string. Several tests put rows straight into the store with Sql and expect the connection,
 * repository or stream lists to show them.
 */
using System;
using System.IO;
using MeltaTra.Client;
using Xunit;
using Stream = MeltaTra.Client.Stream;

namespace MeltaTra.Tests
{
	public class StreamFileTests
	{
		static string Read(StreamFileRev oRev)
		{
			// Disposing the reader also disposes the Content stream it wraps.
			using (StreamReader oReader = new StreamReader(oRev.Content))
				return oReader.ReadToEnd();
		}

		static void Submit(Workspace oWS, string strName, string strContent)
		{
			string strPath = Path.Combine(oWS.Path, strName);
			// Whether the file is new must be decided before it is written, since afterwards it
			// always exists.
			bool bNew = !File.Exists(strPath);
			// Creates subfolders such as src for nested names.
			Directory.CreateDirectory(Path.GetDirectoryName(strPath));
			File.WriteAllText(strPath, strContent);
			using (WorkspaceTxn oTxn = oWS.BeginTransaction())
			{
				Assert.Equal(TWSTxnResult.Success, bNew ? oTxn.AddFile(strPath) : oTxn.CheckoutFile(strPath));
				oTxn.CheckinFile(strPath);
				oTxn.Commit();
			}
		}

		[Fact]
		public void StreamFoldersAndFilesAreBrowsed()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				Submit(oWS, "a.txt", "one");
				Submit(oWS, Path.Combine("src", "b.cs"), "class B {}");
				Stream oStream = oWS.Stream;
				// Listed folders and files carry a leading '/', while a file looked up as
				// "src/b.cs" reports its path without one.
				Assert.Equal("/src", ((StreamFolder)Assert.Single(oStream.RootFolder.SubFolders)).Path);
				Assert.Equal("/a.txt", ((StreamFile)Assert.Single(oStream.RootFolder.Files)).Path);
				Assert.Equal("b.cs", ((StreamFile)Assert.Single(oStream.FolderByPath("/src").Files)).Name);
				StreamFile oB = oStream.FileByPath("src/b.cs");
				Assert.Equal("src/b.cs", oB.Path);
				// One submission gives head revision 1.
				Assert.Equal(1, oB.HeadRevNo);
				Assert.True(DateTime.UtcNow - oB.Timestamp < TimeSpan.FromMinutes(1));
				Assert.Null(oStream.FileByPath("none.txt"));
			}
		}

		[Fact]
		public void RevisionsGiveTheSubmittedContent()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				Submit(oWS, "a.txt", "one");
				Submit(oWS, "a.txt", "two");
				StreamFile oFile = oWS.Stream.FileByPath("a.txt");
				Assert.Equal("two", Read(oFile.Revisions.Head));
				Assert.Equal("one", Read(oFile.Revisions.ByRevision(1)));
				// A revision number the file never reached gives null.
				Assert.Null(oFile.Revisions.ByRevision(9));
				// The last changeset holds the second submission: base revision 1 and new content
				// "two".
				ChangeItem oItem = (ChangeItem)Assert.Single(oWS.Stream.SubmittedChangesets.GetLast().Items);
				Assert.Equal(1u, oItem.ServerBaseRevision.Revision);
				Assert.Equal("two", Read(oItem.ServerNewRevision));
				Submit(oWS, "a.txt", "three");
				using (WorkspaceTxn oTxn = oWS.BeginTransaction())
				{
					oTxn.CheckoutFile(Path.Combine(oWS.Path, "a.txt"));
					oTxn.Commit();
				}
				// After the third submit, a checkout's base in the default local changeset is the
				// head, "three".
				oItem = (ChangeItem)Assert.Single(oWS.LocalChangesets.Default.Items);
				Assert.Equal("three", Read(oItem.ServerBaseRevision));
			}
		}

		[Fact]
		public void FileTypesAreListedAndRecorded()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				// Rows with repos_id 0 are listed on the connection and rows with repos_id 1 on
				// the repository; the asserts show that neither list holds the other's type.
				oStore.Sql("INSERT INTO file_types(repos_id, type, filters) VALUES(0, 'text', '*.txt;*.md');" +
					"INSERT INTO file_types(repos_id, type, filters, flags) VALUES(1, 'csharp', '*.cs', 'exclusive');");
				Repository oRepos = oWS.Repository;
				Assert.Equal("text", ((FileType)Assert.Single(oRepos.Connection.FileTypes)).Type);
				Assert.Equal("csharp", ((FileType)Assert.Single(oRepos.FileTypes)).Type);
				// The repository lookup still finds the connection-level type "text".
				Assert.Equal("text", oRepos.LookupFileType("text").Type);
				Submit(oWS, "a.txt", "one");
				// a.txt matches the *.txt filter, so both the revision and the changeset item
				// record the type text.
				Assert.Equal("text", oWS.Stream.FileByPath("a.txt").Revisions.Head.FileType.Type);
				Assert.Equal("text", ((ChangeItem)Assert.Single(oWS.Stream.SubmittedChangesets.GetLast().Items)).FileType.Type);

				// a type with the exclusive flag locks a checkout against other workspaces
				Submit(oWS, "b.cs", "class B {}");
				Workspace oOther = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "other");
				// Both transactions are open together, and the first commits its checkout before
				// the second tries.
				using (WorkspaceTxn oTxn = oWS.BeginTransaction(), oOtherTxn = oOther.BeginTransaction())
				{
					oTxn.CheckoutFile(Path.Combine(oWS.Path, "b.cs"));
					oTxn.Commit();
					Assert.Equal(TWSTxnResult.CheckedOutExclusive, oOtherTxn.CheckoutFile(Path.Combine(oOther.Path, "b.cs")));
				}
			}
		}

		[Fact]
		public void CustomPropertiesAreListed()
		{
			using (Store oStore = new Store())
			{
				Workspace oWS = StreamTests.NewWorkspace(oStore, ConnectionFactory.Default, "ws");
				// repos 0 with stream 0 is connection-level, repos 1 with stream 0 is
				// repository-level, and stream 1 holds branch.
				oStore.Sql("INSERT INTO custom_properties(repos_id, stream_id, name, value) VALUES(0, 0, 'owner', 'ops'), (1, 0, 'team', 'core')," +
					" (1, 0, 'tier', 'gold'), (1, 1, 'branch', 'main');");
				CustomProperty oProperty = (CustomProperty)Assert.Single(oWS.Repository.Connection.CustomProperties);
				Assert.Equal("owner=ops", oProperty.Name + "=" + oProperty.Value);
				Assert.Equal(2, oWS.Repository.CustomProperties.Count);
				Assert.Equal("gold", oWS.Repository.CustomProperties.ByName("tier").Value);
				Assert.Equal("main", oWS.Stream.CustomProperties.ByName("branch").Value);
				// The stream list does not hold repository-level properties such as team.
				Assert.Null(oWS.Stream.CustomProperties.ByName("team"));
			}
		}
	}
}
