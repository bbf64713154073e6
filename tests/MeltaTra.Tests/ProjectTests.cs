/*
 * Tests the project plan, whose projects, folders, versions, releases, features and tasks are all
 * rows of the project_items table. Plan connects, creates repository Main and then inserts PLAN,
 * so the rows point at that repository through repos 1 and at each other through parent, project
 * and version. The tests read this tree through the client, add items, change and move them, and
 * create streams from them. They also link a task to a submitted changeset. Each Assert.Single
 * result is cast to ProjectItem before its members are read.
 */
using System.IO;
using MeltaTra.Client;
using Xunit;
using Stream = MeltaTra.Client.Stream;

namespace MeltaTra.Tests
{
	public class ProjectTests
	{
		// Project Alpha at the top, Beta in folder Team; Alpha holds version V1 (with release R1 and
		// feature F1, whose task T1 admin owns), version folder Old and task folder TF with the
		// closed task T2.
		const string PLAN = "INSERT INTO project_items(id, repos, parent, project, version, type, state, name, owner, create_stream) VALUES" +
			"(1, 1, 0, 0, 0, 5, 0, 'Team', 0, 0), (2, 1, 0, 0, 0, 0, 0, 'Alpha', 0, 0), (3, 1, 1, 0, 0, 0, 0, 'Beta', 0, 0)," +
			"(4, 1, 2, 2, 0, 1, 0, 'V1', 0, 1), (5, 1, 2, 2, 0, 5, 0, 'Old', 0, 0), (6, 1, 4, 2, 4, 4, 0, 'R1', 0, 0)," +
			"(7, 1, 4, 2, 4, 2, 0, 'F1', 0, 1), (8, 1, 2, 2, 0, 2, 0, 'TF', 0, 0), (9, 1, 7, 2, 4, 3, 0, 'T1', 1, 0)," +
			"(10, 1, 8, 2, 0, 3, 2, 'T2', 0, 0);";

		/// <summary>
		/// Main is created before PLAN is inserted, so it is the repository that repos 1 in the
		/// rows names.
		/// </summary>
		static Repository Plan(Store oStore)
		{
			Connection oConnection = oStore.Connect();
			Repository oRepos = oConnection.Repositories.CreateNew("Main");
			oStore.Sql(PLAN);
			return oRepos;
		}

		[Fact]
		public void PlanIsRead()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Plan(oStore);
				// Only Alpha counts as a top-level project; Beta has parent 1, the folder Team.
				Assert.Equal("Alpha", ((ProjectItem)Assert.Single(oRepos.Projects)).Name);
				// The recursive list also takes in Beta inside Team, which gives 2.
				Assert.Equal(2, oRepos.ProjectsRecursive.Count);
				ProjectFolder oTeam = (ProjectFolder)oRepos.ProjectFolders.ByName("Team");
				Assert.Equal(3u, oTeam.Projects.ByName("Beta").Id);
				// With a null parent the top level holds the folder Team and the project Alpha.
				Assert.Equal(2, oRepos.ProjectChildren(null, 0x9FFF, 0).Count);

				Project oAlpha = (Project)oRepos.Projects.ByName("Alpha");
				// Alpha's direct children are V1, Old and TF, the rows with parent 2; the
				// recursive walk adds R1, F1, T1 and T2, which gives 7.
				Assert.Equal(3, oAlpha.Children(0x9FFF, 0).Count);
				Assert.Equal(7, oAlpha.Children(0x9FFF, SDK.StreamDataRecurse).Count);
				ProjectItem oV1 = oAlpha.Versions.ByName("V1");
				Assert.Equal("Old", oAlpha.VersionFolders.ByName("Old").Name);
				Assert.Equal("TF", oAlpha.TaskFolders.ByName("TF").Name);
				// Old is a folder, so V1 is the only version.
				Assert.Single(oAlpha.VersionsRecursive);
				Assert.Equal("R1", oV1.Releases.ByName("R1").Name);
				Assert.IsType<Feature>(oV1.Features.ByName("F1"));
				Assert.Single(oAlpha.FeaturesRecursive);
				// Neither task sits directly under Alpha; T1 hangs under F1 and T2 under TF, and
				// both show up recursively.
				Assert.Empty(oAlpha.Tasks);
				Assert.Equal(2, oAlpha.TasksRecursive.Count);

				// T1 has owner 1, the admin user.
				Assert.Equal("T1", oRepos.MyTasks(false).ByName("T1").Name);
				// Admin joins group 10001, which now owns T2, and T2's state is reset to 0.
				oStore.Sql("INSERT INTO user_groups(user_id, group_id) VALUES(1, 10001); UPDATE project_items SET owner = 10001, state = 0 WHERE id = 10;");
				// With true the group-owned T2 counts as well, giving 2; with false only T1
				// counts, as the check on Alpha shows.
				Assert.Equal(2, oRepos.MyTasks(true).Count);
				Assert.Single(oAlpha.MyTasks(false));

				ProjectItem oT1 = oRepos.ProjectItemById(9);
				Assert.IsType<Task>(oT1);
				Assert.Equal("F1", oT1.Parent.Name);
				Assert.Equal("Alpha", oT1.Project.Name);
				Assert.Equal("V1", oT1.Version.Name);
				// Beta's parent is the folder Team, not a project.
				Assert.Equal("Team", oRepos.ProjectItemById(3).Parent.Name);
				Assert.Null(oRepos.ProjectItemById(99));
			}
		}

		[Fact]
		public void AddedItemsAreListed()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = oStore.Connect().Repositories.CreateNew("Main");
				// Alpha is inserted with only repos, type and name, so every other column keeps
				// its default.
				oStore.Sql("INSERT INTO project_items(repos, type, name) VALUES(1, 0, 'Alpha');");
				ProjectFolder oTeam = oRepos.ProjectFolders.AddFolder("Team");
				// AddFolder on a folder's own ProjectFolders makes that folder the new item's
				// parent.
				Assert.Equal("Team", oTeam.ProjectFolders.AddFolder("Sub").Parent.Name);
				Assert.Equal("Sub", ((ProjectItem)Assert.Single(oTeam.ProjectFolders)).Name);

				Project oAlpha = (Project)oRepos.Projects.ByName("Alpha");
				ProjectItem oV1 = oAlpha.Versions.AddVersion("V1", null);
				VersionFolder oOld = oAlpha.VersionFolders.AddFolder("Old");
				TaskFolder oTF = oAlpha.TaskFolders.AddFolder("TF");
				Feature oF1 = oV1.Features.AddFeature("F1");
				Task oT1 = oF1.Tasks.AddTask("T1", "first");
				// Only V1, Old and TF are direct children of Alpha; F1 and T1 sit deeper.
				Assert.Equal(3, oAlpha.Children(0x9FFF, 0).Count);
				Assert.Equal(oOld.Id, oAlpha.VersionFolders.ByName("Old").Id);
				Assert.IsType<TaskFolder>(oAlpha.TaskFolders.ById(oTF.Id));
				Assert.Equal(oF1.Id, oV1.Features.ByName("F1").Id);
				// T1 takes its version from the feature it was added to.
				Assert.Equal("V1", oT1.Version.Name);

				// A fresh read from the store proves the description, links and Open state were
				// stored.
				ProjectItem oRead = oRepos.ProjectItemById(oT1.Id);
				Assert.Equal("first", oRead.Description);
				Assert.Equal("F1", oRead.Parent.Name);
				Assert.Equal(oV1.Id, oRead.Version.Id);
				Assert.Equal(oAlpha.Id, oRead.Project.Id);
				Assert.Equal(SDK.TStreamDataState.Open, oRead.State);
			}
		}

		[Fact]
		public void ItemsChangeAndMove()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Plan(oStore);
				ProjectItem oT2 = oRepos.ProjectItemById(10);
				oT2.Name = "T2b";
				oT2.Description = "second";
				oT2.Priority = 3;
				oT2.Url = "http://tracker/2";
				// Assigning T2 to user 1 makes it the second task in MyTasks(false).
				Assert.True(oT2.Assign(1));
				Assert.Equal(2, oRepos.MyTasks(false).Count);
				ProjectItem oTeam = oRepos.ProjectItemById(1);
				oTeam.Owner = oT2.Owner;
				Assert.Equal("admin", oTeam.Owner.Name);
				oT2.Owner = null;
				Assert.Null(oT2.Owner);
				oTeam.Owner = oRepos.Connection.Groups.Add("devs", "");
				Assert.Equal("devs", oRepos.ProjectItemById(1).Owner.Name);
				// Each setter above writes to the store, which this fresh read confirms.
				ProjectItem oRead = oRepos.ProjectItemById(10);
				Assert.Equal("T2b", oRead.Name);
				Assert.Equal("second", oRead.Description);
				Assert.Equal(3, oRead.Priority);
				Assert.Equal("http://tracker/2", oRead.Url);
				// T2 starts with state 2 in PLAN and reads back as Open after these changes.
				Assert.Equal(SDK.TStreamDataState.Open, oRead.State);
				// Complete, Close and Reject each return true and store their state, Reject even
				// after Close.
				Assert.True(oT2.Complete());
				Assert.Equal(SDK.TStreamDataState.Completed, oRepos.ProjectItemById(10).State);
				Assert.True(oT2.Close());
				Assert.Equal(SDK.TStreamDataState.Closed, oRepos.ProjectItemById(10).State);
				Assert.True(oT2.Reject());
				Assert.Equal(SDK.TStreamDataState.Rejected, oRepos.ProjectItemById(10).State);

				ProjectItem oT1 = oRepos.ProjectItemById(9);
				// Moving T1 under TF, which has no version, clears T1's version.
				oT1.Parent = oT2.Parent;
				Assert.Null(oRepos.ProjectItemById(9).Version);
				// Setting the version to V1 moves T1 back under V1, id 4.
				oT1.Version = oRepos.ProjectItemById(4).Version;
				Assert.Equal(4u, oRepos.ProjectItemById(9).Parent.Id);
				oT1.Version = null;
				oT1.Project = oRepos.ProjectItemById(3).Project;
				Assert.Equal("Beta", oRepos.ProjectItemById(9).Project.Name);
				// A null parent lifts Beta out of Team, so the top level then holds two projects.
				oRepos.ProjectItemById(3).Parent = null;
				Assert.Equal(2, oRepos.Projects.Count);
			}
		}

		[Fact]
		public void MoveUnderMissingParentIsRefused()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Plan(oStore);
				ProjectItem oT1 = oRepos.ProjectItemById(9);
				ProjectItem oTF = oRepos.ProjectItemById(8);
				// The row of TF is deleted while oTF is still loaded.
				oStore.Sql("DELETE FROM project_items WHERE id = 8;");
				// The move to the missing parent does not take: both the object and the stored row
				// keep parent 7, F1.
				oT1.Parent = oTF;
				Assert.Equal("F1", oT1.Parent.Name);
				Assert.Equal(7u, oRepos.ProjectItemById(9).Parent.Id);
			}
		}

		[Fact]
		public void ItemStreamsAndMerge()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Plan(oStore);
				Stream oMain = oRepos.Streams.CreateNew(null, null, null, "Main", "");
				// Linking Alpha to stream 1 (Main) makes the streams of its items children of
				// Main.
				oStore.Sql("UPDATE project_items SET stream = 1 WHERE id = 2;");
				Project oAlpha = (Project)oRepos.ProjectItemById(2);
				ProjectItem oV1 = oAlpha.Versions.ByName("V1");
				// Versions get streams under their parent's stream: V1 under Main, and V2, made
				// with V1's version, under V1.
				Assert.Equal("Main/V1", oV1.CreateStream().StreamPath);
				Assert.Equal("Main/V1/V2", oAlpha.Versions.AddVersion("V2", oV1.Version).CreateStream().StreamPath);
				// A release added straight to Alpha gets its stream directly under Main.
				Assert.Equal("Main/R2", oAlpha.Releases.AddRelease("R2").Stream.StreamPath);

				Feature oF2 = oAlpha.Features.AddFeature("F2");
				Stream oF2Stream = oF2.CreateStream();
				// The new stream links back to the feature it was made for.
				Assert.Equal(oF2.Id, oF2Stream.ProjectItem.Id);
				string strPath = Path.Combine(oStore.Folder, "f2");
				Assert.True(oF2Stream.CreateWorkspace("", strPath, "f2"));
				// The change is submitted in a workspace of the feature's stream only.
				StreamTests.AddAndSubmit(ConnectionFactory.WorkspaceForPath(strPath), "a.txt", "one");
				// CompleteAndMerge marks F2 Completed and brings its change into Main, so a fresh
				// workspace of Main holds a.txt with content one.
				Assert.Equal(SDK.TPCMReturnCode.pcmSuccess, oF2.CompleteAndMerge());
				Assert.Equal(SDK.TStreamDataState.Completed, oRepos.ProjectItemById(oF2.Id).State);
				strPath = Path.Combine(oStore.Folder, "main");
				Assert.True(oMain.CreateWorkspace("", strPath, "main"));
				Assert.Equal("one", File.ReadAllText(Path.Combine(strPath, "a.txt")));
			}
		}

		[Fact]
		public void TaskLinksSubmittedChange()
		{
			using (Store oStore = new Store())
			{
				// Default is the connection Store stored with is_default 1.
				Connection oConnection = ConnectionFactory.Default;
				Workspace oWS = StreamTests.NewWorkspace(oStore, oConnection, "ws");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				// PLAN goes in after the workspace created repository Main, so its rows belong to
				// it.
				oStore.Sql(PLAN);
				// Item 8 is TF.
				Task oT3 = oWS.Repository.ProjectItemById(8).Tasks.AddTask("T3", "");
				SubmittedChangeset oChange = (SubmittedChangeset)oWS.Stream.SubmittedChangesets.GetLast();
				Assert.True(oT3.AssociateChangeset(oChange));
				Assert.Equal(oT3.Id, ((ProjectItem)Assert.Single(oChange.LinkedProjectItems)).Id);
				// Only the submitted changeset is linked; the workspace's default local changeset
				// lists no items.
				Assert.Empty(oWS.LocalChangesets.Default.LinkedProjectItems);
			}
		}
	}
}
