/*
 * Holds one issue action as read from the SDK: its ids, flags and four id arrays, plus the
 * Connection used to resolve them. EndState, ValidEndUsers, ValidOperators, NotifiedUsers and
 * MandatoryFields turn the stored ids into objects on every read. Each read builds new enumerators
 * and a new list, so changes made to a returned list are not kept.
 */
using System;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueAction
    {
        private uint m_nId;
        private uint m_nType;
        private string m_strName;
        private string m_strLabel;
        private uint m_nEndState;
        private SDK.TPCMIssueActionEndUserType m_tEndUserType;
        /// <summary>
        /// Id arrays are kept as received and are resolved only when the matching property is read.
        /// </summary>
        private uint[] m_anValidEndUsers;
        private uint[] m_anValidOperators;
        private uint[] m_anMandatoryFields;
        private uint[] m_anNotifiedUsers;
        private bool m_bNeedsDescription;
        private bool m_bRejectChanges;
        private bool m_bRequiresChange;
        private bool m_bRequiresTime;
        private Connection m_oConnection;

        /// <summary>
        /// Sentinel compared against the entries of the user and group id arrays; a scan stops at
        /// the first entry equal to it. Because this is a public field, changing it changes where
        /// those scans stop.
        /// </summary>
        public uint PCMNoMoreItems = 2000;

        public IssueAction(uint nId,
        uint nType,
        string strName,
        string strLabel,
        uint nEndState,
        SDK.TPCMIssueActionEndUserType tEndUserType,
        uint[] anValidEndUsers,
        uint[] anValidOperators,
        uint[] anMandatoryFields,
        uint[] anNotifiedUsers,
        bool bNeedsDescription,
        bool bRejectChanges,
        bool bRequiresChange,
        bool bRequiresTime,
        Connection oConnection)
        {
            m_nId = nId;
            m_nType = nType;
            m_strName = strName;
            m_strLabel = strLabel;
            m_nEndState = nEndState;
            m_tEndUserType = tEndUserType;
            m_anValidEndUsers = anValidEndUsers;
            m_anValidOperators = anValidOperators;
            m_anMandatoryFields = anMandatoryFields;
            m_anNotifiedUsers = anNotifiedUsers;
            m_bNeedsDescription = bNeedsDescription;
            m_bRejectChanges = bRejectChanges;
            m_bRequiresChange = bRequiresChange;
            m_bRequiresTime = bRequiresTime;
            m_oConnection = oConnection;
        }

        public uint Id
        {
            get { return m_nId; }
        }

        public uint Type
        {
            get { return m_nType; }
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Label
        {
            get { return m_strLabel; }
        }

        /// <summary>
        /// m_nType is passed where Issue passes its type id, so the end state is looked up among
        /// the states of that type.
        /// </summary>
        public IssueState EndState
        {
            get 
            {
                IssueStateEnum oStates = new IssueStateEnum(m_oConnection, m_nType);
                return oStates.GetById( m_nEndState );
            }
        }

        public SDK.TPCMIssueActionEndUserType EndUserType
        {
            get { return m_tEndUserType; }
        }

        public List<UserOrGroup> ValidEndUsers
        {
            get 
            {
                // Every read makes one or two lookups per id, so cache the list if it is read
                // inside a loop.
                List<UserOrGroup> aoUsers = new List<UserOrGroup>();
                UserEnum oUsers = new UserEnum(m_oConnection);
                GroupEnum oGroups = new GroupEnum(m_oConnection);

                // Each id is tried as a user first, then as a group, and ids matching neither are
                // dropped without notice. Example: {5, 9, 2000, 7} looks up 5 and 9 and stops at
                // 2000, so 7 is never read.
                for (int i = 0; i < m_anValidEndUsers.Length; i++)
                {
                    if (m_anValidEndUsers[i] == PCMNoMoreItems)
                        break;

                    UserOrGroup oUserOrGroup = oUsers.GetById(m_anValidEndUsers[i]);
                    if (oUserOrGroup == null)
                        oUserOrGroup = oGroups.GetById(m_anValidEndUsers[i]);

                    if (oUserOrGroup != null)
                        aoUsers.Add(oUserOrGroup);
                }

                return aoUsers;
            }
        }
      
        public List<UserOrGroup> ValidOperators
        {
            get
            {
                List<UserOrGroup> aoUsers = new List<UserOrGroup>();
                UserEnum oUsers = new UserEnum(m_oConnection);
                GroupEnum oGroups = new GroupEnum(m_oConnection);

                // Same resolution as ValidEndUsers, applied to the operator ids.
                for (int i = 0; i < m_anValidOperators.Length; i++)
                {
                    if (m_anValidOperators[i] == PCMNoMoreItems)
                        break;

                    UserOrGroup oUserOrGroup = oUsers.GetById(m_anValidOperators[i]);
                    if (oUserOrGroup == null)
                        oUserOrGroup = oGroups.GetById(m_anValidOperators[i]);

                    if (oUserOrGroup != null)
                        aoUsers.Add(oUserOrGroup);
                }

                return aoUsers;
            }
        }

        public List<IssueField> MandatoryFields
        {
            get
            {
                List<IssueField> aoMandatoryFields = new List<IssueField>();
                IssueFieldEnum oFields = new IssueFieldEnum(m_oConnection, m_nType);

                // This array ends at the first zero rather than at PCMNoMoreItems.
                // IssueFieldEnum.GetById never returns null, so an id it cannot find still adds a
                // placeholder field named "Unknown" with id 0.
                for (int i = 0; i < m_anMandatoryFields.Length; i++)
                {
                    if (m_anMandatoryFields[i] == 0)
                        break;

                    aoMandatoryFields.Add(oFields.GetById(m_anMandatoryFields[i]));
                }

                return aoMandatoryFields;
            }
        }
   
        public List<UserOrGroup> NotifiedUsers
        {
            get 
            {
                List<UserOrGroup> aoUsers = new List<UserOrGroup>();
                UserEnum oUsers = new UserEnum(m_oConnection);
                GroupEnum oGroups = new GroupEnum(m_oConnection);

                // Same resolution as ValidEndUsers, applied to the notified ids; the result can
                // hold groups as well as users.
                for (int i = 0; i < m_anNotifiedUsers.Length; i++)
                {
                    if (m_anNotifiedUsers[i] == PCMNoMoreItems)
                        break;

                    UserOrGroup oUserOrGroup = oUsers.GetById(m_anNotifiedUsers[i]);
                    if (oUserOrGroup == null)
                        oUserOrGroup = oGroups.GetById(m_anNotifiedUsers[i]);

                    if (oUserOrGroup != null)
                        aoUsers.Add(oUserOrGroup);
                }

                return aoUsers;
            }
        }
    
        public bool NeedsDescription
        {
            get { return m_bNeedsDescription; }
        }

        public bool RejectChanges
        {
            get { return m_bRejectChanges; }
        }

        public bool RequiresChanges
        {
            get { return m_bRequiresChange; }
        }

        public bool RequiresTime
        {
            get { return m_bRequiresTime; }
        }
    }
}
