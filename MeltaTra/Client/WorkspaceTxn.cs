/*
 * Owns a native workspace transaction handle, created from a Workspace and released through the
 * dispose pattern, either by Dispose or by the finalizer. The file and folder operations pass the
 * handle to the SDK and translate its return code through SDKToTxnResult instead of calling
 * HandleExceptions, so callers must check the TWSTxnResult. Commit is a separate call. After
 * disposal, Handle throws ObjectDisposedException.
 */
using System;

namespace MeltaTra.Client
{
	public class WorkspaceTxn : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Created through Workspace.BeginTransaction; errors from creating the handle surface
		/// through the repository connection's HandleExceptions.
		/// </summary>
		internal WorkspaceTxn(Workspace oWS)
		{
			m_oWorkspace = oWS;
			m_tHandle = SDK.PCM_CreateWSTransaction(oWS.Handle);
			oWS.Repository.Connection.HandleExceptions();
			m_bDisposed = false;
		}
		
		~WorkspaceTxn()
		{
			Dispose(false);
		}

		/// <summary>
		/// Runs at most once. bDisposing is not consulted, so the native handle is destroyed the
		/// same way from Dispose and from the finalizer, and zeroing it prevents a second destroy.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (m_bDisposed == false)
			{
				if (m_tHandle != IntPtr.Zero)
				{
					SDK.PCM_DestroyWSTransaction(m_tHandle);
					m_tHandle = IntPtr.Zero;
				}
				m_bDisposed = true;
			}
		}

		public TWSTxnResult CheckoutFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_CheckoutFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult UndoCheckoutFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_UndoCheckoutFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult CheckinFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_CheckinFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult AddFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_AddFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult DeleteFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_DeleteFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult RevertFile(string strFilepath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_RevertFile(Handle, strFilepath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult MoveFile(string strFromPath, string strToPath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_MoveFile(Handle, strFromPath, strToPath, false);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult MoveFile(string strFromPath, string strToPath, bool bMoveActualFile)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_MoveFile(Handle, strFromPath, strToPath, bMoveActualFile);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult AddFolder(string strFolderpath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_AddFolder(Handle, strFolderpath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult DeleteFolder(string strFolderpath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_DeleteFolder(Handle, strFolderpath);
			return (SDKToTxnResult(tRet));
		}

		public TWSTxnResult MoveFolder(string strFromPath, string strToPath)
		{
			SDK.TPCMReturnCode tRet = SDK.PCM_MoveFolder(Handle, strFromPath, strToPath);
			return (SDKToTxnResult(tRet));
		}


		/// <summary>
		/// Maps the listed SDK codes one-to-one. Any other code, including
		/// pcmSuccessButArrayTooSmall, becomes Failure.
		/// </summary>
		internal TWSTxnResult SDKToTxnResult(SDK.TPCMReturnCode tRet)
		{
			switch(tRet)
			{
				case SDK.TPCMReturnCode.pcmSuccess:
					return (TWSTxnResult.Success);
				case SDK.TPCMReturnCode.pcmFailure:
					return (TWSTxnResult.Failure);
				case SDK.TPCMReturnCode.pcmNotControlled:
					return (TWSTxnResult.NotControlled);
				case SDK.TPCMReturnCode.pcmUnderReview:
					return (TWSTxnResult.UnderReview);
				case SDK.TPCMReturnCode.pcmCheckedOutExclusive:
					return (TWSTxnResult.CheckedOutExclusive);
				case SDK.TPCMReturnCode.pcmAlreadyCheckedOut:
					return (TWSTxnResult.AlreadyCheckedOut);
				default:
					return (TWSTxnResult.Failure);
			}
		}

		public void Commit()
		{
			SDK.PCM_CommitWSTransaction(Handle);
		}

		internal IntPtr Handle 
		{
			get
			{
				if (m_bDisposed)
				{
					throw (new System.ObjectDisposedException(ToString()));
				}
				return (m_tHandle);
			}
		}

		public Workspace Workspace
		{
			get { return (m_oWorkspace); }
		}

		private Workspace m_oWorkspace;
		private IntPtr m_tHandle;
		private bool m_bDisposed;
	}
}
