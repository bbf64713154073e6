using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MeltaTra.Client;
using MeltaTra.UI;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// A form holding the four UI controls shows, with its handle, the add wizard for a new
		/// file of the workspace, check consistency, resolve and the history of readme.txt.
		/// </summary>
		static void UIStep(Workspace oWS, string strName)
		{
			Connection oConnection = oWS.Repository.Connection;
			string strFile = Path.Combine(oWS.Path, strName);
			File.WriteAllText(strFile, "Added through the add wizard.\n");
			using (Form oForm = new Form())
			{
				AddToMeltaTraWiz oAdd = new AddToMeltaTraWiz();
				CheckConsistencyWiz oCheck = new CheckConsistencyWiz();
				ResolveWindow oResolve = new ResolveWindow();
				AnnotateWindow oAnnotate = new AnnotateWindow();
				oForm.Controls.AddRange(new Control[] { oAdd, oCheck, oResolve, oAnnotate });
				Console.WriteLine("Add wizard for " + strName + ": " + oAdd.ShowAddToMeltaTraWiz(oConnection, oWS.Path, "", new List<string> { strFile }, oForm.Handle));
				oCheck.ShowCheckConsistencyWiz(oConnection, oWS.Path, oForm.Handle);
				oResolve.ShowResolveWindow(oConnection, oWS.Path, oForm.Handle);
				oAnnotate.ShowFileHistory(oConnection, Path.Combine(oWS.Path, "readme.txt"), oForm.Handle);
			}
			Console.WriteLine(strName + " status flags: 0x" + oWS.File(strFile).StatusFlags.ToString("x"));
		}
	}
}
