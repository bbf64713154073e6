//
// Workspace Changesets Tab encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that holds the native workspace changesets tab: the workspace's pending changes and
    /// its stream's changesets
    /// </summary>
    public class WorkspaceChangesetsTab : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Handle to the native tab attached to this control
        /// </summary>
        private IntPtr m_hChangesetsTabHandle;
        private MeltaTra.Client.Connection m_oConn;
        private String m_strWorkspacePath;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control for the workspace at the path
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strWorkspacePath">The path of the workspace</param>
        public WorkspaceChangesetsTab(MeltaTra.Client.Connection oConn, String strWorkspacePath)
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();

            m_hChangesetsTabHandle = IntPtr.Zero;
            m_oConn = oConn;
            m_strWorkspacePath = strWorkspacePath;
        }

        /// <summary>
        /// Attaches the native tab to this control's window once it exists
        /// </summary>
        private void WorkspaceChangesetsTab_HandleCreated(object sender, EventArgs e)
        {
            UISDK.PCMUI_AttachWorkspaceChangesetsTab(m_oConn.Handle, m_strWorkspacePath, this.Handle, ref m_hChangesetsTabHandle);
        }

        private void WorkspaceChangesetsTab_Resize(object sender, EventArgs e)
        {
            if (!m_hChangesetsTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_ResizeWorkspaceChangesetsTab(m_hChangesetsTabHandle);
        }

        /// <summary>
        /// Reads the workspace's changesets again
        /// </summary>
        public void RefreshTab()
        {
            if (!m_hChangesetsTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_RefreshWorkspaceChangesetsTab(m_oConn.Handle, m_strWorkspacePath, m_hChangesetsTabHandle);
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
            if (disposing && !m_hChangesetsTabHandle.Equals(IntPtr.Zero))
            {
                UISDK.PCMUI_DetachWorkspaceChangesetsTab(m_hChangesetsTabHandle);
                m_hChangesetsTabHandle = IntPtr.Zero;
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
            // WorkspaceChangesetsTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WorkspaceChangesetsTab";
            this.HandleCreated += new System.EventHandler(this.WorkspaceChangesetsTab_HandleCreated);
            this.Resize += new System.EventHandler(this.WorkspaceChangesetsTab_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
