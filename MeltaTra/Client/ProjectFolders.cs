/*
 * Wraps folder records from the server as typed objects and creates new folders under a parent.
 * VersionFolder and TaskFolder differ only in where they take their project and version from. Each
 * collection passes default query flags to the ProjectItems base, which opens a child query on the
 * server. AddFolder fills a TStreamType, creates it through that query handle, reports errors
 * through HandleExceptions and wraps the record it sent.
 */
using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// A class that represents a folder used in project hierarchies
    /// </summary>
    public class VersionFolder : ProjectItem
    {
        /// <summary>
        /// GetProject is virtual, so a ProjectFolder parent yields no project here; the version is
        /// always left null.
        /// </summary>
        internal VersionFolder(SDK.TStreamType tFolder, ProjectItem oParent)
            : base(tFolder, oParent.GetProject, null, oParent)
        {
        }

    };

    /// <summary>
    /// A collection class that represents a list of version folders
    /// </summary>
    public class VersionFolders : ProjectItems
    {
        /// <summary>
        /// The default flags select what the server query returns; the overload below lets callers
        /// pick their own flags.
        /// </summary>
        protected internal VersionFolders(ProjectItem oProject)
            : base(oProject, (0x83C0), 0)
        {
        }

        protected internal VersionFolders(ProjectItem oProject, uint nFlags, uint nRecurseFlags)
            : base(oProject, nFlags, nRecurseFlags)
        {
        }

        public VersionFolder AddFolder(string strName)
        {
            SDK.TStreamType tFolder = new SDK.TStreamType();

            tFolder.pszName = strName;
            // ParentId is 0 when the collection has no parent item.
            tFolder.nParentId = ParentId; // mark this folder as a child of the parent 
            tFolder.tType = SDK.TStreamDataType.pcmStreamTypeVersionFolder;

            tFolder.bIsActive = true;
            tFolder.bInheritOwnerFromParent = true;

            // The record goes by ref, so anything the call writes back, such as an id, is in the
            // wrapped object.
            SDK.TPCMReturnCode nRetVal = SDK.PCM_CreateStreamType(this.Repository.Connection.Handle, GetQueryHandle(), ref tFolder);

            // Runs whatever the result, before the success check.
            this.Repository.Connection.HandleExceptions();

            if (nRetVal == SDK.TPCMReturnCode.pcmSuccess)
            {
                // m_oParent is the same field that Parent exposes.
                return new VersionFolder(tFolder, this.m_oParent);
            }

            return null;
        }
    }

    /// <summary>
    /// A class that represents a folder used in task hierarchies
    /// </summary>
    public class TaskFolder : ProjectItem
    {
        /// <summary>
        /// A task folder shares its parent's project and version.
        /// </summary>
        internal TaskFolder(SDK.TStreamType tFolder, ProjectItem oParent)
            : base(tFolder, oParent.Project, oParent.Version, oParent)
        {
        }

    };

    public class TaskFolders : ProjectItems
    {
        protected internal TaskFolders(ProjectItem oParent)
            : base(oParent, (0x3C4), 0)
        {
        }

        protected internal TaskFolders(ProjectItem oParent, uint nFlags, uint nRecursiveFlags)
            : base(oParent, nFlags, nRecursiveFlags)
        {
        }

        public TaskFolder AddFolder(string strName)
        {
            SDK.TStreamType tFolder = new SDK.TStreamType();

            tFolder.pszName = strName;
            tFolder.nParentId = ParentId; // mark this folder as a child of the parent 
            // Task folders use the feature type; with no stream and bCreateNewStream false,
            // ProjectItems.CreateChild turns them into TaskFolder rather than Feature.
            tFolder.tType = SDK.TStreamDataType.pcmStreamTypeFeature;

            tFolder.bIsActive = true;
            tFolder.bInheritOwnerFromParent = true;
            tFolder.bCreateNewStream = false;

            SDK.TPCMReturnCode nRetVal = SDK.PCM_CreateStreamType(this.Repository.Connection.Handle, GetQueryHandle(), ref tFolder);

            this.Repository.Connection.HandleExceptions();

            if (nRetVal == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new TaskFolder(tFolder, this.Parent);
            }

            return null;
        }



    }

}
