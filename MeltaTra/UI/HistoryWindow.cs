//
// History Window encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native history of a file
    /// </summary>
    public class HistoryWindow : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public HistoryWindow()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Show the history of the file
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strFile">The file whose history is shown</param>
        /// <param name="hParent">The parent window handle</param>
        public void LoadFileHistory(MeltaTra.Client.Connection oConn, String strFile, IntPtr hParent)
        {
            UISDK.PCMUI_ShowHistoryDialog(oConn.Handle, strFile, hParent);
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
            // HistoryWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HistoryWindow";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
