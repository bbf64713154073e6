// Stand-in for the product's native SDK and its server; it is not the product. The core: the
// store, error status and messages, stored connections, connecting, repositories, event posting.
#include "stub.h"
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <map>
#include <mutex>
#include <vector>
#include <unistd.h>

static Schema s_oCoreSchema(
	"CREATE TABLE IF NOT EXISTS connections(id INTEGER PRIMARY KEY, server TEXT NOT NULL, port INTEGER DEFAULT 0,"
	" auth INTEGER DEFAULT 0, user TEXT NOT NULL, password TEXT DEFAULT '', is_default INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS users(id INTEGER PRIMARY KEY, name TEXT UNIQUE NOT NULL, password TEXT DEFAULT '',"
	" description TEXT DEFAULT '', email TEXT DEFAULT '', nt_credentials TEXT DEFAULT '', cert_common_name TEXT DEFAULT '',"
	" pass_auth INTEGER DEFAULT 1, unix_auth INTEGER DEFAULT 0, locked INTEGER DEFAULT 0, permissions INTEGER DEFAULT 0,"
	" user_type INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS repositories(id INTEGER PRIMARY KEY, name TEXT UNIQUE NOT NULL,"
	" permissions INTEGER DEFAULT 4294967295);"
	"CREATE TABLE IF NOT EXISTS client_connections(id INTEGER PRIMARY KEY, user TEXT, client TEXT, address TEXT,"
	" connected INTEGER, disconnected INTEGER);"
	"CREATE TABLE IF NOT EXISTS sysevents(id INTEGER PRIMARY KEY, type INTEGER, session INTEGER, time INTEGER,"
	" user TEXT, client TEXT, address TEXT, repos TEXT, stream TEXT, change_id TEXT, pre_change_id TEXT, issue_ref TEXT,"
	" issue_type TEXT, issue_action TEXT, custom_action TEXT, custom_action_id INTEGER, merge_stream TEXT,"
	" project_id INTEGER, version_id INTEGER, item_id INTEGER, old_id INTEGER, new_id INTEGER, description TEXT);");

static std::vector<const char*>& SchemaParts()
{
	static std::vector<const char*> s_arrParts;
	return s_arrParts;
}

Schema::Schema(const char* strSql)
{
	SchemaParts().push_back(strSql);
}

static thread_local Conn* t_pCurrent = nullptr;

// The store is opened on first use and again whenever MELTATRA_STORE names another file.
sqlite3* Db()
{
	static sqlite3* s_pDb = nullptr;
	static std::string s_strOpen;
	static std::mutex s_oLock;
	std::lock_guard<std::mutex> oGuard(s_oLock);
	const char* strPath = getenv("MELTATRA_STORE");
	if (strPath == nullptr || *strPath == 0)
		strPath = "meltatra-store.db";
	if (s_pDb != nullptr && s_strOpen == strPath)
		return s_pDb;
	sqlite3_close_v2(s_pDb);
	s_pDb = nullptr;
	s_strOpen = strPath;
	if (sqlite3_open_v2(strPath, &s_pDb, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE | SQLITE_OPEN_FULLMUTEX, nullptr) != SQLITE_OK)
	{
		sqlite3_close_v2(s_pDb);
		s_pDb = nullptr;
		return nullptr;
	}
	sqlite3_busy_timeout(s_pDb, 10000);
	for (const char* strPart : SchemaParts())
		sqlite3_exec(s_pDb, strPart, nullptr, nullptr, nullptr);
	return s_pDb;
}

void StoreError(const std::string& strMsg)
{
	if (t_pCurrent != nullptr && t_pCurrent->tExcept == pcmExceptNone)
	{
		t_pCurrent->tExcept = pcmExceptOther;
		t_pCurrent->strExcept = "store: " + strMsg;
	}
}

Q::Q(const char* strSql) : m_pStmt(nullptr), m_nBind(0)
{
	sqlite3* pDb = Db();
	if (pDb == nullptr)
		StoreError("the store can't be opened");
	else if (sqlite3_prepare_v2(pDb, strSql, -1, &m_pStmt, nullptr) != SQLITE_OK)
		StoreError(sqlite3_errmsg(pDb));
}

Q::~Q()
{
	sqlite3_finalize(m_pStmt);
}

Q& Q::Bind(int64_t nValue)
{
	sqlite3_bind_int64(m_pStmt, ++m_nBind, nValue);
	return *this;
}

Q& Q::Bind(const char* strValue)
{
	if (strValue == nullptr)
		return BindNull();
	sqlite3_bind_text(m_pStmt, ++m_nBind, strValue, -1, SQLITE_TRANSIENT);
	return *this;
}

Q& Q::Bind(const std::string& strValue)
{
	return Bind(strValue.c_str());
}

Q& Q::BindNull()
{
	sqlite3_bind_null(m_pStmt, ++m_nBind);
	return *this;
}

Q& Q::BindBlob(const void* pvData, int nSize)
{
	sqlite3_bind_blob(m_pStmt, ++m_nBind, pvData, nSize, SQLITE_TRANSIENT);
	return *this;
}

bool Q::Row()
{
	if (m_pStmt == nullptr)
		return false;
	int nRet = sqlite3_step(m_pStmt);
	if (nRet == SQLITE_ROW)
		return true;
	if (nRet != SQLITE_DONE)
		StoreError(sqlite3_errmsg(Db()));
	return false;
}

bool Q::Run()
{
	if (m_pStmt == nullptr)
		return false;
	int nRet = sqlite3_step(m_pStmt);
	if (nRet == SQLITE_DONE || nRet == SQLITE_ROW)
		return true;
	StoreError(sqlite3_errmsg(Db()));
	return false;
}

int64_t Q::Int(int nCol)
{
	return sqlite3_column_int64(m_pStmt, nCol);
}

std::string Q::Text(int nCol)
{
	const unsigned char* str = sqlite3_column_text(m_pStmt, nCol);
	return str ? std::string((const char*)str) : std::string();
}

char* Q::Dup(int nCol)
{
	return ::Dup(Text(nCol));
}

std::string Q::Blob(int nCol)
{
	const void* pv = sqlite3_column_blob(m_pStmt, nCol);
	return pv ? std::string((const char*)pv, sqlite3_column_bytes(m_pStmt, nCol)) : std::string();
}

bool Q::Null(int nCol)
{
	return sqlite3_column_type(m_pStmt, nCol) == SQLITE_NULL;
}

int64_t Q::LastId()
{
	return sqlite3_last_insert_rowid(Db());
}

int Q::Changes()
{
	return sqlite3_changes(Db());
}

char* Dup(const std::string& str)
{
	return strdup(str.c_str());
}

int64_t NowUnix()
{
	return (int64_t)time(nullptr);
}

TDateTime ToDateTime(int64_t nUnix)
{
	time_t t = (time_t)nUnix;
	struct tm tm;
	gmtime_r(&t, &tm);
	TDateTime tDate = { tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec };
	return tDate;
}

int64_t FromDateTime(const TDateTime& tDate)
{
	struct tm tm = {};
	tm.tm_year = tDate.nYear - 1900;
	tm.tm_mon = tDate.nMonth - 1;
	tm.tm_mday = tDate.nDay;
	tm.tm_hour = tDate.nHour;
	tm.tm_min = tDate.nMinute;
	tm.tm_sec = tDate.nSecond;
	return (int64_t)timegm(&tm);
}

void Message(Conn* pConn, int32_t tType, const std::string& strMsg)
{
	if (pConn != nullptr && pConn->pfnMsg != nullptr && (pConn->nOptions & SDKOPTION_MESSAGECB) != 0)
		pConn->pfnMsg(tType, strMsg.c_str(), pConn->pvMsgUser);
}

TRC Refuse(Conn* pConn, TRC tCode, const std::string& strMsg)
{
	Message(pConn, pcmMsgError, strMsg);
	return tCode;
}

Conn* Begin(void* hConnection)
{
	Conn* pConn = (Conn*)hConnection;
	t_pCurrent = pConn;
	if (pConn != nullptr)
	{
		pConn->tExcept = pcmExceptNone;
		pConn->strExcept.clear();
	}
	return pConn;
}

std::string ClientName()
{
	char strName[256] = {};
	FILE* pFile = fopen("/proc/self/comm", "r");
	if (pFile != nullptr)
	{
		if (fgets(strName, sizeof(strName), pFile) != nullptr)
			strName[strcspn(strName, "\n")] = 0;
		fclose(pFile);
	}
	return strName;
}

static std::string HostName()
{
	char strName[256] = {};
	gethostname(strName, sizeof(strName) - 1);
	return strName;
}

// Checks the user's stored name and password; on success records the client connection.
static TRC DoConnect(Conn* pConn, uint32_t* pnPermissions)
{
	Q q("SELECT id, password, permissions, locked FROM users WHERE name = ?");
	q.Bind(pConn->strUser);
	if (!q.Row())
		return Refuse(pConn, pcmFailedToConnect, "Unknown user " + pConn->strUser);
	if (q.Text(1) != pConn->strPassword || q.Int(3) != 0)
		return Refuse(pConn, pcmFailedToConnect, "Failed to log in as " + pConn->strUser);
	pConn->nUserId = (uint32_t)q.Int(0);
	if (pnPermissions != nullptr)
		*pnPermissions = (uint32_t)q.Int(2);
	Q qMax("SELECT COALESCE(MAX(id), 0) FROM sysevents");
	if (qMax.Row())
		pConn->nLastEvent = qMax.Int(0);
	Q qConn("INSERT INTO client_connections(user, client, address, connected) VALUES(?, ?, ?, ?)");
	qConn.Bind(pConn->strUser).Bind(ClientName()).Bind(HostName()).Bind(NowUnix()).Run();
	pConn->nSession = Q::LastId();
	pConn->bConnected = true;
	SysEvent tEvent;
	tEvent.tType = eventUserConnected;
	PostEvent(pConn, tEvent);
	return pcmSuccess;
}

bool Live(Conn* pConn)
{
	if (pConn == nullptr)
		return false;
	if (!pConn->bConnected && pConn->nStoredId != 0)
		DoConnect(pConn, nullptr);
	if (!pConn->bConnected)
	{
		pConn->tExcept = pcmExceptDisconnected;
		pConn->strExcept = "Not connected to " + pConn->strServer;
		return false;
	}
	return true;
}

void PostEvent(Conn* pConn, const SysEvent& e)
{
	Q q("INSERT INTO sysevents(type, session, time, user, client, address, repos, stream, change_id, pre_change_id,"
		" issue_ref, issue_type, issue_action, custom_action, custom_action_id, merge_stream, project_id, version_id,"
		" item_id, old_id, new_id, description) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)");
	q.Bind(e.tType).Bind(pConn ? pConn->nSession : 0).Bind(NowUnix()).Bind(pConn ? pConn->strUser : "")
		.Bind(ClientName()).Bind(HostName()).Bind(e.strRepos).Bind(e.strStream).Bind(e.strChangeID)
		.Bind(e.strPreChangeID).Bind(e.strIssueRef).Bind(e.strIssueType).Bind(e.strIssueAction).Bind(e.strCustomAction)
		.Bind(e.nCustomActionID).Bind(e.strMergeStream).Bind(e.nProjectID).Bind(e.nVersionID).Bind(e.nProjectItemID)
		.Bind(e.nOldID).Bind(e.nNewID).Bind(e.strDescription).Run();
}

// ---- stored connections

struct TPCMConnection
{
	uint32_t nID;
	char* strServer;
	char* strUsername;
	uint32_t nPortNo;
	int32_t tAuthType;
	BOOL32 bIsDefault;
};

static TRC NextConnection(uint32_t* pnId, bool bFirst)
{
	Q q("SELECT id FROM connections WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)*pnId);
	if (!q.Row())
		return pcmNoMore;
	*pnId = (uint32_t)q.Int(0);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstConnection(uint32_t* pnConnectionID)
{
	Begin(nullptr);
	return NextConnection(pnConnectionID, true);
}

extern "C" TRC PCM_GetNextConnection(uint32_t* pnConnectionID)
{
	Begin(nullptr);
	return NextConnection(pnConnectionID, false);
}

extern "C" void* PCM_CreateConnection(const char* strServer, int32_t nPortNo, int32_t tAuthType, const char* strUsername, const char* strPassword, uint32_t nOptions)
{
	if (strServer == nullptr || *strServer == 0 || strUsername == nullptr)
		return nullptr;
	Conn* pConn = new Conn();
	pConn->strServer = strServer;
	pConn->nPort = (uint32_t)nPortNo;
	pConn->tAuth = tAuthType;
	pConn->strUser = strUsername;
	pConn->strPassword = strPassword ? strPassword : "";
	pConn->nOptions = nOptions;
	return pConn;
}

extern "C" void* PCM_CreateConnectionByID(uint32_t nConnectionID, uint32_t nOptions)
{
	Begin(nullptr);
	Q q("SELECT server, port, auth, user, password, is_default FROM connections WHERE id = ?");
	q.Bind(nConnectionID);
	if (!q.Row())
		return nullptr;
	Conn* pConn = (Conn*)PCM_CreateConnection(q.Text(0).c_str(), (int32_t)q.Int(1), (int32_t)q.Int(2), q.Text(3).c_str(), q.Text(4).c_str(), nOptions);
	if (pConn != nullptr)
	{
		pConn->nStoredId = nConnectionID;
		pConn->bDefault = q.Int(5) != 0;
	}
	return pConn;
}

extern "C" TRC PCM_GetConnectionDetails(void* hConnection, TPCMConnection* ptDetails)
{
	Conn* pConn = Begin(hConnection);
	if (pConn == nullptr || ptDetails == nullptr)
		return pcmFailure;
	ptDetails->nID = pConn->nStoredId;
	ptDetails->strServer = Dup(pConn->strServer);
	ptDetails->strUsername = Dup(pConn->strUser);
	ptDetails->nPortNo = pConn->nPort;
	ptDetails->tAuthType = pConn->tAuth;
	ptDetails->bIsDefault = pConn->bDefault;
	return pcmSuccess;
}

extern "C" void PCM_DisconnectFromServer(void* hConnection)
{
	Conn* pConn = Begin(hConnection);
	if (pConn == nullptr || !pConn->bConnected)
		return;
	SysEvent tEvent;
	tEvent.tType = eventUserDisconnected;
	PostEvent(pConn, tEvent);
	Q q("UPDATE client_connections SET disconnected = ? WHERE id = ?");
	q.Bind(NowUnix()).Bind(pConn->nSession).Run();
	pConn->bConnected = false;
	pConn->nSession = 0;
}

extern "C" void PCM_DestroyConnection(void* hConnection)
{
	Conn* pConn = (Conn*)hConnection;
	if (pConn == nullptr)
		return;
	PCM_DisconnectFromServer(pConn);
	t_pCurrent = nullptr;
	delete pConn;
}

extern "C" TRC PCM_ConnectToServer(void* hConnection, uint32_t* pnPermissions)
{
	Conn* pConn = Begin(hConnection);
	if (pConn == nullptr)
		return pcmFailure;
	if (pConn->bConnected)
		PCM_DisconnectFromServer(pConn);
	return DoConnect(pConn, pnPermissions);
}

extern "C" TRC PCM_IsConnected(void* hConnection)
{
	Conn* pConn = Begin(hConnection);
	return (pConn != nullptr && pConn->bConnected) ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_RefreshConnection(void* hConnection)
{
	return Live(Begin(hConnection)) ? pcmSuccess : pcmFailure;
}

struct TExceptionInfo
{
	int32_t tType;
	char* strMessage;
};

extern "C" TRC PCM_GetErrorStatus(void* hConnection, TExceptionInfo* ptInfo)
{
	Conn* pConn = (Conn*)hConnection;
	if (pConn == nullptr || ptInfo == nullptr)
		return pcmFailure;
	ptInfo->tType = pConn->tExcept;
	ptInfo->strMessage = Dup(pConn->strExcept);
	return pcmSuccess;
}

extern "C" TRC PCM_SetMessageCB(void* hConnection, TMessageCB pfnCallback, void* pvUserData)
{
	Conn* pConn = Begin(hConnection);
	if (pConn == nullptr)
		return pcmFailure;
	pConn->pfnMsg = pfnCallback;
	pConn->pvMsgUser = pvUserData;
	return pcmSuccess;
}

extern "C" uint32_t PCM_SetTraceMask(uint32_t nTraceMask)
{
	static uint32_t s_nMask = 0;
	uint32_t nOld = s_nMask;
	s_nMask = nTraceMask;
	return nOld;
}

// ---- repositories

struct TRepository
{
	uint32_t nId;
	void* tHandle;
	char* strName;
	uint32_t nPermissions;
};

struct Repos
{
	uint32_t nId;
};

void* ReposHandle(uint32_t nReposId)
{
	static std::mutex s_oLock;
	static std::map<uint32_t, Repos*> s_mapRepos;
	std::lock_guard<std::mutex> oGuard(s_oLock);
	Repos*& pRepos = s_mapRepos[nReposId];
	if (pRepos == nullptr)
		pRepos = new Repos{ nReposId };
	return pRepos;
}

uint32_t ReposId(void* hRepos)
{
	return hRepos ? ((Repos*)hRepos)->nId : 0;
}

std::string ReposName(uint32_t nReposId)
{
	Q q("SELECT name FROM repositories WHERE id = ?");
	q.Bind(nReposId);
	return q.Row() ? q.Text(0) : std::string();
}

static TRC NextRepos(void* hConnection, intptr_t* pnPos, TRepository* ptRepos, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, permissions FROM repositories WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (intptr_t)q.Int(0);
	ptRepos->nId = (uint32_t)q.Int(0);
	ptRepos->tHandle = ReposHandle(ptRepos->nId);
	ptRepos->strName = q.Dup(1);
	ptRepos->nPermissions = (uint32_t)q.Int(2);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstRepos(void* hConnection, intptr_t* pnPos, TRepository* ptRepos)
{
	return NextRepos(hConnection, pnPos, ptRepos, true);
}

extern "C" TRC PCM_GetNextRepos(void* hConnection, intptr_t* pnPos, TRepository* ptRepos)
{
	return NextRepos(hConnection, pnPos, ptRepos, false);
}

extern "C" TRC PCM_RefreshRepos(void* hConnection, void* hRepos)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	return ReposName(ReposId(hRepos)).empty() ? pcmFailure : pcmSuccess;
}

extern "C" TRC PCM_CreateRepository(void* hConnection, const char* strPath)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	if (strPath == nullptr || *strPath == 0)
		return Refuse(pConn, pcmInvalidPath, "A repository needs a name");
	Q qFind("SELECT id FROM repositories WHERE name = ?");
	qFind.Bind(strPath);
	if (qFind.Row())
		return Refuse(pConn, pcmFailure, std::string("Repository ") + strPath + " already exists");
	Q q("INSERT INTO repositories(name) VALUES(?)");
	if (!q.Bind(strPath).Run())
		return pcmFailure;
	SysEvent tEvent;
	tEvent.tType = eventReposCreated;
	tEvent.strRepos = strPath;
	PostEvent(pConn, tEvent);
	return pcmSuccess;
}
