using System;
using System.IO;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Creates the stream Main in the repository (unless it has one), a workspace of it in
		/// strFolder, and adds a file to the workspace in one transaction.
		/// </summary>
		static Workspace StreamStep(Repository oRepos, string strFolder)
		{
			MeltaTra.Client.Stream oStream = oRepos.Streams.ByPath("Main") ?? oRepos.Streams.CreateNew(null, null, null, "Main", "The main line");
			Console.WriteLine("Stream " + oStream.StreamPath + " (" + oRepos.Streams.Count + " in " + oRepos.Name + ")");
			if (!oStream.CreateWorkspace("", strFolder, "example"))
			{
				Console.WriteLine("Can't create a workspace in " + strFolder);
				return null;
			}
			foreach (Workspace oWS in oRepos.Workspaces)
			{
				if (oWS.ManagesPath(Path.GetFullPath(strFolder)))
				{
					string strFile = Path.Combine(oWS.Path, "readme.txt");
					File.WriteAllText(strFile, "Added by the example.\n");
					using (WorkspaceTxn oTxn = oWS.BeginTransaction())
					{
						Console.WriteLine("Workspace " + oWS.Path + ": add readme.txt: " + oTxn.AddFile(strFile));
						oTxn.Commit();
					}
					Console.WriteLine("readme.txt status flags: 0x" + oWS.File(strFile).StatusFlags.ToString("x"));
					return oWS;
				}
			}
			return null;
		}
	}
}
