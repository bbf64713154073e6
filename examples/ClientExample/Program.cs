using System;
using System.Collections.Generic;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	/// <summary>
	/// The library's example: connects (the default stored connection, or the server, port, user
	/// and password given), lists the repositories and creates one when given a name; given a
	/// folder, makes a stream and a workspace there in the first repository, adds a file, submits
	/// it, lists the stream's changesets and walks the stream's folders and files; given a file
	/// name, adds that file through the UI controls' dialogs (under X).
	/// Usage: ClientExample [-s server -p port -u user -w password] [-c repository] [-f workspace folder [-m description] [-a file]]
	/// </summary>
	partial class Program
	{
		static int Main(string[] astrArgs)
		{
			Dictionary<string, string> mapArgs = new Dictionary<string, string>();
			for (int nArg = 0; nArg + 1 < astrArgs.Length; nArg += 2)
			{
				mapArgs[astrArgs[nArg]] = astrArgs[nArg + 1];
			}

			Connection oConnection;
			if (mapArgs.ContainsKey("-s"))
			{
				oConnection = new Connection(mapArgs["-s"], int.Parse(Arg(mapArgs, "-p", "0")), SDK.TPCMAuthType.pcmauthPassword, Arg(mapArgs, "-u", ""), Arg(mapArgs, "-w", ""));
			}
			else
			{
				oConnection = ConnectionFactory.Default;
				if (oConnection == null)
				{
					Console.WriteLine("No stored connection.");
					return 1;
				}
			}

			if (!oConnection.Connect())
			{
				Console.WriteLine("Can't connect to " + oConnection.ConnectionString);
				return 1;
			}
			Console.WriteLine("Connected to " + oConnection.ConnectionString + (oConnection.IsRepositoryAdmin ? " as repository admin" : ""));

			if (mapArgs.ContainsKey("-c"))
			{
				Repository oNew = oConnection.Repositories.CreateNew(mapArgs["-c"]);
				Console.WriteLine(oNew != null ? "Created repository " + oNew.Name : "Can't create repository " + mapArgs["-c"]);
			}

			Console.WriteLine("Repositories: " + oConnection.Repositories.Count);
			foreach (Repository oRepos in oConnection.Repositories)
			{
				Console.WriteLine("  " + oRepos.Id + " " + oRepos.Name);
			}

			foreach (Repository oRepos in oConnection.Repositories)
			{
				Workspace oWS = mapArgs.ContainsKey("-f") ? StreamStep(oRepos, mapArgs["-f"]) : null;
				if (oWS != null)
				{
					SubmitStep(oWS, Arg(mapArgs, "-m", "Submitted by the example"));
					StreamFilesStep(oWS.Stream.RootFolder);
					if (mapArgs.ContainsKey("-a"))
						UIStep(oWS, mapArgs["-a"]);
				}
				break;
			}

			oConnection.Disconnect();
			return 0;
		}

		static string Arg(Dictionary<string, string> mapArgs, string strKey, string strDefault)
		{
			string strValue;
			return mapArgs.TryGetValue(strKey, out strValue) ? strValue : strDefault;
		}
	}
}
