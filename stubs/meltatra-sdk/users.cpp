// Stand-in for the product's native SDK and its server; it is not the product. Users and groups:
// the users table (core.cpp), groups(id, name, description, user_type) whose ids start above
// 10000 so that one id names either a user or a group, and user_groups(user_id, group_id).
#include "stub.h"
#include <cstring>

static Schema s_oUsersSchema(
	"CREATE TABLE IF NOT EXISTS groups(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL,"
	" description TEXT DEFAULT '', user_type INTEGER DEFAULT 0);"
	"INSERT INTO sqlite_sequence(name, seq) SELECT 'groups', 10000"
	" WHERE NOT EXISTS(SELECT 1 FROM sqlite_sequence WHERE name = 'groups');"
	"CREATE TABLE IF NOT EXISTS user_groups(user_id INTEGER, group_id INTEGER, PRIMARY KEY(user_id, group_id));");

struct TUser
{
	uint32_t nId;
	char* strName;
	char* strDesc;
	char* strEmail;
	char* strAuth;
	BOOL32 bPasswordAuth;
	char* strCertCommonName;
	char* strNTCredentials;
	BOOL32 bLocked;
	uint32_t anGroupId[16];
	int32_t tUserType;
};

struct TGroup
{
	uint32_t nId;
	char* strName;
	char* strDesc;
	int32_t tUserType;
};

#define USER_COLUMNS "SELECT id, name, description, email, pass_auth, cert_common_name, nt_credentials, locked, user_type FROM users "

// Fills the user of the current row; the group list ends with 0 unless all 16 slots are used.
static TRC FillUser(Q& q, TUser* ptUser)
{
	ptUser->nId = (uint32_t)q.Int(0);
	ptUser->strName = q.Dup(1);
	ptUser->strDesc = q.Dup(2);
	ptUser->strEmail = q.Dup(3);
	ptUser->strAuth = Dup("");
	ptUser->bPasswordAuth = q.Int(4) != 0;
	ptUser->strCertCommonName = q.Dup(5);
	ptUser->strNTCredentials = q.Dup(6);
	ptUser->bLocked = q.Int(7) != 0;
	ptUser->tUserType = (int32_t)q.Int(8);
	memset(ptUser->anGroupId, 0, sizeof(ptUser->anGroupId));
	Q qGroups("SELECT group_id FROM user_groups WHERE user_id = ? ORDER BY group_id");
	qGroups.Bind(ptUser->nId);
	int nGroups = 0;
	while (qGroups.Row())
	{
		if (nGroups == 16)
			return pcmSuccessButArrayTooSmall;
		ptUser->anGroupId[nGroups++] = (uint32_t)qGroups.Int(0);
	}
	return pcmSuccess;
}

static TRC NextUser(void* hConnection, uint32_t* pnPos, TUser* ptUser, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(USER_COLUMNS "WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	return FillUser(q, ptUser);
}

extern "C" TRC PCM_GetFirstUser(void* hConnection, uint32_t* pnPos, TUser* ptUser)
{
	return NextUser(hConnection, pnPos, ptUser, true);
}

extern "C" TRC PCM_GetNextUser(void* hConnection, uint32_t* pnPos, TUser* ptUser)
{
	return NextUser(hConnection, pnPos, ptUser, false);
}

extern "C" TRC PCM_GetUserById(void* hConnection, TUser* ptUser, uint32_t nUserId)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(USER_COLUMNS "WHERE id = ?");
	q.Bind(nUserId);
	if (!q.Row())
		return pcmFailure;
	return FillUser(q, ptUser);
}

static TRC Count(void* hConnection, const char* strSql, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(strSql);
	if (!q.Row())
		return pcmFailure;
	*pnCount = (uint32_t)q.Int(0);
	return pcmSuccess;
}

extern "C" TRC PCM_GetUserCount(void* hConnection, uint32_t* pnUserCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM users", pnUserCount);
}

extern "C" TRC PCM_AddUser(void* hConnection, const char* strName, const char* strPassword, const char* strDescription,
	const char* strEMail, const char* strNTCredentials, const char* strCertCommonName, BOOL32 bPassAuth, BOOL32 bUnixAuth)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	if (strName == nullptr || *strName == 0)
		return Refuse(pConn, pcmFailure, "A user needs a name");
	Q qFind("SELECT id FROM users WHERE name = ?");
	qFind.Bind(strName);
	if (qFind.Row())
		return Refuse(pConn, pcmFailure, std::string("User ") + strName + " already exists");
	Q q("INSERT INTO users(name, password, description, email, nt_credentials, cert_common_name, pass_auth, unix_auth)"
		" VALUES(?, ?, ?, ?, ?, ?, ?, ?)");
	q.Bind(strName).Bind(strPassword ? strPassword : "").Bind(strDescription ? strDescription : "")
		.Bind(strEMail ? strEMail : "").Bind(strNTCredentials ? strNTCredentials : "")
		.Bind(strCertCommonName ? strCertCommonName : "").Bind(bPassAuth != 0).Bind(bUnixAuth != 0);
	return q.Run() ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_DeleteUser(void* hConnection, const char* strName)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qFind("SELECT id FROM users WHERE name = ?");
	qFind.Bind(strName);
	if (!qFind.Row())
		return Refuse(pConn, pcmFailure, std::string("Unknown user ") + (strName ? strName : ""));
	Q qMaps("DELETE FROM user_groups WHERE user_id = ?");
	qMaps.Bind(qFind.Int(0)).Run();
	Q q("DELETE FROM users WHERE id = ?");
	return q.Bind(qFind.Int(0)).Run() ? pcmSuccess : pcmFailure;
}

static TRC FillGroup(Q& q, TGroup* ptGroup)
{
	ptGroup->nId = (uint32_t)q.Int(0);
	ptGroup->strName = q.Dup(1);
	ptGroup->strDesc = q.Dup(2);
	ptGroup->tUserType = (int32_t)q.Int(3);
	return pcmSuccess;
}

static TRC NextGroup(void* hConnection, uint32_t* pnPos, TGroup* ptGroup, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, description, user_type FROM groups WHERE id > ? ORDER BY id LIMIT 1");
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	return FillGroup(q, ptGroup);
}

extern "C" TRC PCM_GetFirstGroup(void* hConnection, uint32_t* pnPos, TGroup* ptGroup)
{
	return NextGroup(hConnection, pnPos, ptGroup, true);
}

extern "C" TRC PCM_GetNextGroup(void* hConnection, uint32_t* pnPos, TGroup* ptGroup)
{
	return NextGroup(hConnection, pnPos, ptGroup, false);
}

extern "C" TRC PCM_GetGroupById(void* hConnection, TGroup* ptGroup, uint32_t nGroupId)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, description, user_type FROM groups WHERE id = ?");
	q.Bind(nGroupId);
	if (!q.Row())
		return pcmFailure;
	return FillGroup(q, ptGroup);
}

extern "C" TRC PCM_GetGroupCount(void* hConnection, uint32_t* pnGroupCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM groups", pnGroupCount);
}

extern "C" TRC PCM_AddGroup(void* hConnection, const char* strName, const char* strDescription)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	if (strName == nullptr || *strName == 0)
		return Refuse(pConn, pcmFailure, "A group needs a name");
	Q qFind("SELECT id FROM groups WHERE name = ?");
	qFind.Bind(strName);
	if (qFind.Row())
		return Refuse(pConn, pcmFailure, std::string("Group ") + strName + " already exists");
	Q q("INSERT INTO groups(name, description) VALUES(?, ?)");
	q.Bind(strName).Bind(strDescription ? strDescription : "");
	return q.Run() ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_DeleteGroup(void* hConnection, const char* strName)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qFind("SELECT id FROM groups WHERE name = ?");
	qFind.Bind(strName);
	if (!qFind.Row())
		return Refuse(pConn, pcmFailure, std::string("Unknown group ") + (strName ? strName : ""));
	Q qMaps("DELETE FROM user_groups WHERE group_id = ?");
	qMaps.Bind(qFind.Int(0)).Run();
	Q q("DELETE FROM groups WHERE id = ?");
	return q.Bind(qFind.Int(0)).Run() ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_MapGroup(void* hConnection, const char* strUserName, const char* strGroupName, BOOL32 bRemove)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qUser("SELECT id FROM users WHERE name = ?");
	qUser.Bind(strUserName);
	if (!qUser.Row())
		return Refuse(pConn, pcmFailure, std::string("Unknown user ") + (strUserName ? strUserName : ""));
	Q qGroup("SELECT id FROM groups WHERE name = ?");
	qGroup.Bind(strGroupName);
	if (!qGroup.Row())
		return Refuse(pConn, pcmFailure, std::string("Unknown group ") + (strGroupName ? strGroupName : ""));
	Q q(bRemove ? "DELETE FROM user_groups WHERE user_id = ? AND group_id = ?"
		: "INSERT OR IGNORE INTO user_groups(user_id, group_id) VALUES(?, ?)");
	return q.Bind(qUser.Int(0)).Bind(qGroup.Int(0)).Run() ? pcmSuccess : pcmFailure;
}
