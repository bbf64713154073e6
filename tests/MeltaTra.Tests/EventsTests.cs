/*
 * Tests system events and related server calls. Handlers set on one connection receive events
 * raised by other connections or inserted into the sysevents table. WaitForSysEvent returns false
 * and runs OnIdle once nothing is pending, and WakeUpSysEvents ends the looping wait on another
 * thread. The file also covers custom action replies written back to the store, the event log,
 * server plugin request, status and settings, plugin id mapping and the message handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MeltaTra.Client;
using Xunit;

namespace MeltaTra.Tests
{
	public class EventsTests
	{
		[Fact]
		public void OtherConnectionsEventsAreHandled()
		{
			using (Store oStore = new Store())
			{
				Connection oWaiter = oStore.Connect();
				List<string> arrSeen = new List<string>();
				// Each handler appends one line to arrSeen, so the order of all events can be
				// checked at once. Address and time are reduced to booleans to keep the expected
				// strings fixed.
				oWaiter.OnUserConnected = e => arrSeen.Add("connected from " + (e.Address == Environment.MachineName) + " " + (e.DateAndTime.Year > 2000));
				oWaiter.OnReposCreated = e => arrSeen.Add("created " + e.RepositoryName);
				oWaiter.OnStreamCreated = e => arrSeen.Add("created " + e.Stream.StreamPath + " in " + e.Repository.Name);
				oWaiter.OnChangeSubmitted = e => arrSeen.Add("submitted " + e.Changeset.Description + " to " + e.Stream.StreamPath + " in " + e.Repository.Name);
				oWaiter.OnAutoMergeFailed = e => arrSeen.Add("merge of " + e.Changeset.Description + " from " + e.MergeStream.StreamPath + " failed");
				Workspace oWS = StreamTests.NewWorkspace(oStore, oStore.Connect(), "ws");
				StreamTests.AddAndSubmit(oWS, "a.txt", "one");
				// The waiter's own repository creation is absent from the expected list, so it
				// reaches no handler.
				oWaiter.Repositories.CreateNew("Own");
				// A row put straight into sysevents is delivered too. This one is expected in
				// OnAutoMergeFailed, with the changeset Main@2 and Main as merge stream.
				oStore.Sql("INSERT INTO sysevents(type, time, repos, stream, merge_stream, change_id) VALUES(14, strftime('%s', 'now'), 'Main', 'Main', 'Main', 'Main@2');");
				// WaitForSysEvent returns true while it handles events, so the empty loop drains
				// everything pending before the assert.
				while (oWaiter.WaitForSysEvent())
				{
				}
				Assert.Equal(new[] { "connected from True True", "created Main", "created Main in Main", "connected from True True", "submitted Checked in a.txt to Main in Main", "merge of Checked in a.txt from Main failed" }, arrSeen);

				// A stream of a repository that the waiter's list doesn't hold yet is found without a reconnect.
				arrSeen.Clear();
				// Comparing the session count before and after shows that finding the new
				// repository's stream opens no extra client connection.
				string strSessions = oStore.Sql("SELECT COUNT(*) FROM client_connections;");
				// Late and its Dev stream are created on another connection after the waiter has
				// already loaded its repository list.
				oWS.Repository.Connection.Repositories.CreateNew("Late").Streams.CreateNew(null, null, null, "Dev", "");
				while (oWaiter.WaitForSysEvent())
				{
				}
				Assert.Equal(new[] { "created Late", "created Dev in Late" }, arrSeen);
				Assert.Equal(strSessions, oStore.Sql("SELECT COUNT(*) FROM client_connections;"));
			}
		}

		[Fact]
		public void WaitWithNoEventRunsOnIdle()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				int nIdle = 0;
				oConnection.OnIdle = () => nIdle++;
				// With no pending event, the wait calls OnIdle once and returns false.
				Assert.False(oConnection.WaitForSysEvent());
				Assert.Equal(1, nIdle);
			}
		}

		[Fact]
		public void WakeUpEndsWaitForSysEvents()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				int nConnected = 0;
				ManualResetEvent oHandled = new ManualResetEvent(false);
				oConnection.OnUserConnected = e => { nConnected++; oHandled.Set(); };
				// WaitForSysEvents keeps waiting on its own thread until it is woken.
				Thread oThread = new Thread(oConnection.WaitForSysEvents);
				oThread.Start();
				oStore.Connect();
				// The wake comes once the waiting thread has handled the event, so it can't be lost.
				Assert.True(oHandled.WaitOne(10000));
				oConnection.WakeUpSysEvents();
				// The thread ending within the timeout shows the wake ended the loop. A count of 1
				// shows the single connect was handled once.
				Assert.True(oThread.Join(2000));
				Assert.Equal(1, nConnected);
			}
		}

		[Fact]
		public void CustomActionIsAnswered()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				oConnection.Repositories.CreateNew("Main");
				string strAction = null;
				// The handler takes the event by ref and fills in Handled, Success and Message,
				// which are stored as the reply row.
				oConnection.OnCustomAction = (ref CustomActionEvent e) =>
				{
					strAction = e.Action + " on " + e.Repository.Name;
					e.Handled = true;
					e.Success = true;
					e.Message = "Built";
				};
				// This row names a user and repository, so e.Repository resolves to Main. The
				// second row leaves them out.
				oStore.Sql("INSERT INTO sysevents(type, time, user, repos, custom_action, custom_action_id) VALUES(13, strftime('%s', 'now'), 'admin', 'Main', 'Build', 7);");
				Assert.True(oConnection.WaitForSysEvent());
				// Without a handler the second action is still answered, with a reply of zeros and
				// an empty message, as the final query shows.
				oConnection.OnCustomAction = null;
				oStore.Sql("INSERT INTO sysevents(type, custom_action, custom_action_id) VALUES(13, 'Deploy', 8);");
				Assert.True(oConnection.WaitForSysEvent());
				Assert.Equal("Build on Main", strAction);
				Assert.Equal("7|1|1|Built\n8|0|0|\n", oStore.Sql("SELECT custom_action_id, handled, success, message FROM custom_action_replies ORDER BY id;"));
			}
		}

		[Fact]
		public void EventLogListsTheEvents()
		{
			using (Store oStore = new Store())
			{
				Connection oConnection = oStore.Connect();
				oConnection.Repositories.CreateNew("Main");
				// The connect and the repository creation each log one entry, in that order, and
				// the minutes since each event round to 0.
				Assert.Equal(2, oConnection.Events.Count);
				List<string> arrLog = new List<string>();
				foreach (Event oEvent in oConnection.Events)
				{
					arrLog.Add(oEvent.User + ": " + oEvent.Type + ": " + oEvent.Description + " " + (DateTime.UtcNow - oEvent.Time).TotalMinutes.ToString("0"));
				}
				Assert.Equal(new[] { "admin: User connected:  0", "admin: Repository created: Main 0" }, arrLog);
			}
		}

		[Fact]
		public void ServerPluginKeepsRequestStatusAndSettings()
		{
			using (Store oStore = new Store())
			{
				// These settings rows supply the port, plugin password and plugin path that
				// ServerPlugin and Connection read back below.
				oStore.Sql("INSERT INTO settings(name, value) VALUES('port', '7777'), ('plugin_password', '1234'), ('plugin_path', '/srv/plugins');");
				uint nID;
				// AddPlugin returns its id through nID, and the request, status and connection
				// calls below use that id.
				Assert.Equal(SDK.TPCMReturnCode.pcmSuccess, ServerPlugin.AddPlugin("Tracker.dll", "Tracker.Plugin", "tracker", out nID));
				Assert.Equal(SDK.TPCMReturnCode.pcmSuccess, ServerPlugin.SetPluginRequest(nID, SDK.TPCMPluginRequest.pluginRequestStart));
				Assert.Equal(SDK.TPCMReturnCode.pcmSuccess, ServerPlugin.SetPluginStatus(nID, SDK.TPCMPluginStatus.pluginStatusRunning));
				SDK.TPCMPluginRequest tRequest;
				SDK.TPCMPluginStatus tStatus;
				ServerPlugin.GetPluginRequest(nID, out tRequest);
				ServerPlugin.GetPluginStatus(nID, out tStatus);
				Assert.Equal(SDK.TPCMPluginRequest.pluginRequestStart, tRequest);
				Assert.Equal(SDK.TPCMPluginStatus.pluginStatusRunning, tStatus);
				// An id that was never added gives pcmFailure.
				Assert.Equal(SDK.TPCMReturnCode.pcmFailure, ServerPlugin.GetPluginStatus(nID + 1, out tStatus));
				IntPtr hConnection;
				Assert.Equal(SDK.TPCMReturnCode.pcmSuccess, ServerPlugin.GetPluginConnection(nID, out hConnection));
				Assert.NotEqual(IntPtr.Zero, hConnection);
				Assert.Equal(7777, ServerPlugin.GetPortNo());
				Assert.Equal(1234u, ServerPlugin.GetPluginPwd());
				Assert.Equal("/srv/plugins", oStore.Connect().PluginPath);
			}
		}

		[Fact]
		public void PluginIDMappingIsReadBack()
		{
			using (Store oStore = new Store())
			{
				Repository oRepos = oStore.Connect().Repositories.CreateNew("Main");
				// The mapping is keyed by the first argument. The pair 5 and 50 under 2 reads back
				// both ways, and the same id under 3 gives 0.
				oRepos.SetMeltaTraPluginID(2, 5, 50);
				Assert.Equal(50u, oRepos.GetPluginIDFromPureCMID(2, 5));
				Assert.Equal(5u, oRepos.GetPureCMIDFromPluginID(2, 50));
				Assert.Equal(0u, oRepos.GetPluginIDFromPureCMID(3, 5));
			}
		}

		[Fact]
		public void MessagesReachTheHandlerOnlyWithTheOption()
		{
			using (Store oStore = new Store())
			{
				List<string> arrMessages = new List<string>();
				SDK.TMessageDelegate dgOnMessage = (tType, strMsg, pvUserData) => arrMessages.Add(tType + " " + strMsg);
				Connection oConnection = oStore.Connect();
				// Only this connection's handler gets the message. The duplicate creation of Main
				// gives the one error, and oQuiet, built with the extra argument 1, reports
				// nothing for its failed login.
				oConnection.SetMessageHandler(dgOnMessage, IntPtr.Zero);
				oConnection.Repositories.CreateNew("Main");
				oConnection.Repositories.CreateNew("Main");
				Connection oQuiet = new Connection("localhost", 7777, SDK.TPCMAuthType.pcmauthPassword, "admin", "wrong", 1);
				oQuiet.SetMessageHandler(dgOnMessage, IntPtr.Zero);
				Assert.False(oQuiet.Connect());
				Assert.Equal(new[] { "pcmMsgError Repository Main already exists" }, arrMessages);
				// Keeps the delegate alive up to here, so the garbage collector cannot reclaim it
				// while a connection may still call it.
				GC.KeepAlive(dgOnMessage);
			}
		}
	}
}
