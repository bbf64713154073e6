using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MeltaTra.Client;

namespace MeltaTra.UI
{
    /// <summary>
    /// This is an example of how to integrate the UI I/F for 
    /// "Show File History"  into an application.
    /// </summary>
    /// <remarks>
    /// For any app that uses this C# wrapper PCMUI.dll, need to 
    /// modify the PATH to include the install directory. Otherwise the Wrapper DLL  
    /// will not be able load the core PCMUI.dll
    /// </remarks> 
    public class AnnotateWindow : System.Windows.Forms.UserControl
    {
        #region ***private members declaration***
        private IntPtr m_hAnnotateHandle;		
        #endregion

        #region ***constructor & destructor***
        
        /// <summary>
        /// The native UI layer is initialised before InitializeComponent runs.
        /// </summary>
        public AnnotateWindow()
        {
            // Ensures the Control has been initialised
            UISDK.PCMUI_EnsureInitialised();
            InitializeComponent();			            
            
            m_hAnnotateHandle = System.IntPtr.Zero;
        }

        #endregion

        #region ***public members***

        /// <summary>
        /// request a resize of the window
        /// </summary>
        private void AnnotateWindow_Resize(object sender, System.EventArgs e)
        {
            // The native resize is requested only at run time and only while a non-zero annotate
            // handle is held. Otherwise resizing does nothing.
            if (!IsDesignerHosted && !m_hAnnotateHandle.Equals(System.IntPtr.Zero))
                UISDK.PCMUI_ResizeAnnotateWindow(m_hAnnotateHandle);
        }
     
        /// <summary>
        /// Show the file history for the connection and file path
        /// </summary>
        /// <param name="hWnd">hWnd - handle of the dialog window for this control
        /// note need to explicitly set to NULL if the WinForms handle not defined</param>
        public void ShowFileHistory(Connection oConn, String strPath, IntPtr  hWnd)
        {
            // Show the annotate dialog
            UISDK.PCMUI_ShowAnnotateDialog(oConn.Handle, strPath, hWnd);
        }

        #endregion

        /// <summary>
        /// The red background appears only inside a designer, and the back colour is unchanged at
        /// run time.
        /// </summary>
        private void AnnotateWindow_Load(object sender, System.EventArgs e)
        {
            // Set the BackColor to red only at design-time
            if (IsDesignerHosted)
                this.BackColor = Color.Red;
        }

        /// <summary>
        /// The first control in the parent chain whose site is in design mode gives true; unsited
        /// controls are passed over.
        /// </summary>
        private bool IsDesignerHosted
        {
            get
            {
                for (Control ctrl = this; ctrl != null; ctrl = ctrl.Parent)
                {
                    if (ctrl.Site != null && ctrl.Site.DesignMode)
                        return true;
                }
                return false;
            }
        }


        #region ***Component Designer generated code***
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// InitializeComponent creates this container, so Dispose(true) disposes it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // AnnotateWindow
            //
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Load += new System.EventHandler(this.AnnotateWindow_Load);
            this.Resize += new System.EventHandler(this.AnnotateWindow_Resize);
         }
        #endregion


    } //class AnnotateWindow
} //namespace MeltaTra.UI
