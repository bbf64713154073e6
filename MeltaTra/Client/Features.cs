using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// A class that represents a feature, this can be a branch or a featurefolder
    /// We announce this as ProjectItem to save duplicating effort
    /// </summary>
    public class Feature : ProjectItem
    {
        internal Feature(SDK.TStreamType tFeature, ProjectItem oParent)
            : base(tFeature, oParent.Project, oParent.Version, oParent)
        {
        }


        /// <summary>
        /// Indicates whether this object is a folder or not
        /// </summary>
        public bool IsFolder()
        {
            // A folder has no stream of its own: stream id zero and created without a new stream.
            // A branch always has a nonzero stream id.
            return ((m_tItem.nStreamId == 0x00) && (!m_tItem.bCreateNewStream));
        }


        /// <summary>
        /// If this is a branch/feature, will complete and merge changes to its parent. 
        /// </summary>
        public SDK.TPCMReturnCode CompleteAndMerge()
        {
            // A zero stream id means a folder, which has nothing to complete or merge.
            if (StreamId == 0)
            {
                return SDK.TPCMReturnCode.pcmFailure; //its a folder
            }

            if (Parent == null)
            {
                return SDK.TPCMReturnCode.pcmFailure; //no parent
            }

            // A parent sharing this item's stream means this item is the trunk itself, so there is
            // nothing to merge into.
            if (Parent.StreamId == StreamId)
            {
                return SDK.TPCMReturnCode.pcmFailure; //can't complete and merge from trunk to trunk..
            }

            //do a clobber, note if you have nothing to merge, this will complete the branch..
            SDK.TPCMReturnCode nRetVal = SDK.PCM_StreamClobber(this.Repository.Connection.Handle, Repository.Id, Name, StreamId, "", "", Parent.StreamId, "", false, Id);
            // Runs after every call, so any error on the connection is raised before the return
            // code reaches the caller.
            this.Repository.Connection.HandleExceptions();

            return nRetVal;

        }

    };

    public class Features : ProjectItems
    {
        protected internal Features(ProjectItem oParent)
            : base(oParent, (0x3C2), 0)
        {
        }

        protected internal Features(ProjectItem oParent, uint nFlags, uint nRecursiveFlags)
            : base(oParent, nFlags, nRecursiveFlags)
        {
        }

        /// <summary>
        /// adds a new feature under the the project, as a child to the current stream
        /// </summary>
        public Feature AddFeature(string strName)
        {
            SDK.TStreamType tFeature = new SDK.TStreamType();

            tFeature.pszName = strName;
            tFeature.nParentId = ParentId; // mark this folder as a child of the parent 
            tFeature.tType = SDK.TStreamDataType.pcmStreamTypeFeature;

            tFeature.bIsActive = true;
            tFeature.bInheritOwnerFromParent = true;
            // This flag is what makes the item a branch rather than a task folder; the matching
            // call in TaskFolders sets it false.
            tFeature.bCreateNewStream = true;

            SDK.TPCMReturnCode nRetVal = SDK.PCM_CreateStreamType(this.Repository.Connection.Handle, GetQueryHandle(), ref tFeature);

            this.Repository.Connection.HandleExceptions();

            if (nRetVal == SDK.TPCMReturnCode.pcmSuccess)
            {
                // The new feature hangs under this collection's parent item, not under the
                // collection.
                return new Feature(tFeature, this.Parent);
            }

            return null;
        }
    }
}
