// Stand-in for the product's native SDK and its server; it is not the product. Server plugins: the
// plugins with their requests and statuses, the server's log and settings, plugin-ID mapping.
#include "stub.h"
#include <cstdio>
#include <cstdlib>
#include <map>
#include <mutex>

static Schema s_oPluginsSchema(
	"CREATE TABLE IF NOT EXISTS plugins(id INTEGER PRIMARY KEY, assembly TEXT, class TEXT, instance TEXT,"
	" request INTEGER DEFAULT 0, status INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS settings(name TEXT PRIMARY KEY, value TEXT);"
	"CREATE TABLE IF NOT EXISTS plugin_ids(repos_id INTEGER, type INTEGER, id INTEGER, plugin_id INTEGER,"
	" PRIMARY KEY(repos_id, type, id));");

// A setting of the stand-in server (port, plugin_password, plugin_path).
static std::string Setting(const char* strName)
{
	Q q("SELECT value FROM settings WHERE name = ?");
	q.Bind(strName);
	return q.Row() ? q.Text(0) : std::string();
}

static void Log(const char* strSeverity, const char* strMessage)
{
	fprintf(stderr, "server %s: %s\n", strSeverity, strMessage ? strMessage : "");
	fflush(stderr);
}

extern "C" void PCMSERVER_LogInfo(const char* strMessage)
{
	Log("info", strMessage);
}

extern "C" void PCMSERVER_LogWarning(const char* strMessage)
{
	Log("warning", strMessage);
}

extern "C" void PCMSERVER_LogError(const char* strMessage)
{
	Log("error", strMessage);
}

extern "C" TRC PCMSERVER_AddPlugin(const char* strAssembly, const char* strClass, const char* strInstance, uint32_t* pnID)
{
	Begin(nullptr);
	Q q("INSERT INTO plugins(assembly, class, instance) VALUES(?, ?, ?)");
	if (!q.Bind(strAssembly).Bind(strClass).Bind(strInstance).Run())
		return pcmFailure;
	*pnID = (uint32_t)Q::LastId();
	return pcmSuccess;
}

static TRC GetPluginValue(uint32_t nPluginID, const char* strSql, int32_t* pnValue)
{
	Begin(nullptr);
	Q q(strSql);
	q.Bind(nPluginID);
	if (!q.Row())
		return pcmFailure;
	*pnValue = (int32_t)q.Int(0);
	return pcmSuccess;
}

static TRC SetPluginValue(uint32_t nPluginID, const char* strSql, int32_t nValue)
{
	Begin(nullptr);
	Q q(strSql);
	return (q.Bind(nValue).Bind(nPluginID).Run() && Q::Changes() == 1) ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCMSERVER_GetPluginRequest(uint32_t nPluginID, int32_t* ptRequest)
{
	return GetPluginValue(nPluginID, "SELECT request FROM plugins WHERE id = ?", ptRequest);
}

extern "C" TRC PCMSERVER_SetPluginRequest(uint32_t nPluginID, int32_t tRequest)
{
	return SetPluginValue(nPluginID, "UPDATE plugins SET request = ? WHERE id = ?", tRequest);
}

extern "C" TRC PCMSERVER_GetPluginStatus(uint32_t nPluginID, int32_t* ptStatus)
{
	return GetPluginValue(nPluginID, "SELECT status FROM plugins WHERE id = ?", ptStatus);
}

extern "C" TRC PCMSERVER_SetPluginStatus(uint32_t nPluginID, int32_t tStatus)
{
	return SetPluginValue(nPluginID, "UPDATE plugins SET status = ? WHERE id = ?", tStatus);
}

// The plugin's own connection to the server, logged in as its instance name; one per plugin.
extern "C" TRC PCMSERVER_GetPluginConnection(uint32_t nPluginID, void** phConnection)
{
	static std::mutex s_oLock;
	static std::map<uint32_t, Conn*> s_mapConns;
	Begin(nullptr);
	Q q("SELECT instance FROM plugins WHERE id = ?");
	q.Bind(nPluginID);
	if (!q.Row())
		return pcmFailure;
	std::lock_guard<std::mutex> oGuard(s_oLock);
	Conn*& pConn = s_mapConns[nPluginID];
	if (pConn == nullptr)
	{
		pConn = new Conn();
		pConn->strServer = "localhost";
		pConn->nPort = (uint32_t)atoi(Setting("port").c_str());
		pConn->strUser = q.Text(0);
		Q qConn("INSERT INTO client_connections(user, client, address, connected) VALUES(?, 'plugin', 'localhost', ?)");
		qConn.Bind(pConn->strUser).Bind(NowUnix()).Run();
		pConn->nSession = Q::LastId();
		pConn->bConnected = true;
	}
	*phConnection = pConn;
	return pcmSuccess;
}

extern "C" uint16_t PCMSERVER_GetPortNo()
{
	Begin(nullptr);
	return (uint16_t)atoi(Setting("port").c_str());
}

extern "C" uint32_t PCMSERVER_GetPluginPwd()
{
	Begin(nullptr);
	return (uint32_t)strtoul(Setting("plugin_password").c_str(), nullptr, 10);
}

// strPath comes in as the caller's string and is replaced by the setting (the marshaller frees it).
extern "C" void PCMSERVER_GetPluginPath(void* hConnection, char** pstrPath)
{
	Begin(hConnection);
	*pstrPath = Dup(Setting("plugin_path"));
}

// ---- plugin-ID mapping: the SDK's own ID of an item of a type against a plugin's ID for it

extern "C" uint32_t PCM_GetPluginIDFromPureCMID(void* hConnection, uint32_t nReposID, uint32_t nPluginType, uint32_t nID)
{
	if (!Live(Begin(hConnection)))
		return 0;
	Q q("SELECT plugin_id FROM plugin_ids WHERE repos_id = ? AND type = ? AND id = ?");
	q.Bind(nReposID).Bind(nPluginType).Bind(nID);
	return q.Row() ? (uint32_t)q.Int(0) : 0;
}

extern "C" uint32_t PCM_GetPureCMIDFromPluginID(void* hConnection, uint32_t nReposID, uint32_t nPluginType, uint32_t nPluginID)
{
	if (!Live(Begin(hConnection)))
		return 0;
	Q q("SELECT id FROM plugin_ids WHERE repos_id = ? AND type = ? AND plugin_id = ?");
	q.Bind(nReposID).Bind(nPluginType).Bind(nPluginID);
	return q.Row() ? (uint32_t)q.Int(0) : 0;
}

extern "C" uint32_t PCM_SetPluginIDForPureCMID(void* hConnection, uint32_t nReposID, uint32_t nPluginType, uint32_t nID, uint32_t nPluginID)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("INSERT OR REPLACE INTO plugin_ids(repos_id, type, id, plugin_id) VALUES(?, ?, ?, ?)");
	return q.Bind(nReposID).Bind(nPluginType).Bind(nID).Bind(nPluginID).Run() ? pcmSuccess : pcmFailure;
}
