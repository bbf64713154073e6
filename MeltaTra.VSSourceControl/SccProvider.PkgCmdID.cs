namespace MeltaTra.VSSourceControl {


    /// <summary>
    /// This static class holds all command Ids associated to the package commands.
    /// </summary>
    public static class CommandId
    {
        // Define the toolbar menus
                
        // Align this ID in SccProvider.ExternalSettings.cs.
        public const int imnuToolWindowToolbarMenu = 0x0201;
        
        // Scc Provider commands
        /// <summary>
        /// Command IDs run consecutively from 0x0100 and pair with GuidSCCProviderCmdSet.
        /// Renumbering one means changing every place that maps a command to this GUID.
        /// </summary>
        public const int icmdConnect = 0x0100;
        public const int icmdDisconnect = 0x0101;
        public const int icmdSelectRepos = 0x0102;
        public const int icmdGetSolution = 0x0103;
        public const int icmdAddToSourceControl = 0x0104;
        public const int icmdCheckout = 0x0105;
        public const int icmdRevert = 0x0106;
        public const int icmdDiffFile = 0x0107;
        public const int icmdFileHistory = 0x0108;
        public const int icmdFileAnnotate = 0x0109;
        public const int icmdUpdateToLatest = 0x010A;
        public const int icmdCheckConsistency = 0x010B;
        public const int icmdSubmit = 0x010C;
        public const int icmdWorkOnTask = 0x010D;
        public const int icmdRefreshWorkspace = 0x010E;
        public const int icmdViewChangesets = 0x010F;
        public const int icmdViewExplorer = 0x0110;
        public const int icmdViewLog = 0x0111;
        public const int icmdViewProjects = 0x0112;
        public const int icmdSubmitSelected = 0x0113;
        public const int icmdHelpUserGuide = 0x0114;
        public const int icmdHelpAdminGuide = 0x0115;
        
        // Icons
        public const int iiconProductIcon = 400;

        // Bitmaps 
        // Align this ID in SccProvider.ExternalSettings.cs.
        public const int ibmpToolbarMenusImages = 500;
        // Align this ID in SccProvider.ExternalSettings.cs.
        public const int ibmpToolWindowsImages = 501;

        // Icons ids in imglstToolWindows
        /// <summary>
        /// These are zero-based positions in the 501 image strip. Reordering the bitmap without
        /// changing these values gives tool windows the wrong icons.
        /// </summary>
        public const int iconWorkspaceChangesetsTab = 0;
        public const int iconWorkspaceExplorer = 1;
        public const int iconLog = 2;
        public const int iconProjectsPane = 3;
    }
    
    /// <summary>
    /// Define guid constants used in project.
    /// </summary>
    public static class GuidStrings
    {
        // Align this ID in SccProvider.ExternalSettings.cs.
        public const string GuidEmbeddedEditorFactory = "93fa4dc3-61ec-47af-b0ba-50cad3caf049";

        /// <summary>
        /// GUIDs that identify the package or service to the environment must stay fixed across
        /// releases, or registrations made by earlier installs stop matching.
        /// </summary>
        public const string GuidSccProvider = "3910FF75-D576-4fd8-9365-325FDD96D275";
        public const string GuidSccProviderService = "9395C7AF-433E-40ca-95EC-B156E33EC845";

        // Align this GUID in SccProvider.ExternalSettings.cs.
        public const string GuidMeltaTraPkg = "A1AEA1DE-2194-43b4-A1A1-970C82E6EA25";
        
        // Scc Provider Command Set
        public const string GuidSCCProviderCmdSet = "2C312532-E4A3-47de-9CA7-5BD770098633";
        
    }

} //namespace MeltaTra.VSSourceControl
