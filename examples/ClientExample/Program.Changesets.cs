using System;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Submits the workspace's pending changes with the description and lists the changesets
		/// of its stream with their items.
		/// </summary>
		static void SubmitStep(Workspace oWS, string strDescription)
		{
			LocalChangeset oLocal = oWS.LocalChangesets.Default;
			Console.WriteLine("Submit " + oLocal.Items.Count + " pending change(s): " + (oLocal.Submit(strDescription) ? "done" : "refused"));
			Console.WriteLine("Changesets of " + oWS.Stream.StreamPath + ":");
			foreach (Changeset oChange in oWS.Stream.SubmittedChangesets)
			{
				Console.WriteLine("  " + oChange.IdString + " " + oChange.Timestamp.ToString("u") + " \"" + oChange.Description + "\"");
				foreach (ChangeItem oItem in oChange.Items)
					Console.WriteLine("    " + oItem.Type + " " + oItem.Path + " rev " + oItem.DisplayRevision);
			}
		}
	}
}
