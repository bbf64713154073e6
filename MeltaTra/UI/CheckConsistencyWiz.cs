using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MeltaTra.Client;

namespace MeltaTra.UI
{
    /// <summary>
    /// This is an example of how to integrate the UI I/F for 
    /// "Check Consistency"  into an application.
    /// </summary>
    /// <remarks>
    /// For any app that uses this C# wrapper PCMUI.dll, need to 
    /// modify the PATH to include the install directory. Otherwise the Wrapper DLL  
    /// will not be able load the core PCMUI.dll
    /// </remarks> 
    public class CheckConsistencyWiz : System.Windows.Forms.UserControl
    {
        #region ***private members declaration***
        private IntPtr m_hCheckConsistencyHandle;		
        #endregion

        #region ***constructor & destructor***
        
        /// <summary>
        /// The native UI layer is initialised before InitializeComponent wires the Load and Resize
        /// handlers.
        /// </summary>
        public CheckConsistencyWiz()
        {
            // Ensures the Control has been initialised
            UISDK.PCMUI_EnsureInitialised();
            InitializeComponent();			            
            
            m_hCheckConsistencyHandle = System.IntPtr.Zero;
        }

        #endregion

        #region ***public members***
 
        private void CheckConsistencyWiz_Resize(object sender, System.EventArgs e)
        {
            // The native resize is requested only at run time and only while a non-zero
            // consistency handle is held. Otherwise resizing does nothing.
            if (!IsDesignerHosted && !m_hCheckConsistencyHandle.Equals(System.IntPtr.Zero))
                UISDK.PCMUI_ResizeCheckConsistencyWiz(m_hCheckConsistencyHandle);
        }

        /// <summary>
        /// Show the check consistency dialog for the connection and path
        /// </summary>
        /// <param name="hWnd">hWnd - handle of the dialog window for this control
        /// note need to explicitly set to NULL if the WinForms handle not defined</param>
        public void ShowCheckConsistencyWiz(Connection oConn, String strPath, IntPtr  hWnd)
        {
            // Show the check consistency dialog
            UISDK.PCMUI_CheckConsistencyWiz(oConn.Handle, strPath, hWnd, 0);
        }
        #endregion

        /// <summary>
        /// The red background appears only inside a designer, and the back colour is unchanged at
        /// run time.
        /// </summary>
        private void CheckConsistencyWiz_Load(object sender, System.EventArgs e)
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
        /// InitializeComponent never assigns this, so it stays null unless set elsewhere. Dispose
        /// checks for null before using it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CheckConsistencyWiz
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CheckConsistencyWiz";
            this.Load += new System.EventHandler(this.CheckConsistencyWiz_Load);
            this.Resize += new System.EventHandler(this.CheckConsistencyWiz_Resize);
            this.ResumeLayout(false);
        }
        #endregion


    } //class CheckConsistencyWiz
} //namespace MeltaTra.UI
