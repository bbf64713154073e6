using System;
using System.Linq;

namespace VsHost
{
	/// <summary>
	/// VsHost [-a answer] solution.sln action [files...]
	/// Sites the package as Visual Studio would, opens the solution, sends one action and prints
	/// each node's glyph and tooltip. Actions: open, close, edit, save, addfile, remove, rename
	/// (old new), checkin and deleteold (the package's own calls for the explorer view and renamed
	/// files), or a command by its CommandId name without "icmd" (checkout, revert, submit, ...)
	/// with the files selected. The answer (default Yes) is the button the user clicks in a dialog.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] astrArgs)
		{
			Host oHost = new Host();
			if (astrArgs.Length > 1 && astrArgs[0] == "-a")
			{
				oHost.Answer = astrArgs[1];
				astrArgs = astrArgs.Skip(2).ToArray();
			}
			if (astrArgs.Length < 2)
			{
				Console.Error.WriteLine("usage: VsHost [-a answer] solution.sln action [files...]");
				return 2;
			}

			oHost.OpenSolution(astrArgs[0]);
			oHost.Run(astrArgs[1], astrArgs.Skip(2).ToList());
			oHost.Report();
			oHost.Dispose();
			return 0;
		}
	}
}
