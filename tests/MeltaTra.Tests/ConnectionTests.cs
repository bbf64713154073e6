/*
 * Tests how connections are stored, opened and refused: the stored connection rows, the
 * permissions a login is granted, a login with a wrong password, and repository creation with a
 * duplicate name.
 */
using System;
using MeltaTra.Client;
using Xunit;

namespace MeltaTra.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void StoredConnectionsAreListed()
		{
			using (Store oStore = new Store())
			{
				oStore.Sql("INSERT INTO connections(id, server, port, user, password) VALUES(5, 'other', 1, 'admin', 'secret');");
				// The Store already holds the default localhost connection, so one inserted row
				// makes two.
				Assert.Equal(2, ConnectionFactory.All.Count);
				Assert.Equal("localhost", ConnectionFactory.Default.Server);
				Assert.True(ConnectionFactory.Default.IsDefault);
				Assert.Equal("other", ConnectionFactory.ById(5).Server);
				Assert.Equal(5u, ConnectionFactory.ByServer("other").Id);
			}
		}

		[Fact]
		public void ConnectGivesTheStoredPermissions()
		{
			using (Store oStore = new Store())
			{
				// The test expects this stored permissions value to grant repository and issue
				// admin, but not user admin.
				oStore.Sql("INSERT INTO users(name, password, permissions) VALUES('bob', 'pw', 264);");
				Connection oConnection = oStore.Connect("bob", "pw");
				Assert.True(oConnection.IsConnected());
				Assert.True(oConnection.IsRepositoryAdmin);
				Assert.True(oConnection.IsIssueAdmin);
				Assert.False(oConnection.IsUserAdmin);
				Assert.Equal("localhost[bob:password]", oConnection.ConnectionString);
			}
		}

		[Fact]
		public void WrongPasswordDoesNotConnect()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = new Connection("localhost", 7777, SDK.TPCMAuthType.pcmauthPassword, "admin", "wrong");
				Assert.False(oConnection.Connect());
				Assert.False(oConnection.IsConnected());
				// On a connection whose login failed, reading the repository count throws
				// EServerDisconnected instead of returning a number.
				Assert.Throws<EServerDisconnected>(() => oConnection.Repositories.Count);
			}
		}

		[Fact]
		public void CreatedRepositoryIsListed()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				Repository oRepos = oConnection.Repositories.CreateNew("Main");
				Assert.NotNull(oRepos);
				Assert.Equal(1, oConnection.Repositories.Count);
				Assert.Same(oRepos, oConnection.Repositories.ById(oRepos.Id));
				// A second repository with the same name gives null rather than a duplicate.
				Assert.Null(oConnection.Repositories.CreateNew("Main"));
			}
		}
	}
}
