/*
 * Covers users and groups on a fresh store: adding, finding, logging in as and deleting users,
 * mapping users into groups, and group membership deciding who may act on an issue.
 */
using System;
using System.Linq;
using MeltaTra.Client;
using Xunit;

namespace MeltaTra.Tests
{
	public class UsersTests
	{
		[Fact]
		public void AddedUserIsListedAndLogsIn()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				// Admin is the only user in a fresh store, which is why one added user brings the
				// count to 2.
				Assert.Equal("admin", oConnection.User.Name);
				// The test relies only on the new user getting an id, keeping its email and
				// logging in with its password.
				UserOrGroup oUser = oConnection.Users.Add("carol", "pw", "Carol", "carol@example.org", "", "", true, false);
				Assert.NotNull(oUser);
				Assert.Equal(2, oConnection.Users.Count);
				Assert.Equal("carol@example.org", oConnection.Users.ById(oUser.Id).Email);
				Assert.Equal("carol", oStore.Connect("carol", "pw").User.Name);
				Assert.True(oUser.Delete());
				Assert.Null(oConnection.Users.ByName("carol"));
			}
		}

		[Fact]
		public void DeletingAnUnknownUserFails()
		{
			using (Store oStore = new Store())
			{
				// Id 99 matches no user in a fresh store, so Delete returns false.
				UserOrGroup oUser = new UserOrGroup(99, oStore.Connect());
				Assert.False(oUser.Delete());
			}
		}

		[Fact]
		public void UserIsMappedIntoGroup()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				UserOrGroup oGroup = oConnection.Groups.Add("devs", "Developers");
				Assert.True(oGroup.IsGroup);
				Assert.Equal("Developers", oConnection.Groups.Cast<UserOrGroup>().Single().Desc);
				// Mapping the current user into devs puts the group's id first in that user's
				// Groups list.
				Assert.True(oConnection.User.MapUserGroup("devs", false));
				Assert.Equal(oGroup.Id, oConnection.User.Groups[0]);
				// Called from the group's side with true, the mapping of admin is undone: the
				// user's first group entry then reads 0, not the group's id.
				Assert.True(oGroup.MapUserGroup("admin", true));
				Assert.Equal(0u, oConnection.User.Groups[0]);
			}
		}

		[Fact]
		public void GroupMembersMayActOnTheGroupsIssues()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				UserOrGroup oGroup = oConnection.Groups.Add("devs", "");
				oConnection.Users.Add("carol", "pw", "", "", "", "", true, false).MapUserGroup("devs", false);
				// ?1 is bound to the group's id, so the Bug type's Create action may end with the
				// group as assignee and only group members may perform Close.
				oStore.Sql("INSERT INTO issue_types(id, name, ref_format, creation_action) VALUES(1, 'Bug', 'BUG', 1);" +
					"INSERT INTO issue_states(id, type, name, valid_actions) VALUES(1, 1, 'Open', '2'), (2, 1, 'Closed', '');" +
					"INSERT INTO issue_actions(id, type, name, end_state, valid_end_users, valid_operators) VALUES" +
					"(1, 1, 'Create', 1, ?1, ''), (2, 1, 'Close', 2, '', ?1);", oGroup.Id);
				Repository oRepos = oConnection.Repositories.CreateNew("Main");
				IssueType oType = oConnection.IssueTypes.ByName("Bug");
				// The issue is created with the group passed as the issue's user or group.
				Issue oIssue = oRepos.Issues.Add(oType, oRepos, oGroup, "found", 0);
				UserOrGroup oCarol = oConnection.Users.ByName("carol");
				// Only a devs member may Close; admin is not in devs, so it fails both this check
				// and the modify check.
				Assert.True(oCarol.CanPerformAction(oType.Actions.ByName("Close")));
				Assert.False(oConnection.User.CanPerformAction(oType.Actions.ByName("Close")));
				Assert.True(oCarol.CanModifyIssue(oIssue));
				Assert.False(oConnection.User.CanModifyIssue(oIssue));
			}
		}
	}
}
