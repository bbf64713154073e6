using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Interface to an task object in the src.PCM repository system
    /// </summary>
    public class Task : ProjectItem
    {
        #region Constructors
        /// <summary>
        /// A task takes its Project and Version from the item it is created under.
        /// </summary>
        internal Task(SDK.TStreamType tTask, ProjectItem oParent)
            : base(tTask, oParent.Project, oParent.Version, oParent)
        {
        }
        #endregion
    }
    /// <summary>
    /// Provides access to list of tasks
    /// </summary>
    public class Tasks : ProjectItems
    {
        #region Constructors
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a list of the tasks held below a project or release item
        /// </summary>
        protected internal Tasks(ProjectItem oParent)
            : base(oParent, (uint)SDK.TStreamDataGetOption.pcmStreamGetAllTasks, 0u)
        {
        }
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a recursive list of the tasks held below a project or release item
        /// </summary>
        protected internal Tasks(ProjectItem oParent, uint nFlags, uint nRecursiveFlags)
            : base(oParent, nFlags, nRecursiveFlags)
        {
        }
        /// <summary>
        /// This protected constructor is not intended for general use, it is used by derived classes to create a recursive list of the tasks held below a project or release item
        /// </summary>
        protected internal Tasks(Project oProject, DateTime tLastUpdateTime)
            : base(oProject, tLastUpdateTime)
        {
        }
        #endregion
        #region Members
        /// <summary>
        /// Adds a new task below the current project or release
        /// </summary>
        public Task AddTask(string strName, string strDescription)
        {
            // Unlike AddRelease, no new stream is requested and nStreamParentId is not set. The
            // parent is given as m_oParent.Id rather than ParentId.
            SDK.TStreamType tTask = new SDK.TStreamType();
            tTask.pszName = strName;
            tTask.pszDescription = strDescription;
            tTask.nParentId = m_oParent.Id;
            tTask.tType = SDK.TStreamDataType.pcmStreamTypeTask;
            tTask.bIsActive = true;
            tTask.bInheritOwnerFromParent = true;

            // tTask is passed by ref, so the Task is built from the struct as this call left it.
            // HandleExceptions runs before the return code is tested, and any code other than OK
            // gives null.
            SDK.TPCMReturnCode nResult = SDK.PCM_CreateStreamType(Repository.Connection.Handle, GetQueryHandle(), ref tTask);
            Repository.Connection.HandleExceptions();
            if (nResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new Task(tTask, m_oParent);
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
