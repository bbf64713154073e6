using System;
using System.Threading;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// A second connection (a stored one other than oConnection) waits for server events with
		/// OnChangeSubmitted set while dgSubmit submits through the first, and prints what arrived.
		/// </summary>
		static void ChangeSubmittedStep(Connection oConnection, Action dgSubmit)
		{
			Connection oWatcher = null;
			foreach (Connection oStored in ConnectionFactory.All)
			{
				if (oStored != oConnection && oWatcher == null)
					oWatcher = oStored;
			}
			if (oWatcher == null || !oWatcher.Connect())
			{
				Console.WriteLine("No second connection to wait for events with");
				dgSubmit();
				return;
			}
			ManualResetEvent oArrived = new ManualResetEvent(false);
			oWatcher.OnChangeSubmitted = e =>
			{
				Console.WriteLine(oWatcher.ConnectionString + " got: " + e.ChangeID + " submitted to " + e.Stream.StreamPath + " in " + e.Repository.Name + " at " + e.DateAndTime.ToString("u") + ": \"" + e.Changeset.Description + "\"");
				oArrived.Set();
			};
			Thread oThread = new Thread(oWatcher.WaitForSysEvents);
			oThread.Start();
			dgSubmit();
			Console.WriteLine(oArrived.WaitOne(5000) ? "The submit's event arrived" : "No event arrived");
			oWatcher.WakeUpSysEvents();
			oThread.Join();
		}
	}
}
