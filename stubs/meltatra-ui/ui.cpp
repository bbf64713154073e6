// Stand-in for the product's native UI library (meltatra-ui.dll), a renderer of native dialogs; it
// is not the product. Each PCMUI_* export writes one line naming the dialog and its inputs to
// standard error (and to the file named by MELTATRA_UI_LOG, when set) and returns what a user who
// accepts it gives. An accepted dialog whose effect is one SDK action performs it through the SDK
// stand-in's exports, on the same store. Settings of the user's choices: MELTATRA_UI_REPOS and
// MELTATRA_UI_STREAM (where the add wizard without a connection puts the files),
// MELTATRA_UI_DESCRIPTION (the submit dialog's description).
#include "streams.h"
#include <cstdarg>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <string>
#include <vector>

// UISDK.TPCMUIReturnCode
enum { uiSuccess = 0, uiFailure = 1, uiOK = 2, uiCancel = 3, uiAbort = 4, uiNoChanges = 5 };

struct TRepository
{
	uint32_t nId;
	void* tHandle;
	char* strName;
	uint32_t nPermissions;
};

struct TWorkspace
{
	uint32_t nId;
	void* tHandle;
	char* strPath;
	uint32_t nStreamID;
	char* strFriendlyPath;
};

struct TStream
{
	uint32_t nId;
	uint32_t nParentId;
	char* strName;
	char* strDescription;
	uint32_t nRootFolderId;
	BOOL32 bIsFolder;
	uint32_t nLastParentRefNo;
	uint32_t nLockUserId;
	char* strStreamPath;
};

// The SDK stand-in's exports, as SDK.cs declares them.
extern "C"
{
	void* PCM_CreateConnectionByID(uint32_t nConnectionID, uint32_t nOptions);
	void PCM_DestroyConnection(void* hConnection);
	TRC PCM_GetFirstRepos(void* hConnection, intptr_t* pnPos, TRepository* ptRepos);
	TRC PCM_GetNextRepos(void* hConnection, intptr_t* pnPos, TRepository* ptRepos);
	TRC PCM_GetFirstWorkspace(void* hConnection, void* hRepos, uint32_t* pnPos, TWorkspace* ptWorkspace);
	TRC PCM_GetNextWorkspace(void* hConnection, void* hRepos, uint32_t* pnPos, TWorkspace* ptWorkspace);
	TRC PCM_ReleaseWorkspace(void* hWorkspace);
	TRC PCM_DoesWSManagePath(void* hWorkspace, const char* strPath);
	TRC PCM_GetFirstStream(void* hConnection, uint32_t nReposId, intptr_t* pnPos, TStream* ptStream);
	TRC PCM_GetNextStream(void* hConnection, uint32_t nReposId, intptr_t* pnPos, TStream* ptStream);
	TRC PCM_CreateClientWorkspace(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* strStreamFolderPath, const char* strOSRootPath, const char* strFriendlyName);
	void* PCM_CreateWSTransaction(void* hWorkspace);
	TRC PCM_DestroyWSTransaction(void* hTxn);
	TRC PCM_CommitWSTransaction(void* hTxn);
	TRC PCM_AddFile(void* hTxn, const char* strPath);
	TRC PCM_RevertFile(void* hTxn, const char* strPath);
	TRC PCM_CheckConsistency(void* hTxn);
	TRC PCM_SubmitChanges(void* hWorkspace, const char* strChangeID, const char* strDescription);
	TRC PCM_WSUpdateToLatest(void* hWorkspace);
}

static void Log(const char* strFormat, ...)
{
	char strLine[4096];
	va_list args;
	va_start(args, strFormat);
	vsnprintf(strLine, sizeof(strLine), strFormat, args);
	va_end(args);
	fprintf(stderr, "meltatra-ui: %s\n", strLine);
	const char* strLog = getenv("MELTATRA_UI_LOG");
	if (strLog != nullptr && *strLog != 0)
	{
		FILE* pFile = fopen(strLog, "a");
		if (pFile != nullptr)
		{
			fprintf(pFile, "%s\n", strLine);
			fclose(pFile);
		}
	}
}

static const char* Str(const char* str)
{
	return str ? str : "";
}

static std::string Setting(const char* strName)
{
	const char* str = getenv(strName);
	return str ? str : "";
}

// The string arrays come as UTF-16 (LPWStr); the SDK takes UTF-8.
static std::string Utf8(const char16_t* str)
{
	std::string strOut;
	for (; str != nullptr && *str != 0; ++str)
	{
		uint32_t c = *str;
		if (c >= 0xD800 && c < 0xDC00 && str[1] >= 0xDC00 && str[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++str - 0xDC00);
		if (c < 0x80)
			strOut += (char)c;
		else if (c < 0x800)
			strOut += { (char)(0xC0 | (c >> 6)), (char)(0x80 | (c & 0x3F)) };
		else if (c < 0x10000)
			strOut += { (char)(0xE0 | (c >> 12)), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F)) };
		else
			strOut += { (char)(0xF0 | (c >> 18)), (char)(0x80 | ((c >> 12) & 0x3F)), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F)) };
	}
	return strOut;
}

static std::vector<std::string> Files(const char16_t** astrFiles, int nSize)
{
	std::vector<std::string> arrFiles;
	for (int i = 0; i < nSize; i++)
		arrFiles.push_back(Utf8(astrFiles[i]));
	return arrFiles;
}

static std::string Join(const std::vector<std::string>& arrFiles)
{
	std::string strOut;
	for (const std::string& str : arrFiles)
		strOut += (strOut.empty() ? "" : ", ") + str;
	return "[" + strOut + "]";
}

// The workspace of the connection that manages the path (as ConnectionFactory.WorkspaceForPath
// finds it); released with PCM_ReleaseWorkspace.
static void* FindWorkspace(void* hConnection, const char* strPath)
{
	void* hFound = nullptr;
	intptr_t nReposPos = 0;
	TRepository tRepos = {};
	for (TRC tRet = PCM_GetFirstRepos(hConnection, &nReposPos, &tRepos); tRet == pcmSuccess && hFound == nullptr; tRet = PCM_GetNextRepos(hConnection, &nReposPos, &tRepos))
	{
		free(tRepos.strName);
		uint32_t nPos = 0;
		TWorkspace tWS = {};
		for (TRC tRetWS = PCM_GetFirstWorkspace(hConnection, tRepos.tHandle, &nPos, &tWS); tRetWS == pcmSuccess; tRetWS = PCM_GetNextWorkspace(hConnection, tRepos.tHandle, &nPos, &tWS))
		{
			free(tWS.strPath);
			free(tWS.strFriendlyPath);
			if (hFound == nullptr && PCM_DoesWSManagePath(tWS.tHandle, strPath) == pcmSuccess)
				hFound = tWS.tHandle;
			else
				PCM_ReleaseWorkspace(tWS.tHandle);
		}
	}
	return hFound;
}

// Adds the files to the workspace as pending adds, in one transaction.
static bool AddFiles(void* hWorkspace, const std::vector<std::string>& arrFiles)
{
	void* hTxn = PCM_CreateWSTransaction(hWorkspace);
	if (hTxn == nullptr)
		return false;
	bool bOk = true;
	for (const std::string& strFile : arrFiles)
		bOk = PCM_AddFile(hTxn, strFile.c_str()) == pcmSuccess && bOk;
	bOk = bOk && PCM_CommitWSTransaction(hTxn) == pcmSuccess;
	PCM_DestroyWSTransaction(hTxn);
	return bOk;
}

// The user's choice in the add wizard without a connection: the default stored connection, the
// repository and stream the settings name, a new workspace that holds every listed file.
static bool AddToNewWorkspace(const char* strName, const std::vector<std::string>& arrFiles)
{
	Begin(nullptr);
	Q q("SELECT id FROM connections ORDER BY is_default DESC, id LIMIT 1");
	if (!q.Row())
		return false;
	void* hConnection = PCM_CreateConnectionByID((uint32_t)q.Int(0), 0);
	if (hConnection == nullptr)
		return false;
	std::string strRepos = Setting("MELTATRA_UI_REPOS"), strStream = Setting("MELTATRA_UI_STREAM");
	// At the folder of the solution the dialog is named with, or the first file's when the name has none.
	std::string strBase = (strName != nullptr && strchr(strName, '/') != nullptr) ? strName : arrFiles[0];
	std::string strFolder = strBase.substr(0, strBase.find_last_of('/'));
	uint32_t nReposId = 0, nStreamId = 0;
	intptr_t nPos = 0;
	TRepository tRepos = {};
	for (TRC tRet = PCM_GetFirstRepos(hConnection, &nPos, &tRepos); tRet == pcmSuccess; tRet = PCM_GetNextRepos(hConnection, &nPos, &tRepos))
	{
		if (strRepos == tRepos.strName)
			nReposId = tRepos.nId;
		free(tRepos.strName);
	}
	nPos = 0;
	TStream tStream = {};
	for (TRC tRet = nReposId ? PCM_GetFirstStream(hConnection, nReposId, &nPos, &tStream) : pcmFailure; tRet == pcmSuccess; tRet = PCM_GetNextStream(hConnection, nReposId, &nPos, &tStream))
	{
		if (strStream == tStream.strName || strStream == tStream.strStreamPath)
			nStreamId = tStream.nId;
		free(tStream.strName);
		free(tStream.strDescription);
		free(tStream.strStreamPath);
	}
	bool bOk = false;
	if (nStreamId != 0 && PCM_CreateClientWorkspace(hConnection, nReposId, nStreamId, "", strFolder.c_str(), strFolder.c_str()) == pcmSuccess)
	{
		void* hWorkspace = FindWorkspace(hConnection, strFolder.c_str());
		bOk = hWorkspace != nullptr && AddFiles(hWorkspace, arrFiles);
		PCM_ReleaseWorkspace(hWorkspace);
	}
	PCM_DestroyConnection(hConnection);
	return bOk;
}

extern "C" int32_t PCMUI_EnsureInitialised()
{
	Log("EnsureInitialised");
	return uiSuccess;
}

extern "C" int32_t PCMUI_InitialiseActiveRepos()
{
	Log("InitialiseActiveRepos");
	return uiSuccess;
}

extern "C" int32_t PCMUI_AddToMeltaTraWiz(void* hConnection, const char* strPath, void* hParentWnd, const char* strName, const char16_t** astrFiles, int32_t nSize)
{
	std::vector<std::string> arrFiles = Files(astrFiles, nSize);
	Log("AddToMeltaTraWiz path=%s parent=%p name=%s files=%s", Str(strPath), hParentWnd, Str(strName), Join(arrFiles).c_str());
	if (arrFiles.empty())
		return uiNoChanges;
	if (hConnection == nullptr)
		return AddToNewWorkspace(strName, arrFiles) ? uiSuccess : uiFailure;
	void* hWorkspace = FindWorkspace(hConnection, strPath);
	bool bOk = hWorkspace != nullptr && AddFiles(hWorkspace, arrFiles);
	PCM_ReleaseWorkspace(hWorkspace);
	return bOk ? uiSuccess : uiFailure;
}

extern "C" int32_t PCMUI_CheckConsistencyWiz(void* hConnection, const char* strPath, void* hParentWnd, int32_t nAddOnly)
{
	Log("CheckConsistencyWiz path=%s parent=%p addonly=%d", Str(strPath), hParentWnd, nAddOnly);
	void* hWorkspace = FindWorkspace(hConnection, strPath);
	if (hWorkspace == nullptr)
		return uiFailure;
	void* hTxn = PCM_CreateWSTransaction(hWorkspace);
	bool bOk = hTxn != nullptr && PCM_CheckConsistency(hTxn) == pcmSuccess;
	PCM_DestroyWSTransaction(hTxn);
	PCM_ReleaseWorkspace(hWorkspace);
	return bOk ? uiSuccess : uiFailure;
}

extern "C" int32_t PCMUI_ResizeCheckConsistencyWiz(void* hHandle)
{
	Log("ResizeCheckConsistencyWiz handle=%p", hHandle);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResolveConflictsDialog(void* hConnection, const char* strPath, void* hParentWnd)
{
	Log("ResolveConflictsDialog path=%s parent=%p", Str(strPath), hParentWnd);
	void* hWorkspace = FindWorkspace(hConnection, strPath);
	if (hWorkspace == nullptr)
		return uiFailure;
	// A forced update: the files with local changes that changed in the stream are reverted, then
	// the workspace is updated to latest.
	WsInfo t;
	LoadWs((Ws*)hWorkspace, t);
	void* hTxn = PCM_CreateWSTransaction(hWorkspace);
	Q q("SELECT i.path FROM ws_items i JOIN files f ON f.id = i.file_id WHERE i.ws_id = ? AND i.pending >= 0 AND i.base_rev < f.head_rev");
	q.Bind(t.nId);
	while (hTxn != nullptr && q.Row())
		PCM_RevertFile(hTxn, DiskPath(t, q.Text(0)).c_str());
	bool bOk = hTxn != nullptr && PCM_CommitWSTransaction(hTxn) == pcmSuccess && PCM_WSUpdateToLatest(hWorkspace) == pcmSuccess;
	PCM_DestroyWSTransaction(hTxn);
	PCM_ReleaseWorkspace(hWorkspace);
	return bOk ? uiSuccess : uiFailure;
}

extern "C" int32_t PCMUI_ResizeResolveWindow(void* hHandle)
{
	Log("ResizeResolveWindow handle=%p", hHandle);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ShowAnnotateDialog(void* hConnection, const char* strPath, void* hParentWnd)
{
	Log("ShowAnnotateDialog path=%s parent=%p", Str(strPath), hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeAnnotateWindow(void* hHandle)
{
	Log("ResizeAnnotateWindow handle=%p", hHandle);
	return uiSuccess;
}

extern "C" int32_t PCMUI_LocalFileDiffDialog(void* hConnection, const char* strPath, void* hParentWnd)
{
	Log("LocalFileDiffDialog path=%s parent=%p", Str(strPath), hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ShowHistoryDialog(void* hConnection, const char* strPath, void* hParentWnd)
{
	Log("ShowHistoryDialog path=%s parent=%p", Str(strPath), hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_SubmitChangesetDialog(void* hConnection, const char* strPath, void* hParentWnd, const char16_t** astrFiles, int32_t nSize)
{
	std::vector<std::string> arrFiles = Files(astrFiles, nSize);
	Log("SubmitChangesetDialog path=%s parent=%p files=%s", Str(strPath), hParentWnd, Join(arrFiles).c_str());
	void* hWorkspace = FindWorkspace(hConnection, strPath);
	if (hWorkspace == nullptr)
		return uiFailure;
	// No files listed: all the workspace's pending changes; else the listed files' changes, in one changeset.
	std::string strDescription = Setting("MELTATRA_UI_DESCRIPTION");
	Conn* pConn = ((Ws*)hWorkspace)->pConn;
	WsInfo t;
	LoadWs((Ws*)hWorkspace, t);
	std::string strStreamPath;
	std::set<std::string> setPaths;
	for (const std::string& strFile : arrFiles)
		if (StreamPath(t, strFile, strStreamPath))
			setPaths.insert(strStreamPath);
	TRC tRet = arrFiles.empty() ? PCM_SubmitChanges(hWorkspace, "", strDescription.c_str())
		: setPaths.size() < arrFiles.size() ? pcmNotControlled : SubmitWorkspace(pConn, t.nId, strDescription, pConn->strUser, NowUnix(), setPaths);
	PCM_ReleaseWorkspace(hWorkspace);
	return tRet == pcmSuccess ? uiOK : tRet == pcmEmptyChangeset ? uiNoChanges : uiFailure;
}

extern "C" int32_t PCMUI_WorkOnTaskDlg(void* hConnection, const char* strPath, void* hParentWnd)
{
	Log("WorkOnTaskDlg path=%s parent=%p", Str(strPath), hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_SelectActiveReposDlg(void* hParentWnd)
{
	Log("SelectActiveReposDlg parent=%p", hParentWnd);
	return uiSuccess;
}

// The user picks the first workspace that holds a solution file.
extern "C" int32_t PCMUI_SelectSolutionFromMeltaTra(void* hParentWnd, uint32_t* pnWorkspace, char* strSolution)
{
	Begin(nullptr);
	Q q("SELECT w.id, w.stream_folder, w.root, i.path FROM ws_items i JOIN workspaces w ON w.id = i.ws_id"
		" WHERE i.is_folder = 0 AND i.path LIKE '%.sln' ORDER BY w.id, i.id LIMIT 1");
	bool bFound = q.Row();
	WsInfo t;
	if (bFound)
	{
		t.strFolder = q.Text(1);
		t.strRoot = q.Text(2);
		*pnWorkspace = (uint32_t)q.Int(0);
		snprintf(strSolution, 256, "%s", DiskPath(t, q.Text(3)).c_str());
	}
	Log("SelectSolutionFromMeltaTra parent=%p workspace=%u solution=%s", hParentWnd, *pnWorkspace, bFound ? strSolution : "");
	return bFound ? uiSuccess : uiCancel;
}

extern "C" int32_t PCMUI_SetProgressCB(void* pfnCB, void* pvUserData)
{
	Log("SetProgressCB");
	return uiSuccess;
}

extern "C" int32_t PCMUI_SetEditorCB(void* pfnCB, void* pvUserData)
{
	Log("SetEditorCB");
	return uiSuccess;
}

extern "C" int32_t PCMUI_SetErrorLogCB(void* pfnCB, void* pvUserData)
{
	Log("SetErrorLogCB");
	return uiSuccess;
}

extern "C" int32_t PCMUI_StartIdleTimer()
{
	Log("StartIdleTimer");
	return uiSuccess;
}

extern "C" int32_t PCMUI_OnDispose()
{
	Log("OnDispose");
	return uiSuccess;
}

// ---- the views a parent window attaches: each handle is a View of this library's own

struct View
{
	void* hConnection;
	std::string strPath;
};

static View* Attach(const char* strName, void* hConnection, const char* strPath, void* hParentWnd)
{
	View* pView = new View{ hConnection, Str(strPath) };
	Log("Attach%s path=%s parent=%p handle=%p", strName, Str(strPath), hParentWnd, (void*)pView);
	return pView;
}

static int32_t Resize(const char* strName, void* hView)
{
	Log("Resize%s handle=%p", strName, hView);
	return uiSuccess;
}

static int32_t Detach(const char* strName, void* hView)
{
	Log("Detach%s handle=%p", strName, hView);
	delete (View*)hView;
	return uiSuccess;
}

extern "C" int32_t PCMUI_AttachWorkspaceChangesetsTab(void* hConnection, const char* strPath, void* hParentWnd, void** phHandle)
{
	*phHandle = Attach("WorkspaceChangesetsTab", hConnection, strPath, hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeWorkspaceChangesetsTab(void* hView)
{
	return Resize("WorkspaceChangesetsTab", hView);
}

extern "C" int32_t PCMUI_DetachWorkspaceChangesetsTab(void* hView)
{
	return Detach("WorkspaceChangesetsTab", hView);
}

extern "C" int32_t PCMUI_AttachWorkspaceExplorerTab(void* hConnection, const char* strPath, void* hParentWnd, void** phHandle)
{
	*phHandle = Attach("WorkspaceExplorerTab", hConnection, strPath, hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeWorkspaceExplorerTab(void* hView)
{
	return Resize("WorkspaceExplorerTab", hView);
}

extern "C" int32_t PCMUI_DetachWorkspaceExplorerTab(void* hView)
{
	return Detach("WorkspaceExplorerTab", hView);
}

extern "C" int32_t PCMUI_ShouldShowLogTab(void* hView)
{
	Log("ShouldShowLogTab");
	return uiSuccess;
}

extern "C" int32_t PCMUI_AttachLogTab(void* hParentWnd, void** phHandle)
{
	*phHandle = Attach("LogTab", nullptr, "", hParentWnd);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeLogTab(void* hView)
{
	return Resize("LogTab", hView);
}

extern "C" int32_t PCMUI_ShouldEnableProjectsWindow()
{
	Log("ShouldEnableProjectsWindow");
	return uiSuccess;
}

extern "C" int32_t PCMUI_AttachProjectsWindow(void* hParentWnd, void** phHandle, uint32_t nConnectionID, uint32_t nReposID)
{
	*phHandle = new View{ nullptr, "" };
	Log("AttachProjectsWindow parent=%p handle=%p connection=%u repository=%u", hParentWnd, *phHandle, nConnectionID, nReposID);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeProjectsWindow(void* hView)
{
	return Resize("ProjectsWindow", hView);
}

// The rows of a query, one value each, as a list.
static std::string List(Q& q)
{
	std::vector<std::string> arrRows;
	while (q.Row())
		arrRows.push_back(q.Text(0));
	return Join(arrRows);
}

extern "C" int32_t PCMUI_RefreshLogTab(void* hView)
{
	Begin(nullptr);
	Q q("SELECT TRIM(user || ' ' || type || ' ' || repos || ' ' || stream || ' ' || change_id) FROM sysevents ORDER BY id DESC LIMIT 20");
	Log("RefreshLogTab handle=%p events=%s", hView, List(q).c_str());
	return uiSuccess;
}

extern "C" int32_t PCMUI_RefreshProjectsWindow(void* hView, uint32_t nConnectionID, uint32_t nReposID)
{
	Begin(nullptr);
	Q q("SELECT name FROM project_items WHERE repos = ? AND type = 0 ORDER BY id");
	q.Bind(nReposID);
	Log("RefreshProjectsWindow handle=%p connection=%u repository=%u projects=%s", hView, nConnectionID, nReposID, List(q).c_str());
	return uiSuccess;
}

// The workspace's pending changes and its stream's changesets.
extern "C" int32_t PCMUI_RefreshWorkspaceChangesetsTab(void* hConnection, const char* strPath, void* hView)
{
	void* hWorkspace = FindWorkspace(hConnection, strPath);
	WsInfo t;
	LoadWs((Ws*)hWorkspace, t);
	PCM_ReleaseWorkspace(hWorkspace);
	Begin(nullptr);
	Q qLocal("SELECT path FROM ws_items WHERE ws_id = ? AND pending >= 0 ORDER BY path");
	qLocal.Bind(t.nId);
	Q qSubmitted("SELECT name || ' ' || description FROM changesets WHERE stream_id = ? ORDER BY ref_no DESC");
	qSubmitted.Bind(t.nStreamId);
	std::string strLocal = List(qLocal);
	Log("RefreshWorkspaceChangesetsTab path=%s handle=%p pending=%s submitted=%s", Str(strPath), hView, strLocal.c_str(), List(qSubmitted).c_str());
	return uiSuccess;
}

// The workspace's files, each with its pending change (SDK.TPCMChangeItemType, -1 none).
extern "C" int32_t PCMUI_RefreshWorkspaceExplorerTab(void* hView)
{
	View* pView = (View*)hView;
	void* hWorkspace = FindWorkspace(pView->hConnection, pView->strPath.c_str());
	WsInfo t;
	LoadWs((Ws*)hWorkspace, t);
	PCM_ReleaseWorkspace(hWorkspace);
	Begin(nullptr);
	Q q("SELECT path || ' ' || pending FROM ws_items WHERE ws_id = ? ORDER BY path");
	q.Bind(t.nId);
	Log("RefreshWorkspaceExplorerTab path=%s handle=%p files=%s", pView->strPath.c_str(), hView, List(q).c_str());
	return uiSuccess;
}
