//
// Workspace Explorer Tab encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that holds the native workspace explorer tab: the workspace's files, each with its
    /// pending change
    /// </summary>
    public class WorkspaceExplorerTab : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Handle to the native tab attached to this control
        /// </summary>
        private IntPtr m_hExplorerTabHandle;
        private MeltaTra.Client.Connection m_oConn;
        private String m_strWorkspacePath;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control for the workspace at the path
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strWorkspacePath">The path of the workspace</param>
        public WorkspaceExplorerTab(MeltaTra.Client.Connection oConn, String strWorkspacePath)
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();

            m_hExplorerTabHandle = IntPtr.Zero;
            m_oConn = oConn;
            m_strWorkspacePath = strWorkspacePath;
        }

        /// <summary>
        /// Attaches the native tab to this control's window once it exists
        /// </summary>
        private void WorkspaceExplorerTab_HandleCreated(object sender, EventArgs e)
        {
            UISDK.PCMUI_AttachWorkspaceExplorerTab(m_oConn.Handle, m_strWorkspacePath, this.Handle, ref m_hExplorerTabHandle);
        }

        private void WorkspaceExplorerTab_Resize(object sender, EventArgs e)
        {
            if (!m_hExplorerTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_ResizeWorkspaceExplorerTab(m_hExplorerTabHandle);
        }

        /// <summary>
        /// Reads the workspace's files again
        /// </summary>
        public void RefreshTab()
        {
            if (!m_hExplorerTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_RefreshWorkspaceExplorerTab(m_hExplorerTabHandle);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && !m_hExplorerTabHandle.Equals(IntPtr.Zero))
            {
                UISDK.PCMUI_DetachWorkspaceExplorerTab(m_hExplorerTabHandle);
                m_hExplorerTabHandle = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }

        #region Generated Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WorkspaceExplorerTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WorkspaceExplorerTab";
            this.HandleCreated += new System.EventHandler(this.WorkspaceExplorerTab_HandleCreated);
            this.Resize += new System.EventHandler(this.WorkspaceExplorerTab_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
