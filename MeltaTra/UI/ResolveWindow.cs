//
// Resolve Window Child window encapsulation
//

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MeltaTra.UI
{
    /// <summary>
    /// Child window that wraps the native resolve window
    /// </summary>
    public class ResolveWindow : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Handle to the native window wrapped by this control
        /// </summary>
        private IntPtr m_hResolveHandle;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct the control
        /// </summary>
        public ResolveWindow()
        {
            // The native layer is prepared before InitializeComponent wires the Load and Resize
            // handlers, including when the designer creates the control.
            UISDK.PCMUI_EnsureInitialised();

            // This call is required by the designer.
            InitializeComponent();

            m_hResolveHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Internal helper to resize the resolve window when we are resized
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void ResolveWindow_Resize(object sender, EventArgs e)
        {
            // Resizing is forwarded only at run time and only while a native window handle is
            // held; zero means none, so early Resize events are ignored.
            if (!IsDesignerHosted && !m_hResolveHandle.Equals(IntPtr.Zero))
            {
                // We act as a wrapper to the native resolver so
                // must call the method to resize it.
                UISDK.PCMUI_ResizeResolveWindow(m_hResolveHandle);
            }
        }

        /// <summary>
        /// Show the resolve window using the named path
        /// </summary>
        /// <param name="oConn">The connection to the server</param>
        /// <param name="strPath">The path to resolve</param>
        /// <param name="hWnd">The parent window handle</param>
        public void ShowResolveWindow(MeltaTra.Client.Connection oConn, String strPath, IntPtr hWnd)
        {
            // oConn must not be null. The dialog is parented to hWnd and leaves m_hResolveHandle
            // unchanged.
            UISDK.PCMUI_ResolveConflictsDialog(oConn.Handle, strPath, hWnd);
        }

        /// <summary>
        /// Window load event handler
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="e">Event parameters</param>
        private void ResolveWindow_Load(object sender, EventArgs e)
        {
            // we change the background to red so we see the control in the designer
            if (IsDesignerHosted)
            {
                this.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Property used to determine if this control is hosted in the designer
        /// </summary>
        private bool IsDesignerHosted
        {
            get
            {
                Control parentControl = this;
                while (parentControl != null)
                {
                    // Checking each parent, sited or not, catches a control nested inside a
                    // designed form, where its own site may not report design mode.
                    if (parentControl.Site != null && parentControl.Site.DesignMode)
                        return true;
                    parentControl = parentControl.Parent;
                }
                return false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds components.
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
            // ResolveWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ResolveWindow";
            this.Load += new System.EventHandler(this.ResolveWindow_Load);
            this.Resize += new System.EventHandler(this.ResolveWindow_Resize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
