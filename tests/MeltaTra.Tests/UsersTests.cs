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
				Assert.Equal("admin", oConnection.User.Name);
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
				Assert.True(oConnection.User.MapUserGroup("devs", false));
				Assert.Equal(oGroup.Id, oConnection.User.Groups[0]);
				Assert.True(oGroup.MapUserGroup("admin", true));
				Assert.Equal(0u, oConnection.User.Groups[0]);
			}
		}
	}
}
