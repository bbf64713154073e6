//
// Submit Window encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native submit dialog
    /// </summary>
    public class SubmitWindow : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public SubmitWindow()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Show the submit dialog for the files of the workspace
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strWorkspacePath">The workspace path</param>
        /// <param name="hWnd">The parent window handle</param>
        /// <param name="astrFiles">The files to submit</param>
        /// <returns>The code the dialog ends with</returns>
        public UISDK.TPCMUIReturnCode ShowSubmitWindow(MeltaTra.Client.Connection oConn, String strWorkspacePath, IntPtr hWnd, String[] astrFiles)
        {
            return UISDK.PCMUI_SubmitChangesetDialog(oConn.Handle, strWorkspacePath, hWnd, astrFiles, astrFiles.Length);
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
            // SubmitWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SubmitWindow";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
