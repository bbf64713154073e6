/*
 * Exposes the native SDK's server-side plugin functions as static methods that pass every argument
 * and return code through unchanged. No state is held. A plugin is registered with AddPlugin, and
 * the ID it hands back through pnID is the nPluginID that the request, status and connection get
 * and set calls take. None of these methods calls Connection.HandleExceptions, so a failure shows
 * up only in the returned SDK.TPCMReturnCode.
 */
using System;

namespace MeltaTra.Client
{
	public class ServerPlugin
	{
		public static void LogInfo(string strMessage)
		{
			SDK.PCMSERVER_LogInfo(strMessage);
		}
		
		public static void LogWarning(string strMessage)
		{
			SDK.PCMSERVER_LogWarning(strMessage);
		}
		
		public static void LogError(string strMessage)
		{
			SDK.PCMSERVER_LogError(strMessage);
		}

		/// <summary>
		/// pnID is the value the other plugin methods expect as nPluginID.
		/// </summary>
		public static SDK.TPCMReturnCode AddPlugin(string strAssembly, string strClass, string strInstance, out uint pnID)
		{
			return (SDK.PCMSERVER_AddPlugin(strAssembly, strClass, strInstance, out pnID));
		}

		public static SDK.TPCMReturnCode GetPluginRequest(uint nPluginID, out SDK.TPCMPluginRequest ptRequest)
		{
			return (SDK.PCMSERVER_GetPluginRequest(nPluginID, out ptRequest));
		}

		public static SDK.TPCMReturnCode SetPluginRequest(uint nPluginID, SDK.TPCMPluginRequest tRequest)
		{
			return (SDK.PCMSERVER_SetPluginRequest(nPluginID, tRequest));
		}

		public static SDK.TPCMReturnCode GetPluginStatus(uint nPluginID, out SDK.TPCMPluginStatus ptStatus)
		{
			return (SDK.PCMSERVER_GetPluginStatus(nPluginID, out ptStatus));
		}

		public static SDK.TPCMReturnCode SetPluginStatus(uint nPluginID, SDK.TPCMPluginStatus tStatus)
		{
			return (SDK.PCMSERVER_SetPluginStatus(nPluginID, tStatus));
		}

		public static SDK.TPCMReturnCode GetPluginConnection(uint nPluginID, out IntPtr hConnection)
		{
			return (SDK.PCMSERVER_GetPluginConnection(nPluginID, out hConnection));
		}

		public static ushort GetPortNo()
		{
			return (SDK.PCMSERVER_GetPortNo());
		}
 
		public static uint GetPluginPwd()
		{
			return (SDK.PCMSERVER_GetPluginPwd());
		}

		/// <summary>
		/// Takes a connection handle such as GetPluginConnection returns, not a plugin ID; the path
		/// comes back through the ref string.
		/// </summary>
		public static void GetPluginPath(IntPtr ptConnection, ref string strPath)
		{
			SDK.PCMSERVER_GetPluginPath(ptConnection, ref strPath);
		}
 
	}
}
