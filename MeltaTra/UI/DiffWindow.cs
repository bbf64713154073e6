//
// Diff Window encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native diff of a file against its local copy
    /// </summary>
    public class DiffWindow : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public DiffWindow()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Show the diff of the file with its local copy
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strFile">The file to diff</param>
        /// <param name="hParent">The parent window handle</param>
        public void LoadDiffWithLocal(MeltaTra.Client.Connection oConn, String strFile, IntPtr hParent)
        {
            UISDK.PCMUI_LocalFileDiffDialog(oConn.Handle, strFile, hParent);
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
            // DiffWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DiffWindow";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
