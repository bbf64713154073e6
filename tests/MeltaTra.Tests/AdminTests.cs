/*
 * Checks the administration side of the client against a Store. Licences and policy sets seeded by
 * SQL are read back through a Connection, client sessions are listed with their live or ended
 * state, and backup mode is begun, ended and snapshotted. Each test makes its own Store in a using
 * block, so its rows and connections end with that block.
 */
using System;
using System.Linq;
using MeltaTra.Client;
using Xunit;

namespace MeltaTra.Tests
{
	public class AdminTests
	{
		[Fact]
		public void StoredLicensesAndPoliciesAreListed()
		{
			using (Store oStore = new Store())
			{
				// Rows go in by raw SQL before any connection is made. Policy set 3 owns the one
				// policy, and the later lookups by id, name and description depend on that.
				oStore.Sql("INSERT INTO licenses(name, license_key, users, expires, state) VALUES('Server', 'K-1', '10', 1900000000, 'Valid');" +
					"INSERT INTO policy_sets(id, path, name, description) VALUES(3, '/', 'Default', 'Server policies');" +
					"INSERT INTO policies(policy_set_id, name, description, default_value, is_default) VALUES(3, 'NeedIssue', 'Submit needs an issue', 'yes', 1);");
				Connection oConnection = oStore.Connect();
				License oLicense = oConnection.Licenses.Cast<License>().Single();
				Assert.Equal(new[] { "Server", "K-1", "10", "Valid" }, new[] { oLicense.Name, oLicense.Key, oLicense.Users, oLicense.State });
				// Expires comes back as an unsigned number, hence the u suffix on the expected
				// value.
				Assert.Equal(1900000000u, oLicense.Expires);
				// The list claims no thread safety, and its SyncRoot can be locked as ICollection allows.
				Assert.False(oConnection.Licenses.IsSynchronized);
				lock (oConnection.Licenses.SyncRoot)
					Assert.Equal(1, oConnection.Licenses.Count);
				Assert.Equal("Default", oConnection.PolicySets.Cast<PolicySet>().Single().Name);
				PolicySet oSet = oConnection.PolicySets[3];
				Assert.Equal(1, oSet.Policies.Count);
				Assert.True(oSet.Policies.ByName("NeedIssue").DefaultBool);
				Assert.Equal("yes", oSet.Policies.ByDescription("Submit needs an issue").DefaultString);
				// An id with no policy set gives null rather than throwing.
				Assert.Null(oConnection.PolicySets.GetPolicySet(4));
			}
		}

		[Fact]
		public void ClientConnectionsAreListed()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				// A second session connects and disconnects at once, so the list holds one live
				// entry and one ended entry.
				oStore.Connect().Disconnect();
				ClientConnection[] aoConns = oConnection.ClientConnections.Cast<ClientConnection>().ToArray();
				Assert.Equal(2, oConnection.ClientConnections.Count);
				Assert.Equal("admin", aoConns[0].Name);
				Assert.NotEmpty(aoConns[0].Client);
				Assert.NotEmpty(aoConns[0].IPAddress);
				// Entries come back in connect order: the live first connection, then the ended
				// second one with a ConnCount of 2.
				Assert.Equal("Connected", aoConns[0].DiscTimeString);
				Assert.NotEqual("Connected", aoConns[1].DiscTimeString);
				Assert.Equal(2, aoConns[1].ConnCount);
			}
		}

		[Fact]
		public void BackupModeEndsAndSnapshotsAreMade()
		{
			using (Store oStore = new Store())
			{
				oStore.Sql("INSERT INTO users(name, password, permissions) VALUES('bob', 'pw', 1);");
				// A user stored with permissions 1 is not a backup admin, while the default admin
				// connection is.
				Assert.False(oStore.Connect("bob", "pw").IsBackupAdmin);
				Connection oConnection = oStore.Connect();
				Assert.True(oConnection.IsBackupAdmin);
				Assert.True(oConnection.BeginBackup());
				Assert.True(oConnection.EndBackup());
				// After EndBackup a new BeginBackup succeeds again, and MakeSnapshots is called
				// while backup mode is on.
				Assert.True(oConnection.BeginBackup());
				Assert.True(oConnection.MakeSnapshots());
			}
		}

		[Fact]
		public void SecondBeginBackupFails()
		{
			using (Store oStore = new Store())
			{
				Assert.True(oStore.Connect().BeginBackup());
				// Backup mode holds across connections: while one connection is in it, another
				// connection's BeginBackup returns false.
				Assert.False(oStore.Connect().BeginBackup());
			}
		}
	}
}
