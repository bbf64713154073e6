//
// Projects Window encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that holds the native projects window: the projects of a repository's plan
    /// </summary>
    public class ProjectsWindow : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Handle to the native window attached to this control
        /// </summary>
        private IntPtr m_hProjectsWindowHandle;
        private UInt32 m_nConnectionID;
        private UInt32 m_nReposID;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control for the repository
        /// </summary>
        /// <param name="nConnectionID">The id of the stored connection</param>
        /// <param name="nReposID">The id of the repository</param>
        public ProjectsWindow(UInt32 nConnectionID, UInt32 nReposID)
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();

            m_hProjectsWindowHandle = IntPtr.Zero;
            m_nConnectionID = nConnectionID;
            m_nReposID = nReposID;
        }

        /// <summary>
        /// Attaches the native window to this control's window once it exists; the control is
        /// enabled while the native library says the projects window should be
        /// </summary>
        private void ProjectsWindow_HandleCreated(object sender, EventArgs e)
        {
            UISDK.PCMUI_AttachProjectsWindow(this.Handle, ref m_hProjectsWindowHandle, m_nConnectionID, m_nReposID);
            this.Enabled = UISDK.PCMUI_ShouldEnableProjectsWindow() == UISDK.TPCMUIReturnCode.pcmSuccess;
        }

        private void ProjectsWindow_Resize(object sender, EventArgs e)
        {
            if (!m_hProjectsWindowHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_ResizeProjectsWindow(m_hProjectsWindowHandle);
        }

        /// <summary>
        /// Reads the projects again
        /// </summary>
        public void RefreshWindow()
        {
            if (!m_hProjectsWindowHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_RefreshProjectsWindow(m_hProjectsWindowHandle, m_nConnectionID, m_nReposID);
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
            // ProjectsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ProjectsWindow";
            this.HandleCreated += new System.EventHandler(this.ProjectsWindow_HandleCreated);
            this.Resize += new System.EventHandler(this.ProjectsWindow_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
