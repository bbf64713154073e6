//
// Select Active Repositories Dialog encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native dialog selecting the active repositories
    /// </summary>
    public class SelectActiveReposDlg : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public SelectActiveReposDlg()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Show the select active repositories dialog
        /// </summary>
        /// <param name="hWnd">The parent window handle</param>
        public void ShowSelectActiveReposDlg(IntPtr hWnd)
        {
            UISDK.PCMUI_SelectActiveReposDlg(hWnd);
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
            // SelectActiveReposDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SelectActiveReposDlg";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
