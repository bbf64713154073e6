/*
 * Tests issue tracking against a store seeded by plain SQL rows. Workflow inserts one bug type
 * with its fields, states, actions and two nested views and only then connects, so the client
 * reads a finished workflow. Each test then creates repository Main, adds bugs through AddBug and
 * checks what the client reads back. Values are first staged with AddIssueValueForUpdate and then
 * written by UpdateIssueValues, whose boolean result decides whether the step took. Some tests
 * change rows with Sql in the middle of a test and expect the objects already loaded to follow the
 * new rows.
 */
using System;
using MeltaTra.Client;
using Xunit;

namespace MeltaTra.Tests
{
	public class IssueTests
	{
		// A bug workflow: Create (Title mandatory) opens it, Close closes it; views of repository 1.
		static Connection Workflow(Store oStore)
		{
			// Ref format BUG gives refs BUG1, BUG2 in creation order. Create ends in state 1
			// (Open) and needs field 1 (Title); Open allows only action 2 (Close) and fields '1
			// 2'; Priority is bounded 1 to 5. View 2 has view 1 as parent, which makes the path
			// Team/Open bugs.
			oStore.Sql("INSERT INTO issue_types(id, name, ref_format, creation_action, display_field, xrc) VALUES(1, 'Bug', 'BUG', 1, 1, '<form/>');" +
				"INSERT INTO issue_fields(id, type, name, value_type, max_chars) VALUES(1, 1, 'Title', 0, 20);" +
				"INSERT INTO issue_fields(id, type, name, value_type, default_value, min_value, max_value) VALUES(2, 1, 'Priority', 1, '3', 1, 5);" +
				"INSERT INTO issue_states(id, type, name, modifiable_fields, valid_actions) VALUES(1, 1, 'Open', '1 2', '2'), (2, 1, 'Closed', '', '');" +
				"INSERT INTO issue_actions(id, type, name, end_state, valid_end_users, mandatory_fields) VALUES(1, 1, 'Create', 1, '1', '1');" +
				"INSERT INTO issue_actions(id, type, name, end_state, valid_end_users, valid_operators) VALUES(2, 1, 'Close', 2, '1', '1');" +
				"INSERT INTO issue_views(id, repos, parent, name, view_type) VALUES(1, 1, 0, 'Team', 0);" +
				"INSERT INTO issue_views(id, repos, parent, name, filter_types, filter_states) VALUES(2, 1, 1, 'Open bugs', '1', '1');");
			return oStore.Connect();
		}

		static bool AddBug(Repository oRepos, string strTitle)
		{
			// Issues.Count stays 0 when the later UpdateIssueValues fails, so the new issue only
			// counts once its values are stored.
			Issue oIssue = oRepos.Issues.Add(oRepos.Connection.IssueTypes.ByName("Bug"), oRepos, null, "found", 0);
			// A null title leaves out field 1, the mandatory field of Create, so UpdateIssueValues
			// returns false.
			if (strTitle != null)
			{
				oIssue.AddIssueValueForUpdate(new IssueValue(1, strTitle));
			}
			// Priority 4 lies within 1 to 5; later tests read it back as Values[2].
			oIssue.AddIssueValueForUpdate(new IssueValue(2, "4"));
			return oIssue.UpdateIssueValues();
		}

		[Fact]
		public void WorkflowIsReadFromTheStore()
		{
			using (Store oStore = new Store())
			{
				IssueType oType = Workflow(oStore).IssueTypes.ByName("Bug");
				Assert.Equal("Create", oType.CreationAction.Name);
				Assert.Equal("Title", oType.DisplayField.Name);
				Assert.Equal("<form/>", oType.XrcString);
				// Both counts are 2 because the Resolution field is only added by a later test.
				Assert.Equal(2, oType.Actions.Count);
				Assert.Equal(2, oType.Fields.Count);
				IssueState oOpen = oType.States.ByName("Open");
				// valid_actions '2' resolves to the Close action, and modifiable_fields '1 2'
				// resolves to two fields.
				Assert.Equal("Close", oOpen.ValidActions[0].Name);
				Assert.Equal(2, oOpen.ModifiableFields.Count);
				IssueAction oClose = oType.Actions.ByName("Close");
				Assert.Equal("Closed", oClose.EndState.Name);
				// User id 1 is admin, the first user Store inserts.
				Assert.Equal("admin", oClose.ValidEndUsers[0].Name);
				Assert.Single(oClose.ValidOperators);
				Assert.Equal("Title", oType.CreationAction.MandatoryFields[0].Name);
				string strError = "";
				// '9' exceeds max_value 5, while '5' passes, so the upper bound is inclusive.
				Assert.False(oType.Fields.ByName("Priority").Validate("9", ref strError));
				Assert.True(oType.Fields.ByName("Priority").Validate("5", ref strError));
			}
		}

		[Fact]
		public void CreatedIssueIsRead()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Workflow(oStore).Repositories.CreateNew("Main");
				Assert.True(AddBug(oRepos, "Crash"));
				Assert.True(AddBug(oRepos, "Hang"));
				Assert.Equal(2, oRepos.Issues.All().Count);
				// The second bug gets the sequence number 2 after the BUG prefix.
				Issue oIssue = oRepos.Issues.ByRef("BUG2");
				Assert.Equal("BUG2", oRepos.Issues.ById(oIssue.Id).Ref);
				Assert.Equal("Bug", oIssue.Type.Name);
				// The creation action's end_state 1 puts a new issue in Open.
				Assert.Equal("Open", oIssue.State.Name);
				Assert.Equal("Hang", oIssue.FieldByName("Title", true).Value);
				// Title and Priority are the two values AddBug stored.
				Assert.Equal(2, oIssue.Values.Count);
				Assert.Equal("admin", oIssue.Owner.Name);
			}
		}

		[Fact]
		public void IssueWithoutMandatoryValueIsNotCreated()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Workflow(oStore).Repositories.CreateNew("Main");
				Assert.False(AddBug(oRepos, null));
				Assert.Equal(0, oRepos.Issues.Count);
			}
		}

		[Fact]
		public void IssueIsUpdatedAndActedOn()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Workflow(oStore).Repositories.CreateNew("Main");
				AddBug(oRepos, "Crash");
				Issue oIssue = oRepos.Issues.ByRef("BUG1");
				// AbortUpdate discards the staged priority '1', so Values[2] still reads '4'
				// afterwards.
				oIssue.AddIssueValueForUpdate(new IssueValue(2, "1"));
				oIssue.AbortUpdate();
				oIssue.AddIssueValueForUpdate(new IssueValue(1, "Crash on start"));
				Assert.True(oIssue.UpdateIssueValues());
				Assert.Equal("Crash on start", oIssue.Values[1].Value);
				Assert.Equal("4", oIssue.Values[2].Value);
				IssueAction oClose = oIssue.Type.Actions.ByName("Close");
				// Close with an empty mandatory Resolution is refused.
				oStore.Sql("INSERT INTO issue_fields(id, type, name, value_type) VALUES(3, 1, 'Resolution', 0); UPDATE issue_actions SET mandatory_fields = '3' WHERE id = 2;");
				// Field 3 is now mandatory for Close and has no value yet, so the action fails and
				// the stored state stays Open.
				Assert.False(oIssue.PerformAction(oClose, null, "fixed", 0));
				Assert.Equal("Open", oRepos.Issues.ById(oIssue.Id).State.Name);
				oIssue.AddIssueValueForUpdate(new IssueValue(3, "Fixed"));
				Assert.True(oIssue.UpdateIssueValues());
				Assert.True(oIssue.PerformAction(oClose, null, "fixed", 0));
				Assert.Equal("Closed", oRepos.Issues.ById(oIssue.Id).State.Name);
				// Closed lists no valid actions, so a fresh read of the issue refuses Close again.
				Assert.False(oRepos.Issues.ById(oIssue.Id).PerformAction(oClose, null, "again", 0));
				Assert.Null(oIssue.Changeset());

				// An action that lists no valid end users keeps the issue's owner.
				oStore.Sql("UPDATE issue_actions SET valid_end_users = '' WHERE id = 2;");
				// Close still needs Resolution, so the second bug gets that value before it is
				// closed.
				AddBug(oRepos, "Hang");
				Issue oHang = oRepos.Issues.ByRef("BUG2");
				oHang.AddIssueValueForUpdate(new IssueValue(3, "Fixed"));
				Assert.True(oHang.UpdateIssueValues());
				Assert.True(oHang.PerformAction(oHang.Type.Actions.ByName("Close"), null, "fixed", 0));
				Assert.Equal("admin", oRepos.Issues.ById(oHang.Id).Owner.Name);
			}
		}

		[Fact]
		public void ViewsListTheIssuesTheirFilterSelects()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = Workflow(oStore).Repositories.CreateNew("Main");
				AddBug(oRepos, "Crash");
				AddBug(oRepos, "Hang");
				Issue oIssue = oRepos.Issues.ByRef("BUG1");
				// Closing BUG1 leaves only BUG2 matching the view's filter of type 1 and state 1.
				oIssue.PerformAction(oIssue.Type.Actions.ByName("Close"), null, "fixed", 0);
				IssueView oView = oRepos.IssueViews.ByPath("Team/Open bugs");
				Assert.Equal(1, oView.Issues.Count);
				// Looking the view up by id gives the same single issue as the view's own list.
				Issues oIssues = oRepos.IssuesByView(oView.Id);
				foreach (Issue oOpen in oIssues)
				{
					Assert.Equal("BUG2", oOpen.Ref);
				}
				Assert.Equal(1, oIssues.Count);
				// A list walked with no other reference to it stays alive until the walk ends.
				int nAll = 0;
				foreach (Issue oAny in oRepos.Issues.All())
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
					nAll++;
				}
				// All applies no state filter, so the closed BUG1 is counted too.
				Assert.Equal(2, nAll);
				Assert.Equal(1, oRepos.Issues.ByView("Open bugs").Count);
				// An unknown view name gives an empty list rather than null.
				Issues oNone = oRepos.Issues.ByView("Nothing");
				Assert.Equal(0, oNone.Count);
				Assert.Empty(oNone);
			}
		}
	}
}
