//
// Log Tab encapsulation
//

using System;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Control that holds the native log tab: what the native library logged
    /// </summary>
    public class LogTab : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Handle to the native tab attached to this control
        /// </summary>
        private IntPtr m_hLogTabHandle;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public LogTab()
        {
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();

            m_hLogTabHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Attaches the native tab to this control's window once it exists; the control shows
        /// while the native library says the log should show
        /// </summary>
        private void LogTab_HandleCreated(object sender, EventArgs e)
        {
            UISDK.PCMUI_AttachLogTab(this.Handle, out m_hLogTabHandle);
            this.Visible = UISDK.PCMUI_ShouldShowLogTab(m_hLogTabHandle) == UISDK.TPCMUIReturnCode.pcmSuccess;
        }

        private void LogTab_Resize(object sender, EventArgs e)
        {
            if (!m_hLogTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_ResizeLogTab(m_hLogTabHandle);
        }

        /// <summary>
        /// Reads the log again
        /// </summary>
        public void RefreshTab()
        {
            if (!m_hLogTabHandle.Equals(IntPtr.Zero))
                UISDK.PCMUI_RefreshLogTab(m_hLogTabHandle);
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
            // LogTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "LogTab";
            this.HandleCreated += new System.EventHandler(this.LogTab_HandleCreated);
            this.Resize += new System.EventHandler(this.LogTab_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
