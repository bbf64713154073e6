// Stand-in for the product's native UI library (meltatra-ui.dll), a renderer of native dialogs; it
// is not the product. Each PCMUI_* export writes one line naming the dialog and its inputs to
// standard error (and to the file named by MELTATRA_UI_LOG, when set) and returns what a user who
// accepts it gives. An accepted dialog whose effect is one SDK action performs it through the SDK
// stand-in's exports, on the same store. Settings of the user's choices: MELTATRA_UI_REPOS and
// MELTATRA_UI_STREAM (where the add wizard without a connection puts the files),
// MELTATRA_UI_DESCRIPTION (the submit dialog's description).
#include "stub.h"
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
	TRC PCM_GetFirstConnection(uint32_t* pnConnectionID);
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
// repository and stream the settings name, a new workspace at the first file's folder.
static bool AddToNewWorkspace(const std::vector<std::string>& arrFiles)
{
	Begin(nullptr);
	Q q("SELECT id FROM connections ORDER BY is_default DESC, id LIMIT 1");
	if (!q.Row())
		return false;
	void* hConnection = PCM_CreateConnectionByID((uint32_t)q.Int(0), 0);
	if (hConnection == nullptr)
		return false;
	std::string strRepos = Setting("MELTATRA_UI_REPOS"), strStream = Setting("MELTATRA_UI_STREAM");
	std::string strFolder = arrFiles[0].substr(0, arrFiles[0].find_last_of('/'));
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
		return AddToNewWorkspace(arrFiles) ? uiSuccess : uiFailure;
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
	bool bOk = hTxn != nullptr && PCM_CheckConsistency(hTxn) == pcmSuccess && PCM_CommitWSTransaction(hTxn) == pcmSuccess;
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
	bool bOk = PCM_WSUpdateToLatest(hWorkspace) == pcmSuccess;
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
	TRC tRet = PCM_SubmitChanges(hWorkspace, "", Setting("MELTATRA_UI_DESCRIPTION").c_str());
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
	const char* strName;
	void* hConnection;
	std::string strPath;
};

static View* Attach(const char* strName, void* hConnection, const char* strPath, void* hParentWnd)
{
	View* pView = new View{ strName, hConnection, Str(strPath) };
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
	*phHandle = new View{ "ProjectsWindow", nullptr, "" };
	Log("AttachProjectsWindow parent=%p handle=%p connection=%u repository=%u", hParentWnd, *phHandle, nConnectionID, nReposID);
	return uiSuccess;
}

extern "C" int32_t PCMUI_ResizeProjectsWindow(void* hView)
{
	return Resize("ProjectsWindow", hView);
}
