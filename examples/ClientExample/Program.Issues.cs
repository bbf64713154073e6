using System;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Creates an issue of the first issue type in the repository, sets its display field,
		/// performs the first action its state allows and prints its reference and state.
		/// </summary>
		static void IssueStep(Connection oConnection, string strRepos)
		{
			Repository oRepos = oConnection.Repositories.ByName(strRepos);
			IssueType oType = null;
			foreach (IssueType oFirst in oConnection.IssueTypes)
			{
				oType = oFirst;
				break;
			}
			if (oRepos == null || oType == null)
			{
				Console.WriteLine("No repository " + strRepos + " or no issue type");
				return;
			}

			Issue oIssue = oRepos.Issues.Add(oType, oRepos, null, "Raised by the example", 0);
			oIssue.AddIssueValueForUpdate(new IssueValue(oType.DisplayField.Id, "Raised by the example"));
			if (!oIssue.UpdateIssueValues())
			{
				Console.WriteLine("Can't create an issue of type " + oType.Name);
				return;
			}
			oIssue = oRepos.Issues.ById(oIssue.Id);
			Console.WriteLine("Created issue " + oIssue.Ref + " (" + oIssue.State.Name + ")");

			IssueAction oAction = oIssue.State.ValidActions[0];
			Console.WriteLine(oIssue.PerformAction(oAction, null, "Done by the example", 0) ? "Performed " + oAction.Name : "Can't perform " + oAction.Name);
			oIssue = oRepos.Issues.ById(oIssue.Id);
			Console.WriteLine("Issue " + oIssue.Ref + " is " + oIssue.State.Name);
		}
	}
}
