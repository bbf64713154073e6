// Stand-in for the product's native SDK and its server; it is not the product. Client workspaces,
// their folders and files on disk and workspace transactions. Tables:
//   workspaces(id, repos_id, stream_id, stream_folder, root, name): root is the workspace's folder
//     on disk, stream_folder the stream folder written under it ("" for the whole stream).
//   ws_items(id, ws_id, path, is_folder, file_id, base_rev, pending, old_path, exclusive): what a
//     workspace holds, by stream path; base_rev is the stream revision it has on disk, pending the
//     SDK.TPCMChangeItemType of its local change (-1 none; 1 is a checkout), old_path the path
//     before a move, exclusive a checkout that locks out other workspaces.
// A transaction checks each operation when it is given and applies them in order on commit.
#include "streams.h"
#include <filesystem>
#include <fstream>
#include <set>
#include <sstream>

namespace fs = std::filesystem;

static Schema s_oWorkspacesSchema(
	"CREATE TABLE IF NOT EXISTS workspaces(id INTEGER PRIMARY KEY, repos_id INTEGER, stream_id INTEGER, stream_folder TEXT,"
	" root TEXT, name TEXT);"
	"CREATE TABLE IF NOT EXISTS ws_items(id INTEGER PRIMARY KEY, ws_id INTEGER, path TEXT, is_folder INTEGER DEFAULT 0,"
	" file_id INTEGER DEFAULT 0, base_rev INTEGER DEFAULT 0, pending INTEGER DEFAULT -1, old_path TEXT DEFAULT '',"
	" exclusive INTEGER DEFAULT 0);");

static std::string Trim(std::string str)
{
	while (!str.empty() && str.back() == '/')
		str.pop_back();
	size_t nStart = str.find_first_not_of('/');
	return nStart == std::string::npos ? std::string() : str.substr(nStart);
}

static bool Under(const std::string& strPath, const std::string& strFolder)
{
	return strFolder.empty() || strPath == strFolder || (strPath.compare(0, strFolder.size() + 1, strFolder + "/") == 0);
}

bool LoadWs(const Ws* pWs, WsInfo& t)
{
	if (pWs == nullptr)
		return false;
	Begin(pWs->pConn);
	Q q("SELECT id, repos_id, stream_id, stream_folder, root FROM workspaces WHERE id = ?");
	q.Bind(pWs->nId);
	if (!q.Row())
		return false;
	t.nId = (uint32_t)q.Int(0);
	t.nReposId = (uint32_t)q.Int(1);
	t.nStreamId = (uint32_t)q.Int(2);
	t.strFolder = q.Text(3);
	t.strRoot = q.Text(4);
	return true;
}

std::string DiskPath(const WsInfo& t, const std::string& strStreamPath)
{
	std::string strRel = Trim(strStreamPath.substr(std::min(t.strFolder.size(), strStreamPath.size())));
	return strRel.empty() ? t.strRoot : t.strRoot + "/" + strRel;
}

bool StreamPath(const WsInfo& t, const std::string& strGiven, std::string& strPath)
{
	std::string str = strGiven;
	if (!str.empty() && str[0] == '/')
	{
		str = fs::path(str).lexically_normal().string();
		if (!Under(Trim(str), Trim(t.strRoot)))
			return false;
		str = str.substr(std::min(t.strRoot.size(), str.size()));
	}
	str = Trim(str);
	strPath = t.strFolder.empty() ? str : (str.empty() ? t.strFolder : t.strFolder + "/" + str);
	return true;
}

bool ReadDisk(const std::string& strPath, std::string& strContent)
{
	std::ifstream oIn(strPath, std::ios::binary);
	if (!oIn)
		return false;
	std::ostringstream oBuf;
	oBuf << oIn.rdbuf();
	strContent = oBuf.str();
	return true;
}

static void WriteDisk(const std::string& strPath, const std::string& strContent)
{
	std::error_code ec;
	fs::create_directories(fs::path(strPath).parent_path(), ec);
	std::ofstream oOut(strPath, std::ios::binary | std::ios::trunc);
	oOut.write(strContent.data(), (std::streamsize)strContent.size());
}

TRC SyncWorkspace(const WsInfo& t, int64_t nRef)
{
	bool bConflicts = false;
	std::set<int64_t> setFiles;
	for (const StreamRev& tRev : FilesAtRef(t.nStreamId, nRef))
	{
		if (!Under(tRev.strPath, t.strFolder))
			continue;
		setFiles.insert(tRev.nFileId);
		Q q("SELECT id, base_rev, pending, path FROM ws_items WHERE ws_id = ? AND file_id = ?");
		q.Bind(t.nId).Bind(tRev.nFileId);
		if (q.Row())
		{
			if (q.Int(1) == tRev.nRev && q.Text(3) == tRev.strPath)
				continue;
			if (q.Int(2) >= 0)
			{
				bConflicts = true;
				continue;
			}
			std::error_code ec;
			fs::remove(DiskPath(t, q.Text(3)), ec);
			WriteDisk(DiskPath(t, tRev.strPath), tRev.strContent);
			Q("UPDATE ws_items SET path = ?, base_rev = ? WHERE id = ?").Bind(tRev.strPath).Bind(tRev.nRev).Bind(q.Int(0)).Run();
		}
		else
		{
			WriteDisk(DiskPath(t, tRev.strPath), tRev.strContent);
			Q qAdd("INSERT INTO ws_items(ws_id, path, file_id, base_rev) VALUES(?, ?, ?, ?)");
			qAdd.Bind(t.nId).Bind(tRev.strPath).Bind(tRev.nFileId).Bind(tRev.nRev).Run();
		}
	}
	// files the stream does not hold at that change
	Q qAll("SELECT id, path, pending, file_id FROM ws_items WHERE ws_id = ? AND is_folder = 0 AND file_id <> 0");
	qAll.Bind(t.nId);
	while (qAll.Row())
	{
		if (setFiles.count(qAll.Int(3)) != 0)
			continue;
		if (qAll.Int(2) >= 0)
		{
			bConflicts = true;
			continue;
		}
		std::error_code ec;
		fs::remove(DiskPath(t, qAll.Text(1)), ec);
		Q("DELETE FROM ws_items WHERE id = ?").Bind(qAll.Int(0)).Run();
	}
	return bConflicts ? pcmHasConflicts : pcmSuccess;
}

TRC SubmitWorkspace(Conn* pConn, uint32_t nWsId, const std::string& strDescription, const std::string& strUser, int64_t nTime,
	const std::set<std::string>& setOnlyPaths)
{
	Ws tWs = { pConn, nWsId };
	WsInfo t;
	if (!LoadWs(&tWs, t))
		return Refuse(pConn, pcmFailure, "No workspace " + std::to_string(nWsId));
	std::vector<ChangeFile> arrFiles;
	std::vector<int64_t> arrIds;
	bool bConflicts = false;
	Q q("SELECT i.id, i.path, i.is_folder, i.pending, i.old_path, i.base_rev, COALESCE(f.head_rev, 0) FROM ws_items i"
		" LEFT JOIN files f ON f.id = i.file_id WHERE i.ws_id = ? AND i.pending >= 0 ORDER BY i.id");
	q.Bind(t.nId);
	while (q.Row())
	{
		if (!setOnlyPaths.empty() && setOnlyPaths.count(q.Text(1)) == 0)
			continue;
		int32_t tType = (int32_t)q.Int(3);
		if ((tType == 1 || tType == 3) && q.Int(5) < q.Int(6))
			bConflicts = true;
		ChangeFile tFile = { tType, q.Text(1), q.Text(4), "" };
		if ((tType == 0 || tType == 1) && q.Int(2) == 0)
			ReadDisk(DiskPath(t, tFile.strPath), tFile.strContent);
		arrFiles.push_back(tFile);
		arrIds.push_back(q.Int(0));
	}
	if (arrFiles.empty())
		return Refuse(pConn, pcmEmptyChangeset, "There are no changes to submit");
	if (bConflicts)
		return Refuse(pConn, pcmHasConflicts, "Files changed in the stream since they were checked out; update first");
	RecordChangeset(pConn, t.nStreamId, strDescription, strUser, nTime, arrFiles);
	for (int64_t nId : arrIds)
	{
		Q("DELETE FROM ws_items WHERE id = ? AND pending IN (3, 4)").Bind(nId).Run();
		Q qUpd("UPDATE ws_items SET pending = -1, old_path = '', exclusive = 0,"
			" file_id = COALESCE((SELECT id FROM files WHERE stream_id = ? AND path = ws_items.path AND deleted = 0), 0),"
			" base_rev = COALESCE((SELECT head_rev FROM files WHERE stream_id = ? AND path = ws_items.path AND deleted = 0), 0) WHERE id = ?");
		qUpd.Bind(t.nStreamId).Bind(t.nStreamId).Bind(nId).Run();
	}
	return pcmSuccess;
}

// ---- workspaces

struct TWorkspace
{
	uint32_t nId;
	void* tHandle;
	char* strPath;
	uint32_t nStreamID;
	char* strFriendlyPath;
};

static TRC CreateWorkspace(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* strStreamFolder, const char* strOSRootPath,
	const char* strFriendlyName)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	if (strOSRootPath == nullptr || *strOSRootPath == 0)
		return Refuse(pConn, pcmInvalidPath, "A workspace needs a folder");
	Q qStream("SELECT id FROM streams WHERE id = ? AND repos_id = ?");
	qStream.Bind(nStreamId).Bind(nReposId);
	if (!qStream.Row())
		return Refuse(pConn, pcmFailure, "No stream " + std::to_string(nStreamId));
	std::string strRoot = fs::absolute(strOSRootPath).lexically_normal().string();
	while (strRoot.size() > 1 && strRoot.back() == '/')
		strRoot.pop_back();
	Q qUsed("SELECT id FROM workspaces WHERE root = ?");
	qUsed.Bind(strRoot);
	if (qUsed.Row())
		return Refuse(pConn, pcmFailure, "A workspace already uses " + strRoot);
	std::error_code ec;
	fs::create_directories(strRoot, ec);
	Q qNew("INSERT INTO workspaces(repos_id, stream_id, stream_folder, root, name) VALUES(?, ?, ?, ?, ?)");
	qNew.Bind(nReposId).Bind(nStreamId).Bind(Trim(strStreamFolder ? strStreamFolder : "")).Bind(strRoot).Bind(strFriendlyName ? strFriendlyName : "").Run();
	Ws tWs = { pConn, (uint32_t)Q::LastId() };
	WsInfo t;
	if (!LoadWs(&tWs, t))
		return pcmFailure;
	return SyncWorkspace(t, 0);
}

extern "C" TRC PCM_CreateClientWorkspace(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* pszStreamFolderPath,
	const char* pszOSRootPath, const char* pszFriendlyName)
{
	return CreateWorkspace(hConnection, nReposId, nStreamId, pszStreamFolderPath, pszOSRootPath, pszFriendlyName);
}

extern "C" TRC PCM_CreateClientWorkspaceAdvanced(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* pszStreamFolderPath,
	const char* pszOSRootPath, const char* pszFriendlyName, BOOL32 bUpdate, BOOL32 bDownloadAllRevisions, BOOL32 bStoreDatabaseInHomeDir,
	BOOL32 bMakeFilesReadOnly)
{
	return CreateWorkspace(hConnection, nReposId, nStreamId, pszStreamFolderPath, pszOSRootPath, pszFriendlyName);
}

static TRC NextWorkspace(void* hConnection, void* hRepos, uint32_t* pnPos, TWorkspace* ptWorkspace, bool bFirst)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("SELECT id, root, stream_id, name FROM workspaces WHERE repos_id = ? AND id > ? ORDER BY id LIMIT 1");
	q.Bind(ReposId(hRepos)).Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	ptWorkspace->nId = (uint32_t)q.Int(0);
	ptWorkspace->tHandle = new Ws{ pConn, (uint32_t)q.Int(0) };
	ptWorkspace->strPath = q.Dup(1);
	ptWorkspace->nStreamID = (uint32_t)q.Int(2);
	ptWorkspace->strFriendlyPath = q.Dup(3);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstWorkspace(void* hConnection, void* hRepos, uint32_t* pnPos, TWorkspace* ptWorkspace)
{
	return NextWorkspace(hConnection, hRepos, pnPos, ptWorkspace, true);
}

extern "C" TRC PCM_GetNextWorkspace(void* hConnection, void* hRepos, uint32_t* pnPos, TWorkspace* ptWorkspace)
{
	return NextWorkspace(hConnection, hRepos, pnPos, ptWorkspace, false);
}

extern "C" TRC PCM_ReleaseWorkspace(void* hWorkspace)
{
	delete (Ws*)hWorkspace;
	return pcmSuccess;
}

extern "C" TRC PCM_DoesWSManagePath(void* hWorkspace, const char* strPath)
{
	WsInfo t;
	if (!LoadWs((Ws*)hWorkspace, t))
		return pcmFailure;
	std::string strStream;
	return (strPath != nullptr && strPath[0] == '/' && StreamPath(t, strPath, strStream)) ? pcmSuccess : pcmNotControlled;
}

extern "C" TRC PCM_WSDelete(void* hWorkspace, BOOL32 bDeleteFiles, BOOL32 bDeleteParentFolders)
{
	WsInfo t;
	if (!LoadWs((Ws*)hWorkspace, t))
		return pcmFailure;
	Q("DELETE FROM ws_items WHERE ws_id = ?").Bind(t.nId).Run();
	Q("DELETE FROM workspaces WHERE id = ?").Bind(t.nId).Run();
	std::error_code ec;
	if (bDeleteFiles)
		fs::remove_all(t.strRoot, ec);
	return pcmSuccess;
}

// ---- folders and files of a workspace

struct TWSFolderInfo
{
	void* ptHandle;
};

struct TWSFileInfo
{
	void* ptHandle;
	uint32_t nHeadRev;
	uint32_t nStatus;
};

struct WsFolder
{
	Ws tWs;
	std::string strPath;             // stream path of the folder, or of the file
};

// SDK.TPCMFileStates of a file the workspace holds; false when it holds none at that path.
static bool FileStatus(const WsInfo& t, const std::string& strPath, uint32_t* pnStatus, uint32_t* pnHeadRev)
{
	Q q("SELECT i.pending, i.old_path, i.exclusive, i.base_rev, COALESCE(f.head_rev, 0), i.file_id FROM ws_items i"
		" LEFT JOIN files f ON f.id = i.file_id WHERE i.ws_id = ? AND i.path = ? AND i.is_folder = 0");
	q.Bind(t.nId).Bind(strPath);
	if (!q.Row())
		return false;
	uint32_t nStatus = 0;
	if (q.Int(0) == 1)
		nStatus |= 0x0001 | (q.Int(2) ? 0x0040 : 0);
	if (q.Int(0) == 0)
		nStatus |= 0x0010;
	// Any change of this workspace's not submitted yet (add, checkout, delete, move): being changed.
	if (q.Int(0) >= 0)
		nStatus |= 0x0020;
	Q qOthers("SELECT 1 FROM ws_items i JOIN workspaces w ON w.id = i.ws_id WHERE w.stream_id = ? AND i.path = ? AND i.ws_id <> ?"
		" AND i.pending = 1 AND i.exclusive = 1");
	qOthers.Bind(t.nStreamId).Bind(strPath).Bind(t.nId);
	if (qOthers.Row())
		nStatus |= 0x0002;
	if (q.Int(3) < q.Int(4))
		nStatus |= 0x0080;
	std::string strDisk;
	if (q.Int(3) > 0 && ReadDisk(DiskPath(t, strPath), strDisk) && strDisk != RevContent(q.Int(5), q.Int(3)))
		nStatus |= 0x0100;
	*pnStatus = nStatus;
	if (pnHeadRev != nullptr)
		*pnHeadRev = (uint32_t)q.Int(4);
	return true;
}

static std::string InFolder(const std::string& strFolder, const std::string& strName)
{
	return strFolder.empty() ? Trim(strName) : strFolder + "/" + Trim(strName);
}

extern "C" TRC PCM_GetWSFolder(void* hWorkspace, const char* strPath, int32_t tPathType, TWSFolderInfo* ptFolder)
{
	WsInfo t;
	std::string strFolder;
	if (!LoadWs((Ws*)hWorkspace, t) || !StreamPath(t, strPath ? strPath : "", strFolder))
		return pcmNotControlled;
	if (tPathType == 2)
		strFolder = strFolder.substr(0, strFolder.rfind('/') == std::string::npos ? 0 : strFolder.rfind('/'));
	if (!Under(strFolder, t.strFolder) || !fs::is_directory(DiskPath(t, strFolder)))
		return pcmNotControlled;
	ptFolder->ptHandle = new WsFolder{ *(Ws*)hWorkspace, strFolder };
	return pcmSuccess;
}

extern "C" TRC PCM_ReleaseWSFolder(void* ptFolder)
{
	delete (WsFolder*)ptFolder;
	return pcmSuccess;
}

extern "C" TRC PCM_GetWSFolderFile(void* ptFolder, const char* strPath, TWSFileInfo* ptFile)
{
	WsFolder* pFolder = (WsFolder*)ptFolder;
	WsInfo t;
	if (pFolder == nullptr || !LoadWs(&pFolder->tWs, t))
		return pcmFailure;
	std::string strFile = InFolder(pFolder->strPath, strPath ? strPath : "");
	if (!FileStatus(t, strFile, &ptFile->nStatus, &ptFile->nHeadRev))
		return pcmNotControlled;
	ptFile->ptHandle = new WsFolder{ pFolder->tWs, strFile };
	return pcmSuccess;
}

extern "C" TRC PCM_ReleaseWSFile(void* ptFile)
{
	delete (WsFolder*)ptFile;
	return pcmSuccess;
}

extern "C" TRC PCM_GetWSFileStatus(void* ptFolder, const char* strPath, uint32_t* pnStatus)
{
	WsFolder* pFolder = (WsFolder*)ptFolder;
	WsInfo t;
	if (pFolder == nullptr || !LoadWs(&pFolder->tWs, t))
		return pcmFailure;
	return FileStatus(t, InFolder(pFolder->strPath, strPath ? strPath : ""), pnStatus, nullptr) ? pcmSuccess : pcmNotControlled;
}

// ---- transactions

enum { opAdd, opAddFolder, opCheckout, opUndoCheckout, opRevert, opDelete, opDeleteFolder, opMove, opMoveFolder, opCheckin };

struct Item
{
	int64_t nId = 0, nBase = 0, nFileId = 0;
	int nPending = -1;
	std::string strOldPath;
};

static bool FindItem(const WsInfo& t, const std::string& strPath, bool bFolder, Item& tItem)
{
	Q q("SELECT id, base_rev, file_id, pending, old_path FROM ws_items WHERE ws_id = ? AND path = ? AND is_folder = ?");
	q.Bind(t.nId).Bind(strPath).Bind(bFolder ? 1 : 0);
	if (!q.Row())
		return false;
	tItem.nId = q.Int(0);
	tItem.nBase = q.Int(1);
	tItem.nFileId = q.Int(2);
	tItem.nPending = (int)q.Int(3);
	tItem.strOldPath = q.Text(4);
	return true;
}

static bool Queued(const WsTxn* pTxn, int nOp, const std::string& strPath)
{
	for (const WsOp& tOp : pTxn->arrOps)
		if (tOp.nOp == nOp && (tOp.strPath == strPath || ((nOp == opMove || nOp == opMoveFolder) && tOp.strTo == strPath)))
			return true;
	return false;
}

// Whether the operation can be done, against the records and the operations queued before it.
static TRC Check(const WsInfo& t, const WsTxn* pTxn, const WsOp& tOp)
{
	Item tItem;
	bool bHeld = FindItem(t, tOp.strPath, tOp.nOp == opAddFolder || tOp.nOp == opDeleteFolder || tOp.nOp == opMoveFolder, tItem)
		|| Queued(pTxn, opAdd, tOp.strPath) || Queued(pTxn, opMove, tOp.strPath);
	switch (tOp.nOp)
	{
	case opAdd:
		return (!bHeld || tItem.nPending == 3) && fs::is_regular_file(DiskPath(t, tOp.strPath)) ? pcmSuccess : pcmFailure;
	case opAddFolder:
		return bHeld ? pcmFailure : pcmSuccess;
	case opCheckout:
	{
		if (!bHeld)
			return pcmNotControlled;
		if (tItem.nPending >= 0 || Queued(pTxn, opCheckout, tOp.strPath))
			return pcmAlreadyCheckedOut;
		uint32_t nStatus = 0;
		FileStatus(t, tOp.strPath, &nStatus, nullptr);
		return (nStatus & 0x0002) ? pcmCheckedOutExclusive : pcmSuccess;
	}
	case opUndoCheckout:
		return !bHeld ? pcmNotControlled : (tItem.nPending == 1 || Queued(pTxn, opCheckout, tOp.strPath)) ? pcmSuccess : pcmFailure;
	case opDeleteFolder:
	case opMoveFolder:
		if (!bHeld)
		{
			Q q("SELECT 1 FROM ws_items WHERE ws_id = ? AND path LIKE ? || '/%'");
			q.Bind(t.nId).Bind(tOp.strPath);
			bHeld = q.Row();
		}
		// fall through
	default:
		if (!bHeld)
			return pcmNotControlled;
		if (tOp.nOp == opMove || tOp.nOp == opMoveFolder)
		{
			Item tTo;
			if (FindItem(t, tOp.strTo, tOp.nOp == opMoveFolder, tTo))
				return pcmFailure;
		}
		return pcmSuccess;
	}
}

static void Restore(const WsInfo& t, const std::string& strPath, const Item& tItem)
{
	if (tItem.nBase > 0)
		WriteDisk(DiskPath(t, strPath), RevContent(tItem.nFileId, tItem.nBase));
}

static TRC Apply(const WsInfo& t, Conn* pConn, const WsOp& tOp)
{
	Item tItem;
	bool bFolder = tOp.nOp == opAddFolder || tOp.nOp == opDeleteFolder || tOp.nOp == opMoveFolder;
	bool bHeld = FindItem(t, tOp.strPath, bFolder, tItem);
	std::error_code ec;
	switch (tOp.nOp)
	{
	case opAdd:
		if (bHeld)
			Q("UPDATE ws_items SET pending = 1 WHERE id = ?").Bind(tItem.nId).Run();
		else
			Q("INSERT INTO ws_items(ws_id, path, pending) VALUES(?, ?, 0)").Bind(t.nId).Bind(tOp.strPath).Run();
		return pcmSuccess;
	case opAddFolder:
		fs::create_directories(DiskPath(t, tOp.strPath), ec);
		Q("INSERT INTO ws_items(ws_id, path, is_folder, pending) VALUES(?, ?, 1, 2)").Bind(t.nId).Bind(tOp.strPath).Run();
		return pcmSuccess;
	case opCheckout:
	{
		std::string strFlags;
		FileTypeFor(t.nReposId, tOp.strPath, &strFlags);
		Q qCheckout("UPDATE ws_items SET pending = 1, exclusive = ? WHERE id = ?");
		qCheckout.Bind(strFlags.find("exclusive") != std::string::npos ? 1 : 0).Bind(tItem.nId).Run();
		return pcmSuccess;
	}
	case opUndoCheckout:
		Q("UPDATE ws_items SET pending = -1, exclusive = 0 WHERE id = ?").Bind(tItem.nId).Run();
		Restore(t, tOp.strPath, tItem);
		return pcmSuccess;
	case opRevert:
	{
		if (tItem.nPending == 0 || tItem.nPending == 2)
		{
			Q("DELETE FROM ws_items WHERE id = ?").Bind(tItem.nId).Run();
			return pcmSuccess;
		}
		if (!tItem.strOldPath.empty())
			fs::remove(DiskPath(t, tOp.strPath), ec);
		Q qRevert("UPDATE ws_items SET pending = -1, exclusive = 0, path = CASE WHEN old_path = '' THEN path ELSE old_path END,"
			" old_path = '' WHERE id = ?");
		qRevert.Bind(tItem.nId).Run();
		Restore(t, tItem.strOldPath.empty() ? tOp.strPath : tItem.strOldPath, tItem);
		return pcmSuccess;
	}
	case opDelete:
		fs::remove(DiskPath(t, tOp.strPath), ec);
		if (tItem.nPending == 0)
			Q("DELETE FROM ws_items WHERE id = ?").Bind(tItem.nId).Run();
		else
			Q("UPDATE ws_items SET pending = 3 WHERE id = ?").Bind(tItem.nId).Run();
		return pcmSuccess;
	case opDeleteFolder:
	{
		fs::remove_all(DiskPath(t, tOp.strPath), ec);
		Q qAdded("DELETE FROM ws_items WHERE ws_id = ? AND pending IN (0, 2) AND (path = ? OR path LIKE ? || '/%')");
		qAdded.Bind(t.nId).Bind(tOp.strPath).Bind(tOp.strPath).Run();
		Q qDel("UPDATE ws_items SET pending = CASE WHEN is_folder = 1 THEN 4 ELSE 3 END WHERE ws_id = ? AND (path = ? OR path LIKE ? || '/%')");
		qDel.Bind(t.nId).Bind(tOp.strPath).Bind(tOp.strPath).Run();
		if (!(bHeld && tItem.nPending == 2) && !FindItem(t, tOp.strPath, true, tItem))
			Q("INSERT INTO ws_items(ws_id, path, is_folder, pending) VALUES(?, ?, 1, 4)").Bind(t.nId).Bind(tOp.strPath).Run();
		return pcmSuccess;
	}
	case opMove:
	case opMoveFolder:
	{
		if (tOp.bMoveActual)
		{
			fs::create_directories(fs::path(DiskPath(t, tOp.strTo)).parent_path(), ec);
			fs::rename(DiskPath(t, tOp.strPath), DiskPath(t, tOp.strTo), ec);
		}
		Q qMove("UPDATE ws_items SET path = ? || substr(path, ?), old_path = CASE WHEN old_path = '' AND pending <> 0 THEN path ELSE old_path END,"
			" pending = CASE WHEN pending = -1 THEN 1 ELSE pending END WHERE ws_id = ? AND is_folder = 0 AND (path = ? OR path LIKE ? || '/%')");
		qMove.Bind(tOp.strTo).Bind((int64_t)tOp.strPath.size() + 1).Bind(t.nId).Bind(tOp.strPath).Bind(tOp.strPath).Run();
		Q qFolders("UPDATE ws_items SET path = ? || substr(path, ?) WHERE ws_id = ? AND is_folder = 1 AND (path = ? OR path LIKE ? || '/%')");
		qFolders.Bind(tOp.strTo).Bind((int64_t)tOp.strPath.size() + 1).Bind(t.nId).Bind(tOp.strPath).Bind(tOp.strPath).Run();
		return pcmSuccess;
	}
	case opCheckin:
		return SubmitWorkspace(pConn, t.nId, "Checked in " + tOp.strPath, pConn ? pConn->strUser : "", NowUnix(), { tOp.strPath });
	}
	return pcmFailure;
}

extern "C" void* PCM_CreateWSTransaction(void* hWorkspace)
{
	WsInfo t;
	if (!LoadWs((Ws*)hWorkspace, t))
		return nullptr;
	return new WsTxn{ *(Ws*)hWorkspace, {} };
}

extern "C" TRC PCM_DestroyWSTransaction(void* ptWSTxn)
{
	delete (WsTxn*)ptWSTxn;
	return pcmSuccess;
}

extern "C" TRC PCM_CommitWSTransaction(void* ptWSTxn)
{
	WsTxn* pTxn = (WsTxn*)ptWSTxn;
	WsInfo t;
	if (pTxn == nullptr || !LoadWs(&pTxn->tWs, t))
		return pcmFailure;
	TRC tRet = pcmSuccess;
	for (const WsOp& tOp : pTxn->arrOps)
	{
		TRC tOpRet = Apply(t, pTxn->tWs.pConn, tOp);
		if (tRet == pcmSuccess)
			tRet = tOpRet;
	}
	pTxn->arrOps.clear();
	return tRet;
}

static TRC Queue(void* ptWSTxn, int nOp, const char* strPath, const char* strTo = nullptr, bool bMoveActual = false)
{
	WsTxn* pTxn = (WsTxn*)ptWSTxn;
	WsInfo t;
	if (pTxn == nullptr || !LoadWs(&pTxn->tWs, t))
		return pcmFailure;
	WsOp tOp = { nOp, "", "", bMoveActual };
	if (!StreamPath(t, strPath ? strPath : "", tOp.strPath) || (strTo != nullptr && !StreamPath(t, strTo, tOp.strTo)))
		return Refuse(pTxn->tWs.pConn, pcmNotControlled, std::string("Not in the workspace: ") + (strPath ? strPath : ""));
	TRC tRet = Check(t, pTxn, tOp);
	if (tRet != pcmSuccess)
		return Refuse(pTxn->tWs.pConn, tRet, "Can't do that to " + tOp.strPath);
	pTxn->arrOps.push_back(tOp);
	return pcmSuccess;
}

extern "C" TRC PCM_AddFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opAdd, strFilepath); }
extern "C" TRC PCM_AddFolder(void* ptWSTxn, const char* strFolderpath) { return Queue(ptWSTxn, opAddFolder, strFolderpath); }
extern "C" TRC PCM_CheckoutFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opCheckout, strFilepath); }
extern "C" TRC PCM_UndoCheckoutFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opUndoCheckout, strFilepath); }
extern "C" TRC PCM_RevertFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opRevert, strFilepath); }
extern "C" TRC PCM_DeleteFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opDelete, strFilepath); }
extern "C" TRC PCM_DeleteFolder(void* ptWSTxn, const char* strFolderpath) { return Queue(ptWSTxn, opDeleteFolder, strFolderpath); }
extern "C" TRC PCM_CheckinFile(void* ptWSTxn, const char* strFilepath) { return Queue(ptWSTxn, opCheckin, strFilepath); }

extern "C" TRC PCM_MoveFile(void* ptWSTxn, const char* strFromPath, const char* strToPath, BOOL32 bMoveActualFile)
{
	return Queue(ptWSTxn, opMove, strFromPath, strToPath ? strToPath : "", bMoveActualFile != 0);
}

extern "C" TRC PCM_MoveFolder(void* ptWSTxn, const char* strFromPath, const char* strToPath)
{
	return Queue(ptWSTxn, opMoveFolder, strFromPath, strToPath ? strToPath : "", true);
}
