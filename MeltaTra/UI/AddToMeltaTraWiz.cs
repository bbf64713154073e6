using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MeltaTra.Client;

namespace MeltaTra.UI
{
    /// <summary>
    /// This is an example of how to integrate the UI I/F for 
    /// "Add to MeltaTra"  into an application.
    /// </summary>
    /// <remarks>
    /// For any app that uses this wrapper PCMUI.dll, need to 
    /// modify the PATH to include the install directory. Otherwise the Wrapper DLL  
    /// will not be able load the core PCMUI.dll
    /// </remarks> 
    /// <seealso cref="AnnotateWindow"/>
    public class AddToMeltaTraWiz : System.Windows.Forms.UserControl
    {
        #region ***private members declaration***
        /// <summary>
        /// Starts as IntPtr.Zero in the constructor.
        /// </summary>
        private IntPtr m_hAddToMeltaTraHandle;		
        #endregion

        #region ***constructor & destructor***
        
        /// <summary>
        /// The native UI layer is initialised before InitializeComponent, so it is ready before any
        /// designer-generated setup or Load handler runs.
        /// </summary>
        public AddToMeltaTraWiz()
        {
            // Ensures the Control has been initialised
            UISDK.PCMUI_EnsureInitialised();
            InitializeComponent();			            
            
            m_hAddToMeltaTraHandle = System.IntPtr.Zero;
        }

        #endregion

        #region ***public members***

        /// <summary>
        /// Show the addto pcm dialog for the connection and workspace
        /// </summary>
        /// <param name="hWnd">hWnd - handle of the dialog window for this control
        /// note need to explicitly set to NULL if the WinForms handle not defined</param>
        /// <param name="listFiles">filename(s) with path to add to MeltaTra - must all be in the same repos,branch base</param>
        /// <param name="oConn">a connection to a valid MeltaTra server</param>
        /// <param name="strWorkspacePath">workspace path in which the file(s) exist(s) on disk</param>
        /// <param name="strSolutionPath">set only if instance of VS solution</param>
        /// <returns>success</returns>
        public bool ShowAddToMeltaTraWiz(Connection oConn, string strWorkspacePath, String strSolutionPath, IList<string> listFiles, IntPtr hWnd)
        {
            // convert the list of files that were passed by handle to a list of strings for the API
            int nCount = listFiles.Count;
            // The native call takes an array plus an explicit count, so the list is copied into an
            // array of exactly nCount entries.
            String[] astrNames = new String[nCount];
            for (int i = 0; i < nCount; i++)
            {
                astrNames[i] = listFiles[i];
            }

            // Show the add to PCM dialog
            UISDK.TPCMUIReturnCode res = UISDK.PCMUI_AddToMeltaTraWiz(oConn.Handle, strWorkspacePath,
                hWnd, strSolutionPath, astrNames, nCount);

            // Only pcmSuccess yields true. Every other return code yields false.
            return (res == UISDK.TPCMUIReturnCode.pcmSuccess);
        }

        /// <summary>
        /// Show the add to pcm dialog without a connection or workspace
        /// </summary>
        /// <param name="hWnd">hWnd - handle of the dialog window for this control
        /// note need to explicitly set to NULL if the WinForms handle not defined</param>
        /// <param name="strName">name passed to the dialog</param>
        /// <param name="listFiles">path list of  files/folders to be added</param>
        /// <returns>success</returns>
        public bool ShowAddToMeltaTraWiz(String strName, IList<string> listFiles, IntPtr hWnd)
        {
            // convert the list of files that were passed by handle to a list of strings for the API
            int nCount = listFiles.Count;
            // This overload passes IntPtr.Zero for the connection and an empty workspace path.
            // strName goes in the slot the other overload uses for the solution path. The list is
            // copied the same way, so the array length always equals nCount.
            String[] astrNames = new String[nCount];
            for (int i = 0; i < nCount; i++)
            {
                astrNames[i] = listFiles[i];
            }

            // Show the add to PCM dialog
            UISDK.TPCMUIReturnCode res = UISDK.PCMUI_AddToMeltaTraWiz(IntPtr.Zero, "", hWnd, strName, astrNames, nCount);

            return (res == UISDK.TPCMUIReturnCode.pcmSuccess);
        }

        #endregion

        #region ***private members***

        /// <summary>
        /// The red background appears only inside a designer, and the back colour is left unchanged
        /// at run time.
        /// </summary>
        private void AddToMeltaTraWiz_Load(object sender, System.EventArgs e)
        {
            // Set the BackColor to red only at design-time
            if (IsDesignerHosted)
            {
                this.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Walks from this control up through its parents, passing over controls without a site.
        /// The first sited control whose site is in design mode gives true. If none is in design
        /// mode, the result is false.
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
        
        #endregion

        #region ***Component Designer generated code***
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // disposing is false when called from a finalizer, and then managed members are not
            // touched.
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
            // AddToMeltaTraWiz
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AddToMeltaTraWiz";
            this.Load += new System.EventHandler(this.AddToMeltaTraWiz_Load);
            this.ResumeLayout(false);

        }
        #endregion



    } //class AddToMeltaTraWiz
} //namespace MeltaTra.UI
