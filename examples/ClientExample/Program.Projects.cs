using System;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Adds a version and the named task under the repository's first project, assigns the task
		/// to the connected user, links the last change submitted to the project's stream and lists
		/// the project's children.
		/// </summary>
		static void ProjectStep(Repository oRepos, string strTask)
		{
			foreach (Project oProject in oRepos.Projects)
			{
				ProjectItem oVersion = oProject.Versions.AddVersion(strTask + " version", null);
				Task oTask = oVersion.Tasks.AddTask(strTask, "Added by the example");
				UserOrGroup oUser = oRepos.Connection.User;
				Console.WriteLine("Project " + oProject.Name + ": added version " + oVersion.Name + " and task " + oTask.Name +
					", assigned to " + oUser.Name + ": " + oTask.Assign(oUser.Id));
				Changeset oLast = oProject.Stream != null ? oProject.Stream.SubmittedChangesets.GetLast() : null;
				if (oLast != null)
					Console.WriteLine("Linked change " + oLast.IdString + ": " + oTask.AssociateChangeset((SubmittedChangeset)oLast));
				foreach (ProjectItem oItem in oProject.Children(0x9FFF, 0x9FFF))
					Console.WriteLine("  " + oItem.StreamDataType + " " + oItem.Id + " " + oItem.Name + " (" + oItem.State + ")" +
						(oItem.Parent != oProject ? " in " + oItem.Parent.Name : ""));
				return;
			}
			Console.WriteLine("No project in " + oRepos.Name);
		}
	}
}
