// Stand-in for the product's native SDK and its server; it is not the product. Server admin:
// licenses(name, license_key, users, expires, expiry_ver, state) and policy_sets(repos_id,
// stream_id, user_id, path, name, description) with their policies(policy_set_id, name,
// description, default_value, is_default), handed back as stored; the client_connections of
// core.cpp; backups(began, ended) and snapshots(time, user).
#include "stub.h"

static Schema s_oAdminSchema(
	"CREATE TABLE IF NOT EXISTS licenses(id INTEGER PRIMARY KEY, name TEXT DEFAULT '', license_key TEXT DEFAULT '',"
	" users TEXT DEFAULT '', expires INTEGER DEFAULT 0, expiry_ver TEXT DEFAULT '', state TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS policy_sets(id INTEGER PRIMARY KEY, repos_id INTEGER DEFAULT 0, stream_id INTEGER DEFAULT 0,"
	" user_id INTEGER DEFAULT 0, path TEXT DEFAULT '', name TEXT DEFAULT '', description TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS policies(id INTEGER PRIMARY KEY, policy_set_id INTEGER, name TEXT DEFAULT '',"
	" description TEXT DEFAULT '', default_value TEXT DEFAULT '', is_default INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS backups(id INTEGER PRIMARY KEY, began INTEGER, ended INTEGER);"
	"CREATE TABLE IF NOT EXISTS snapshots(id INTEGER PRIMARY KEY, time INTEGER, user TEXT);");

// Counts with the query given; nArg is bound when the query takes one.
static TRC Count(void* hConnection, const char* strSql, uint32_t* pnCount, int64_t nArg = -1)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(strSql);
	if (nArg >= 0)
		q.Bind(nArg);
	if (!q.Row())
		return pcmFailure;
	*pnCount = (uint32_t)q.Int(0);
	return pcmSuccess;
}

// ---- licences

struct TLicense
{
	char* strName;
	char* strKey;
	char* strUsers;
	uint32_t nExpires;
	char* strExpiryVer;
	char* strState;
};

static TRC NextLicense(void* hConnection, uint32_t* pnPos, TLicense* ptLicense, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, license_key, users, expires, expiry_ver, state FROM licenses WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	ptLicense->strName = q.Dup(1);
	ptLicense->strKey = q.Dup(2);
	ptLicense->strUsers = q.Dup(3);
	ptLicense->nExpires = (uint32_t)q.Int(4);
	ptLicense->strExpiryVer = q.Dup(5);
	ptLicense->strState = q.Dup(6);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstLicense(void* hConnection, uint32_t* pnPos, TLicense* ptLicense)
{
	return NextLicense(hConnection, pnPos, ptLicense, true);
}

extern "C" TRC PCM_GetNextLicense(void* hConnection, uint32_t* pnPos, TLicense* ptLicense)
{
	return NextLicense(hConnection, pnPos, ptLicense, false);
}

extern "C" TRC PCM_GetLicenseCount(void* hConnection, uint32_t* pnLicenseCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM licenses", pnLicenseCount);
}

// ---- policy sets and policies

struct TPolicySet
{
	uint32_t nID;
	uint32_t nReposID;
	uint32_t nStreamID;
	uint32_t nUserID;
	char* strPath;
	char* strName;
	char* strDescription;
};

struct TPolicy
{
	char* strName;
	char* strDescription;
	char* strDefault;
	BOOL32 bDefault;
};

#define POLICY_SET_COLUMNS "SELECT id, repos_id, stream_id, user_id, path, name, description FROM policy_sets "

static TRC FillPolicySet(Q& q, TPolicySet* ptPolicySet)
{
	ptPolicySet->nID = (uint32_t)q.Int(0);
	ptPolicySet->nReposID = (uint32_t)q.Int(1);
	ptPolicySet->nStreamID = (uint32_t)q.Int(2);
	ptPolicySet->nUserID = (uint32_t)q.Int(3);
	ptPolicySet->strPath = q.Dup(4);
	ptPolicySet->strName = q.Dup(5);
	ptPolicySet->strDescription = q.Dup(6);
	return pcmSuccess;
}

// The caller hands back the set it was given last, so its id is the cursor.
static TRC NextPolicySet(void* hConnection, TPolicySet* ptPolicySet, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(POLICY_SET_COLUMNS "WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)ptPolicySet->nID);
	if (!q.Row())
		return pcmNoMore;
	return FillPolicySet(q, ptPolicySet);
}

extern "C" TRC PCM_GetFirstPolicySet(void* hConnection, TPolicySet* ptPolicySet)
{
	return NextPolicySet(hConnection, ptPolicySet, true);
}

extern "C" TRC PCM_GetNextPolicySet(void* hConnection, TPolicySet* ptPolicySet)
{
	return NextPolicySet(hConnection, ptPolicySet, false);
}

extern "C" TRC PCM_GetPolicySet(void* hConnection, TPolicySet* ptPolicySet, uint32_t nPolicySetId)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(POLICY_SET_COLUMNS "WHERE id = ?");
	q.Bind(nPolicySetId);
	if (!q.Row())
		return pcmFailure;
	return FillPolicySet(q, ptPolicySet);
}

extern "C" TRC PCM_GetPolicySetCount(void* hConnection, uint32_t* pnPolicySetCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM policy_sets", pnPolicySetCount);
}

static TRC NextPolicy(void* hConnection, uint32_t nPolicySetId, TPolicy* ptPolicy, uint32_t* pnPos, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, description, default_value, is_default FROM policies WHERE policy_set_id = ? AND id > ?"
		" ORDER BY id LIMIT 1");
	q.Bind(nPolicySetId).Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	ptPolicy->strName = q.Dup(1);
	ptPolicy->strDescription = q.Dup(2);
	ptPolicy->strDefault = q.Dup(3);
	ptPolicy->bDefault = q.Int(4) != 0;
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstPolicy(void* hConnection, uint32_t nPolicySetId, TPolicy* ptPolicy, uint32_t* pnPos)
{
	return NextPolicy(hConnection, nPolicySetId, ptPolicy, pnPos, true);
}

extern "C" TRC PCM_GetNextPolicy(void* hConnection, uint32_t nPolicySetId, TPolicy* ptPolicy, uint32_t* pnPos)
{
	return NextPolicy(hConnection, nPolicySetId, ptPolicy, pnPos, false);
}

extern "C" TRC PCM_GetPolicyCount(void* hConnection, uint32_t nPolicySetId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM policies WHERE policy_set_id = ?", pnCount, nPolicySetId);
}

// ---- client connections: one entry a connection made; a live one has no disconnect time and
// reports 1 January 1970. nConnCount is how often that user connected from that client and address.

struct TClientConnection
{
	char* strName;
	char* strClient;
	char* strIPAddress;
	TDateTime tDiscTime;
	int32_t nConnCount;
};

static TRC NextClientConnection(void* hConnection, TClientConnection* ptConn, bool bFirst)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("SELECT c.id, c.user, c.client, c.address, COALESCE(c.disconnected, 0), (SELECT COUNT(*) FROM client_connections o"
		" WHERE o.user = c.user AND o.client = c.client AND o.address = c.address)"
		" FROM client_connections c WHERE c.id > ? ORDER BY c.id LIMIT 1");
	q.Bind(bFirst ? 0 : pConn->nClientConnPos);
	if (!q.Row())
		return pcmNoMore;
	pConn->nClientConnPos = q.Int(0);
	ptConn->strName = q.Dup(1);
	ptConn->strClient = q.Dup(2);
	ptConn->strIPAddress = q.Dup(3);
	ptConn->tDiscTime = ToDateTime(q.Int(4));
	ptConn->nConnCount = (int32_t)q.Int(5);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstClientConnection(void* hConnection, TClientConnection* ptConn)
{
	return NextClientConnection(hConnection, ptConn, true);
}

extern "C" TRC PCM_GetNextClientConnection(void* hConnection, TClientConnection* ptConn)
{
	return NextClientConnection(hConnection, ptConn, false);
}

extern "C" TRC PCM_GetClientConnectionCount(void* hConnection, uint32_t* pnConnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM client_connections", pnConnCount);
}

// ---- backup mode and snapshots

extern "C" TRC PCM_BeginBackup(void* hConnection)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qOpen("SELECT id FROM backups WHERE ended IS NULL");
	if (qOpen.Row())
		return Refuse(pConn, pcmFailure, "The server is already in backup mode");
	Q q("INSERT INTO backups(began) VALUES(?)");
	return q.Bind(NowUnix()).Run() ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_EndBackup(void* hConnection)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("UPDATE backups SET ended = ? WHERE ended IS NULL");
	if (!q.Bind(NowUnix()).Run())
		return pcmFailure;
	return Q::Changes() > 0 ? pcmSuccess : Refuse(pConn, pcmFailure, "The server is not in backup mode");
}

extern "C" TRC PCM_MakeSnapshots(void* hConnection)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("INSERT INTO snapshots(time, user) VALUES(?, ?)");
	return q.Bind(NowUnix()).Bind(pConn->strUser).Run() ? pcmSuccess : pcmFailure;
}
