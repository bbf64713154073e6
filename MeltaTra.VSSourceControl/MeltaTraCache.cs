using System;
using System.Collections.Generic;
using MeltaTra.Client;

namespace MeltaTra.VSSourceControl
{
	/// <summary>
	/// The workspace of the open solution and the status of its files, read once per path until
	/// the path is invalidated or the workspace is closed.
	/// </summary>
	public class MeltaTraCache
	{
		private string			m_strSolution;
		private Workspace		m_oWorkspace;
		private bool			m_bLookedUp; // the solution's workspace was looked for
		private Dictionary<string, uint>				m_dictBits = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, SourceControlStatus>	m_dictStatus = new Dictionary<string, SourceControlStatus>(StringComparer.OrdinalIgnoreCase);

		public MeltaTraCache(SccProvider sccProvider)
		{
		}

		/// <summary>The workspace that manages the open solution, or null</summary>
		public Workspace Workspace
		{
			get
			{
				if (!m_bLookedUp && !string.IsNullOrEmpty(m_strSolution))
				{
					m_bLookedUp = true;
					m_oWorkspace = ConnectionFactory.WorkspaceForPath(m_strSolution);
				}
				return m_oWorkspace;
			}
		}

		public bool HasWorkspace
		{
			get { return Workspace != null; }
		}

		public Workspace LoadWorkspace(uint nIdentity)
		{
			CloseWorkspace(false);
			m_oWorkspace = ConnectionFactory.WorkspaceForID(nIdentity);
			m_bLookedUp = true;
			return m_oWorkspace;
		}

		public void LoadSolution(string strSolution)
		{
			CloseWorkspace(false);
			m_strSolution = strSolution;
		}

		public void CloseSolution()
		{
			CloseWorkspace(false);
			m_strSolution = null;
		}

		/// <summary>
		/// Forgets the workspace and the statuses; the workspace is looked for again on next use
		/// unless bFinal is set.
		/// </summary>
		public void CloseWorkspace(bool bFinal)
		{
			m_oWorkspace = null;
			m_bLookedUp = bFinal;
			m_dictStatus.Clear();
			m_dictBits.Clear();
		}

		public SourceControlStatus GetFileStatus(string strPath)
		{
			uint nBits;
			return GetFileStatus(strPath, out nBits);
		}

		public SourceControlStatus GetFileStatus(string strPath, out uint nBits)
		{
			SourceControlStatus eStatus;
			if (m_dictStatus.TryGetValue(strPath, out eStatus))
			{
				nBits = m_dictBits[strPath];
				return eStatus;
			}

			nBits = 0;
			Workspace poWS = Workspace;
			if (poWS == null || !poWS.ManagesPath(strPath))
				eStatus = SourceControlStatus.scsNoWorkspace;
			else
			{
				using (WSFile oFile = poWS.File(strPath))
				{
					if (oFile == null)
						eStatus = SourceControlStatus.scsUncontrolled;
					else
					{
						// A file being added is a local change as a checked-out one is
						nBits = oFile.StatusFlags;
						eStatus = oFile.IsCheckedOut || (nBits & (uint)SDK.TPCMFileStates.pcmFileAdding) != 0 ? SourceControlStatus.scsCheckedOut : SourceControlStatus.scsCheckedIn;
					}
				}
			}

			m_dictStatus[strPath] = eStatus;
			m_dictBits[strPath] = nBits;
			return eStatus;
		}

		public void InvalidateCacheForPath(string strPath)
		{
			m_dictStatus.Remove(strPath);
			m_dictBits.Remove(strPath);
		}
	}
}
