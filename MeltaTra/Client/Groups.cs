/*
 * Exposes the groups reachable through one Connection as a collection, calling the SDK through the
 * connection's handle each time instead of holding a list. Add creates a group and then finds it
 * again by name. ById and ByName each walk a fresh GroupEnum from the start, so every lookup costs
 * a pass over the groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class Groups : ICollection
    {
        Connection m_oConnection;

        public Groups(Connection oConnect)
        {
            m_oConnection = oConnect;
        }

        /// <summary>
        /// On success the new group is found by walking the groups for the first one with exactly
        /// this name, so an earlier group with the same name would be returned instead. Null comes
        /// back on failure or when no match is seen.
        /// </summary>
        public UserOrGroup Add(string strName, string strDescription)
        {
            SDK.TPCMReturnCode tPCMReturnCode = SDK.PCM_AddGroup(m_oConnection.Handle, strName, strDescription);
            m_oConnection.HandleExceptions();
            if (tPCMReturnCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                return ByName(strName);
            }
            return null;
        }

        public int Count
        {
            get
            {
                uint nCount = 0;
                // nCount starts at 0 and the return code is ignored, so 0 is returned if the SDK
                // call leaves it untouched.
                SDK.PCM_GetGroupCount(m_oConnection.Handle, ref nCount);
                m_oConnection.HandleExceptions();
                return (int)nCount;
            }
        }

        public void CopyTo(Array array, int index)
        {
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public UserOrGroup ById(uint nId)
        {
            foreach (UserOrGroup oGroup in this)
            {
                if (oGroup.Id == nId)
                {
                    return oGroup;
                }
            }
            return null;
        }

        public UserOrGroup ByName(string strName)
        {
            foreach (UserOrGroup oGroup in this)
            {
                if (oGroup.Name == strName)
                {
                    return oGroup;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return new GroupEnum(m_oConnection);
        }
    }
}
