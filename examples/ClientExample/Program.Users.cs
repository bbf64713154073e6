using System;
using System.Collections.Generic;
using MeltaTra.Client;

namespace MeltaTra.Examples
{
	partial class Program
	{
		/// <summary>
		/// Adds the user and the group given as "user:group" (the user's password is its name), maps
		/// the user into the group and lists the users with their groups.
		/// </summary>
		static void AddUserToGroup(Connection oConnection, string strUserAndGroup)
		{
			string[] astrNames = strUserAndGroup.Split(':');
			UserOrGroup oUser = oConnection.Users.Add(astrNames[0], astrNames[0], "", "", "", "", true, false);
			UserOrGroup oGroup = oConnection.Groups.Add(astrNames[1], "");
			Console.WriteLine(oUser != null && oGroup != null && oUser.MapUserGroup(oGroup.Name, false)
				? "Added user " + oUser.Name + " to group " + oGroup.Name : "Can't add user " + astrNames[0] + " to group " + astrNames[1]);

			Console.WriteLine("Users: " + oConnection.Users.Count);
			foreach (UserOrGroup oEach in oConnection.Users)
			{
				List<string> arrGroups = new List<string>();
				for (int i = 0; i < oEach.Groups.Length && oEach.Groups[i] != 0; i++)
				{
					arrGroups.Add(oConnection.Groups.ById(oEach.Groups[i]).Name);
				}
				Console.WriteLine("  " + oEach.Id + " " + oEach.Name + " [" + string.Join(", ", arrGroups) + "]");
			}
		}
	}
}
