using System;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace MeltaTra.VSSourceControl
{
	/// <summary>
	/// The window pane of a tool window that holds one of the package's views. The view is
	/// disposed (and so detaches its native tab) when the pane closes.
	/// </summary>
	public class ViewPane : IVsWindowPane
	{
		private Control		m_oView;

		public ViewPane(Control oView)
		{
			m_oView = oView;
		}

		public int SetSite(IOleServiceProvider psp)
		{
			return VSConstants.S_OK;
		}

		/// <summary>Puts the view in the frame's window; creating the view's window attaches its native tab</summary>
		public int CreatePaneWindow(IntPtr hwndParent, int x, int y, int cx, int cy, out IntPtr hwnd)
		{
			m_oView.Parent = Control.FromHandle(hwndParent);
			hwnd = m_oView.Handle;
			m_oView.SetBounds(x, y, cx, cy);
			return VSConstants.S_OK;
		}

		public int GetDefaultSize(SIZE[] pSize)
		{
			return VSConstants.E_NOTIMPL;
		}

		public int ClosePane()
		{
			m_oView.Dispose();
			return VSConstants.S_OK;
		}

		public int LoadViewState(IStream pStream)
		{
			return VSConstants.S_OK;
		}

		public int SaveViewState(IStream pStream)
		{
			return VSConstants.S_OK;
		}

		public int TranslateAccelerator(MSG[] lpmsg)
		{
			return VSConstants.S_FALSE;
		}
	}
}
