using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// A project of a repository, at its top or in a project folder
    /// </summary>
    public class Project : ProjectItem
    {
        private Repository m_oRepos;

        #region Properties
        /// <summary>
        /// A project is its own project
        /// </summary>
        public override Project GetProject { get { return this; } }
        /// <summary>
        /// The repository is kept here, since the base reaches it through the project
        /// </summary>
        public override Repository GetRepository { get { return m_oRepos; } }
        #endregion
        #region Constructors
        /// <summary>
        /// A project at the top of the repository, with no parent
        /// </summary>
        internal Project(SDK.TStreamType tProject, Repository oRepos)
            : base(tProject, null, null, null)
        {
            m_oRepos = oRepos;
        }
        /// <summary>
        /// A project held in a project folder, which is its parent
        /// </summary>
        internal Project(SDK.TStreamType tProject, ProjectFolder oFolder)
            : base(tProject, null, null, oFolder)
        {
            m_oRepos = oFolder.GetRepository;
        }
        #endregion
    }
    /// <summary>
    /// Provides access to list of projects
    /// </summary>
    public class Projects : ProjectItems
    {
        #region Constructors
        /// <summary>
        /// The projects of a repository, with the given filter and recursion flags
        /// </summary>
        protected internal Projects(Repository oRepos, uint nFlags, uint nRecurseFlags)
            : base(oRepos, nFlags, nRecurseFlags)
        {
        }
        /// <summary>
        /// The active projects held in a project folder: 992 is pcmStreamGetProjects |
        /// pcmStreamGetActive (0x20 + 0x3C0)
        /// </summary>
        protected internal Projects(ProjectFolder oFolder)
            : base(oFolder, 992u, 0u)
        {
        }
        #endregion
    }
}
