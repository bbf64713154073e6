//
// Workspace Property Sheet encapsulation
//

using System;
using System.Text;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that shows the native workspace property sheet
    /// </summary>
    public class WorkspacePropSheet : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public WorkspacePropSheet()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Select a solution held in a workspace
        /// </summary>
        /// <param name="nWorkspace">Receives the workspace holding the solution</param>
        /// <param name="strSolution">Receives the solution path</param>
        /// <param name="hWnd">The parent window handle</param>
        /// <returns>success</returns>
        public bool SelectSolutionFromMeltaTra(ref uint nWorkspace, StringBuilder strSolution, IntPtr hWnd)
        {
            return (UISDK.PCMUI_SelectSolutionFromMeltaTra(hWnd, ref nWorkspace, strSolution) == UISDK.TPCMUIReturnCode.pcmSuccess);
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
            // WorkspacePropSheet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WorkspacePropSheet";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
