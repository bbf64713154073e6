using System;
using System.IO;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Walks the stream's folders and files and prints the head revision's content of each file.
		/// </summary>
		static void StreamFilesStep(StreamFolder oFolder)
		{
			Console.WriteLine("Folder " + (oFolder.Path.Length > 0 ? oFolder.Path : "/") + " of " + oFolder.Stream.StreamPath);
			foreach (StreamFile oFile in oFolder.Files)
			{
				using (StreamReader oReader = new StreamReader(oFile.Revisions.Head.Content))
				{
					Console.WriteLine("  " + oFile.Path + " rev " + oFile.HeadRevNo + " " + oFile.Timestamp.ToString("u") + ": " + oReader.ReadToEnd().Trim());
				}
			}
			foreach (StreamFolder oSub in oFolder.SubFolders)
			{
				StreamFilesStep(oSub);
			}
		}
	}
}
