using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Represents a single item in a MeltaTra Changeset.
    /// </summary>
    public class ChangeItem
    {
        /// <summary>
        /// Mirrors the numeric values of the item type the item data carries. The numbers must stay
        /// in step with it, since ImagePath casts the raw value to this enum.
        /// </summary>
        private enum TItemType
        {
            itemtypeAdd = 0,
            itemtypeEdit = 1,
            itemtypeAddFolder = 2,
            itemtypeDelete = 3,
            itemtypeDeleteFolder = 4
        };

        private SDK.TChangeItem m_tItem;
        private Changeset m_oChangeset;

        internal ChangeItem(Changeset oChangeset, SDK.TChangeItem tChangeItem)
        {
            m_oChangeset = oChangeset;
            m_tItem = tChangeItem;
        }

        /// <summary>
        /// The MeltaTra Change ID, applicable to submitted changes.
        /// </summary>
        public uint ChangeID
        {
            get
            {
                return m_tItem.nChangeID;
            }
        }

        /// <summary>
        /// The MeltaTra Change ID (as a string), applicable to submitted changes.
        /// </summary>
        public string ChangeIDString
        {
            get
            {
                return m_tItem.strChangeID;
            }
        }

        /// <summary>
        /// The item number which identifies the item in the changeset.
        /// </summary>
        public uint Item
        {
            get
            {
                return m_tItem.nItem;
            }
        }

        /// <summary>
        /// The type of the item - add, edit etc 
        /// </summary>
        public SDK.TPCMChangeItemType Type
        {
            get
            {
                return m_tItem.nType;
            }
        }

        /// <summary>
        /// The MeltaTra Folder ID, if the item represents a folder.
        /// </summary>
        public uint FolderID
        {
            get
            {
                return m_tItem.tFolderID;
            }
        }

        /// <summary>
        /// The MeltaTra File ID, if the item represents a file.
        /// </summary>
        public uint FileID
        {
            get
            {
                return m_tItem.tFileID;
            }
        }

        /// <summary>
        /// The path of the file or folder, including the file name if FileType=True.
        /// </summary>
        public string Path
        {
            get
            {
                return m_tItem.strPath;
            }
        }

        /// <summary>
        /// The new path of the file or folder, including the file name if FileType=True. Only applicable for rename or move operations.
        /// </summary>
        public string RenamePath
        {
            get
            {
                return m_tItem.strRenamePath;
            }
        }

        /// <summary>
        /// The server revision of the item before any change is made (0 for a new file).
        /// </summary>
        public StreamFileRev ServerBaseRevision
        {
            get
            {
                // A base revision of 0 means the item had no server revision before the change, as
                // for a new file, so no revision object exists.
                if (m_tItem.nServerBaseRevision == 0)
                    return null;
                // The revision is found through the stream by path. A null result means either the
                // path is not in the stream or the revision number is not in its history.
                StreamFile oFile = this.Changeset.Stream.FileByPath(m_tItem.strPath);
                if (oFile != null)
                {
                    return oFile.Revisions.ByRevision(m_tItem.nServerBaseRevision);
                }
                return null;
            }
        }

        /// <summary>
        /// The server revision of the item after it has been integrated or submitted.
        /// </summary>
        public StreamFileRev ServerNewRevision
        {
            get
            {
                // Zero means the item has not yet been integrated or submitted, so there is no new
                // server revision to look up.
                if (m_tItem.nServerNewRevision == 0)
                    return null;
                StreamFile oFile = this.Changeset.Stream.FileByPath(m_tItem.strPath);
                if (oFile != null)
                {
                    return oFile.Revisions.ByRevision(m_tItem.nServerNewRevision);
                }
                return null;
            }
        }

        /// <summary>
        /// The local base revision of the item.
        /// </summary>
        public uint LocalBaseRevision
        {
            get
            {
                return m_tItem.nLocalBaseRevision;
            }
        }

        /// <summary>
        /// The local new/current revision of the item.
        /// </summary>
        public uint LocalNewRevision
        {
            get
            {
                return m_tItem.nLocalNewRevision;
            }
        }

        /// <summary>
        /// If FileType=True, time/date stamp of the item.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                // A year of 0 marks an unset timestamp. It also stops the DateTime constructor
                // from throwing on year 0. Folders always get the default value.
                if (m_tItem.bFileType == true && m_tItem.oTimestamp.nYear > 0)
                    return new DateTime(m_tItem.oTimestamp.nYear, m_tItem.oTimestamp.nMonth, m_tItem.oTimestamp.nDay, m_tItem.oTimestamp.nHour, m_tItem.oTimestamp.nMinute, m_tItem.oTimestamp.nSecond);
                // Returns DateTime.MinValue (1 Jan 0001), which callers should treat as "no
                // timestamp".
                return new DateTime();
            }
        }

        /// <summary>
        /// If FileType=True, time/date stamp of the item. Useful when displaying changesets in user interfaces.
        /// </summary>
        public string DisplayTime
        {
            get
            {
                // Folders show an empty string, not the formatted MinValue. A file with an unset
                // timestamp still shows that MinValue text.
                if (m_tItem.bFileType == true)
                    return this.Timestamp.ToString();
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// If FileType=True, the type of the file item, as specified in the MeltaTra administrator.
        /// </summary>
        public FileType FileType
        {
            get
            {
                // An empty MIME type means no file type is assigned. Returning null here skips the
                // repository lookup.
                if (m_tItem.strMIMEType.Length == 0)
                    return null;

                return this.Changeset.Stream.Repository.LookupFileType(m_tItem.strMIMEType);
            }
        }

        /// <summary>
        /// Indicates whether the item is being reinstated from a previous delete or move operation.
        /// </summary>
        public bool Reinstate
        {
            get
            {
                return m_tItem.bReinstate;
            }
        }

        /// <summary>
        /// Indicates whether the item being merged in from a different stream.
        /// </summary>
        public bool Merge
        {
            get
            {
                return m_tItem.bMerge;
            }
        }

        /// <summary>
        /// Shows the value of LockFlags at the time of change
        /// </summary>
        public uint LockFlags
        {
            get
            {
                return m_tItem.dwLockFlags;
            }
        }
        /// <summary>
        /// Indicates that the ChangeItem represents a file rather than a folder.
        /// </summary>
        public bool IsFileType
        {
            get
            {
                return m_tItem.bFileType;
            }
        }

        /// <summary>
        /// For a file item, the local new revision number, or else the local base revision number.
        /// </summary>
        public string DisplayRevision
        {
            get
            {
                // Prefers the new revision and falls back to the base. For example, new 0 and base
                // 7 shows "7", while new 8 and base 7 shows "8". If both are 0 it shows an empty
                // string.
                if (m_tItem.bFileType == true)
                {
                    if (m_tItem.nLocalNewRevision > 0)
                        return m_tItem.nLocalNewRevision.ToString();
                    if (m_tItem.nLocalBaseRevision > 0)
                        return m_tItem.nLocalBaseRevision.ToString();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The path to an image to represent the item in a change in a user interface.
        /// </summary>
        public string ImagePath
        {
            get
            {
                string strImagePath;
                // The default branch covers itemtypeDeleteFolder and also any unknown value, so a
                // type number outside the enum still gets an image, shown as a folder delete.
                switch ((TItemType)m_tItem.nType)
                {
                    case TItemType.itemtypeAdd:
                        strImagePath = "images/itemtypeAdd.GIF";
                        break;
                    case TItemType.itemtypeEdit:
                        strImagePath = "images/itemtypeEdit.GIF";
                        break;
                    case TItemType.itemtypeDelete:
                        strImagePath = "images/itemtypeDelete.GIF";
                        break;
                    case TItemType.itemtypeAddFolder:
                        strImagePath = "images/itemtypeAddFolder.GIF";
                        break;
                    default:
                        strImagePath = "images/itemtypeDeleteFolder.GIF";
                        break;
                }
                return strImagePath;
            }

        }

        /// <summary>
        /// The MeltaTra Changeset to which the ChangeItem belongs.
        /// </summary>
        public Changeset Changeset
        {
            get
            {
                return m_oChangeset;
            }
        }
    }
}
