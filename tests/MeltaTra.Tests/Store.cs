using System;
using System.Diagnostics;
using System.IO;
using MeltaTra.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeltaTra.Tests
{
	/// <summary>
	/// Gives a test its own store (MELTATRA_STORE) and fills the admin tables with SQL through the
	/// sqlite3 tool, as a server admin would. The user admin/secret has every permission bit and
	/// is the default stored connection.
	/// </summary>
	public class Store : IDisposable
	{
		public string Path { get; private set; }
		public string Folder { get; private set; }

		public Store()
		{
			// Connections an earlier test left behind are finalized while its store is still named.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "meltatra-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Path = System.IO.Path.Combine(Folder, "store.db");
			Environment.SetEnvironmentVariable("MELTATRA_STORE", Path);
			ConnectionFactory.Shutdown();
			// The stand-in makes its schema when it first opens the store.
			int nCount = ConnectionFactory.All.Count;
			ConnectionFactory.Shutdown();
			Sql("INSERT INTO users(name, password, permissions) VALUES('admin', 'secret', 511);" +
				"INSERT INTO connections(server, port, user, password, is_default) VALUES('localhost', 7777, 'admin', 'secret', 1);");
		}

		/// <summary>Runs the SQL; the values are bound to its parameters ?1, ?2, …</summary>
		public string Sql(string strSql, params uint[] anValues)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo("sqlite3", "\"" + Path + "\"");
			oInfo.UseShellExecute = false;
			oInfo.RedirectStandardInput = true;
			oInfo.RedirectStandardError = true;
			oInfo.RedirectStandardOutput = true;
			using (Process oProcess = Process.Start(oInfo))
			{
				oProcess.StandardInput.WriteLine(".timeout 10000");
				for (int i = 0; i < anValues.Length; i++)
					oProcess.StandardInput.WriteLine(".parameter set ?" + (i + 1) + " " + anValues[i]);
				oProcess.StandardInput.WriteLine(strSql);
				oProcess.StandardInput.Close();
				string strOutput = oProcess.StandardOutput.ReadToEnd();
				string strError = oProcess.StandardError.ReadToEnd();
				oProcess.WaitForExit();
				Assert.True(oProcess.ExitCode == 0 && strError.Length == 0, strError);
				return strOutput;
			}
		}

		public Connection Connect(string strUser = "admin", string strPassword = "secret")
		{
			Connection oConnection = new Connection("localhost", 7777, SDK.TPCMAuthType.pcmauthPassword, strUser, strPassword);
			Assert.True(oConnection.Connect());
			return oConnection;
		}

		public void Dispose()
		{
			ConnectionFactory.Shutdown();
		}
	}
}
