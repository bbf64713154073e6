//
// Work On Task Dialog encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native work on task dialog
    /// </summary>
    public class WorkOnTaskDlg : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public WorkOnTaskDlg()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Show the work on task dialog for the workspace
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strWorkspacePath">The workspace path</param>
        /// <param name="hWnd">The parent window handle</param>
        public void ShowWorkOnTaskDlg(MeltaTra.Client.Connection oConn, String strWorkspacePath, IntPtr hWnd)
        {
            UISDK.PCMUI_WorkOnTaskDlg(oConn.Handle, strWorkspacePath, hWnd);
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
            // WorkOnTaskDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WorkOnTaskDlg";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
