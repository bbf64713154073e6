// Stand-in for the product's native SDK and its server; it is not the product. Issue tracking.
// An admin fills the workflow: issue_types (ref_format is the prefix of the references, xrc the
// form text), issue_fields, issue_states (modifiable_fields, valid_actions), issue_actions
// (end_state, valid_end_users, valid_operators (empty: anyone), mandatory_fields, notified_users)
// and issue_views of a repository (parent folder, view_type 0 folder / 1 view, filter_types and
// filter_states: the issue types and states the view lists, empty: any); id lists are
// space-separated. The calls write issues (change: the submitted changeset of the issue),
// issue_values and issue_history.
#include "streams.h"
#include <cctype>
#include <cstdlib>
#include <initializer_list>
#include <utility>
#include <vector>

static Schema s_oIssueSchema(
	"CREATE TABLE IF NOT EXISTS issue_types(id INTEGER PRIMARY KEY, name TEXT NOT NULL, ref_format TEXT DEFAULT '',"
	" creation_action INTEGER DEFAULT 0, display_field INTEGER DEFAULT 0, submission_action INTEGER DEFAULT 0, xrc TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS issue_fields(id INTEGER PRIMARY KEY, type INTEGER NOT NULL, name TEXT NOT NULL,"
	" label TEXT DEFAULT '', default_value TEXT DEFAULT '', value_type INTEGER DEFAULT 0, multi_line INTEGER DEFAULT 0,"
	" max_chars INTEGER DEFAULT 255, min_value INTEGER DEFAULT 0, max_value INTEGER DEFAULT 2147483647, enum_values TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS issue_states(id INTEGER PRIMARY KEY, type INTEGER NOT NULL, name TEXT NOT NULL,"
	" label TEXT DEFAULT '', image INTEGER DEFAULT 0, active INTEGER DEFAULT 1, change_accept INTEGER DEFAULT 0,"
	" activation_action INTEGER DEFAULT 0, modifiable_fields TEXT DEFAULT '', valid_actions TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS issue_actions(id INTEGER PRIMARY KEY, type INTEGER NOT NULL, name TEXT NOT NULL,"
	" label TEXT DEFAULT '', end_state INTEGER DEFAULT 0, end_user_type INTEGER DEFAULT 0, valid_end_users TEXT DEFAULT '',"
	" valid_operators TEXT DEFAULT '', mandatory_fields TEXT DEFAULT '', notified_users TEXT DEFAULT '',"
	" needs_description INTEGER DEFAULT 0, reject_changes INTEGER DEFAULT 0, requires_change INTEGER DEFAULT 0,"
	" requires_time INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS issue_views(id INTEGER PRIMARY KEY, repos INTEGER NOT NULL, parent INTEGER DEFAULT 0,"
	" name TEXT NOT NULL, view_type INTEGER DEFAULT 1, filter_types TEXT DEFAULT '', filter_states TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS issues(id INTEGER PRIMARY KEY, repos INTEGER NOT NULL, type INTEGER NOT NULL,"
	" number INTEGER, ref TEXT, state INTEGER, user INTEGER, change INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS issue_values(issue INTEGER, field INTEGER, value TEXT, PRIMARY KEY(issue, field));"
	"CREATE TABLE IF NOT EXISTS issue_history(id INTEGER PRIMARY KEY, issue INTEGER, action INTEGER, operator INTEGER,"
	" user INTEGER, from_state INTEGER, to_state INTEGER, description TEXT, time INTEGER);");

const uint32_t NO_MORE_ITEMS = 2000;     // IssueAction.PCMNoMoreItems, the end of the user lists

struct TIssueType
{
	uint32_t nId;
	char* strName;
	char* strIssueRefFormat;
	uint32_t nCreationAction, nDisplayField, nDefaultSubmissionAction;
};

struct TIssueXRC
{
	char* strXRC;
};

struct TIssueField
{
	uint32_t nId, nType;
	char* strName;
	char* strLabel;
	char* strDefault;
	int32_t tValueType;
	BOOL32 bMultiLine;
	uint32_t nMaxChars;
	int32_t nMinValue, nMaxValue;
	char* strValues;
};

struct TIssueAction
{
	uint32_t nId, nType;
	char* strName;
	char* strLabel;
	uint32_t nEndState;
	int32_t tEndUserType;
	uint32_t anValidEndUsers[64], anValidOperators[64], anMandatoryFields[64], anNotifiedUsers[64];
	BOOL32 bNeedsDescription, bRejectChanges, bRequiresChange, bRequiresTime;
};

struct TIssueState
{
	uint32_t nId, nType;
	char* strName;
	char* strLabel;
	int32_t tImage;
	BOOL32 bActive, bChangeAccept;
	uint32_t nActivationActionId;
	uint32_t anModifiableFields[64], anValidActions[16];
};

struct TIssueView
{
	uint32_t nId, nParentId;
	char* strName;
	int32_t tViewType;
	uint32_t anFilterTypes[32];
	uint32_t nUserAccess;
};

struct TIssue
{
	uint32_t nId;
	char* strRef;
	uint32_t nTypeId, nStateId, nUserId, nReviewChangeId;
};

struct TIssueValue
{
	uint32_t nFieldValueId;
	char* strFieldValue;
};

// PCM_CreateIssueQueryHandle / PCM_CreateAllIssuesQueryHandle (view 0): the query and its cursor.
struct IssueQuery
{
	uint32_t nRepos, nView;
	int64_t nPos;
};

// PCM_StartIssueSave: the field values staged for PCM_UpdateIssueValues / PCM_CreateNewIssue.
struct IssueValues
{
	std::vector<std::pair<uint32_t, std::string>> arrValues;
};

// Reads a space-separated id list into a fixed array and fills the rest with nEnd.
static void Ids(const std::string& str, uint32_t* an, int nSize, uint32_t nEnd)
{
	const char* p = str.c_str();
	char* pEnd;
	int n = 0;
	while (n < nSize)
	{
		while (*p != 0 && !isdigit((unsigned char)*p))
			p++;
		if (*p == 0)
			break;
		an[n++] = (uint32_t)strtoul(p, &pEnd, 10);
		p = pEnd;
	}
	while (n < nSize)
		an[n++] = nEnd;
}

static bool Listed(const std::string& str, uint32_t nId)
{
	uint32_t an[64];
	Ids(str, an, 64, 0);
	for (int i = 0; i < 64 && an[i] != 0; i++)
		if (an[i] == nId)
			return true;
	return false;
}

#define TYPE_COLS "id, name, ref_format, creation_action, display_field, submission_action"
static void Fill(Q& q, TIssueType* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->strName = q.Dup(1);
	p->strIssueRefFormat = q.Dup(2);
	p->nCreationAction = (uint32_t)q.Int(3);
	p->nDisplayField = (uint32_t)q.Int(4);
	p->nDefaultSubmissionAction = (uint32_t)q.Int(5);
}

#define FIELD_COLS "id, type, name, label, default_value, value_type, multi_line, max_chars, min_value, max_value, enum_values"
static void Fill(Q& q, TIssueField* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->nType = (uint32_t)q.Int(1);
	p->strName = q.Dup(2);
	p->strLabel = q.Dup(3);
	p->strDefault = q.Dup(4);
	p->tValueType = (int32_t)q.Int(5);
	p->bMultiLine = q.Int(6) != 0;
	p->nMaxChars = (uint32_t)q.Int(7);
	p->nMinValue = (int32_t)q.Int(8);
	p->nMaxValue = (int32_t)q.Int(9);
	p->strValues = q.Dup(10);
}

#define STATE_COLS "id, type, name, label, image, active, change_accept, activation_action, modifiable_fields, valid_actions"
static void Fill(Q& q, TIssueState* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->nType = (uint32_t)q.Int(1);
	p->strName = q.Dup(2);
	p->strLabel = q.Dup(3);
	p->tImage = (int32_t)q.Int(4);
	p->bActive = q.Int(5) != 0;
	p->bChangeAccept = q.Int(6) != 0;
	p->nActivationActionId = (uint32_t)q.Int(7);
	Ids(q.Text(8), p->anModifiableFields, 64, 0);
	Ids(q.Text(9), p->anValidActions, 16, 0);
}

#define ACTION_COLS "id, type, name, label, end_state, end_user_type, valid_end_users, valid_operators, mandatory_fields," \
	" notified_users, needs_description, reject_changes, requires_change, requires_time"
static void Fill(Q& q, TIssueAction* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->nType = (uint32_t)q.Int(1);
	p->strName = q.Dup(2);
	p->strLabel = q.Dup(3);
	p->nEndState = (uint32_t)q.Int(4);
	p->tEndUserType = (int32_t)q.Int(5);
	Ids(q.Text(6), p->anValidEndUsers, 64, NO_MORE_ITEMS);
	Ids(q.Text(7), p->anValidOperators, 64, NO_MORE_ITEMS);
	Ids(q.Text(8), p->anMandatoryFields, 64, 0);
	Ids(q.Text(9), p->anNotifiedUsers, 64, NO_MORE_ITEMS);
	p->bNeedsDescription = q.Int(10) != 0;
	p->bRejectChanges = q.Int(11) != 0;
	p->bRequiresChange = q.Int(12) != 0;
	p->bRequiresTime = q.Int(13) != 0;
}

#define VIEW_COLS "id, parent, name, view_type, filter_types"
static void Fill(Q& q, TIssueView* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->nParentId = (uint32_t)q.Int(1);
	p->strName = q.Dup(2);
	p->tViewType = (int32_t)q.Int(3);
	Ids(q.Text(4), p->anFilterTypes, 32, 0);
	p->nUserAccess = 0;
}

#define ISSUE_COLS "i.id, i.ref, i.type, i.state, i.user, i.change"
static void Fill(Q& q, TIssue* p)
{
	p->nId = (uint32_t)q.Int(0);
	p->strRef = q.Dup(1);
	p->nTypeId = (uint32_t)q.Int(2);
	p->nStateId = (uint32_t)q.Int(3);
	p->nUserId = (uint32_t)q.Int(4);
	p->nReviewChangeId = (uint32_t)q.Int(5);
}

#define VALUE_COLS "v.field, v.value"
static void Fill(Q& q, TIssueValue* p)
{
	p->nFieldValueId = (uint32_t)q.Int(0);
	p->strFieldValue = q.Dup(1);
}

// The issues of a query: all of the repository's (view 0) or those the view's filter selects.
// Binds: view, repository, view.
#define ISSUE_QUERY " FROM issues i LEFT JOIN issue_views v ON v.id = ? AND v.repos = i.repos WHERE i.repos = ? AND (? = 0" \
	" OR v.id IS NOT NULL AND (v.filter_types = '' OR ' ' || v.filter_types || ' ' LIKE '% ' || i.type || ' %')" \
	" AND (v.filter_states = '' OR ' ' || v.filter_states || ' ' LIKE '% ' || i.state || ' %'))"

// One step of a GetFirst/GetNext cursor: the row after *pnPos (the first when bFirst) whose
// column 0 is its id. The SQL binds anKeys, then the position.
template<class T, class P>
static TRC Walk(void* hConnection, const char* strSql, std::initializer_list<int64_t> anKeys, P* pnPos, bool bFirst, T* pt)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(strSql);
	for (int64_t nKey : anKeys)
		q.Bind(nKey);
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (P)q.Int(0);
	Fill(q, pt);
	return pcmSuccess;
}

template<class T>
static TRC One(void* hConnection, const char* strSql, std::initializer_list<int64_t> anKeys, T* pt)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(strSql);
	for (int64_t nKey : anKeys)
		q.Bind(nKey);
	if (!q.Row())
		return pcmFailure;
	Fill(q, pt);
	return pcmSuccess;
}

static TRC Count(void* hConnection, const char* strSql, std::initializer_list<int64_t> anKeys, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q(strSql);
	for (int64_t nKey : anKeys)
		q.Bind(nKey);
	if (!q.Row())
		return pcmFailure;
	*pnCount = (uint32_t)q.Int(0);
	return pcmSuccess;
}

// ---- the workflow

extern "C" TRC PCM_GetFirstIssueType(void* hConnection, intptr_t* pnPos, TIssueType* pt)
{
	return Walk(hConnection, "SELECT " TYPE_COLS " FROM issue_types WHERE id > ? ORDER BY id LIMIT 1", {}, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueType(void* hConnection, intptr_t* pnPos, TIssueType* pt)
{
	return Walk(hConnection, "SELECT " TYPE_COLS " FROM issue_types WHERE id > ? ORDER BY id LIMIT 1", {}, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueTypeCount(void* hConnection, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM issue_types", {}, pnCount);
}

extern "C" TRC PCM_GetIssueTypeById(void* hConnection, TIssueType* pt, uint32_t nTypeId)
{
	return One(hConnection, "SELECT " TYPE_COLS " FROM issue_types WHERE id = ?", { nTypeId }, pt);
}

extern "C" TRC PCM_GetIssueTypeXRC(void* hConnection, TIssueXRC* pt, uint32_t nTypeId)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT xrc FROM issue_types WHERE id = ?");
	if (!q.Bind(nTypeId).Row())
		return pcmFailure;
	pt->strXRC = q.Dup(0);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstIssueField(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueField* pt)
{
	return Walk(hConnection, "SELECT " FIELD_COLS " FROM issue_fields WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueField(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueField* pt)
{
	return Walk(hConnection, "SELECT " FIELD_COLS " FROM issue_fields WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueFieldCount(void* hConnection, uint32_t nTypeId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM issue_fields WHERE type = ?", { nTypeId }, pnCount);
}

extern "C" TRC PCM_GetIssueFieldById(void* hConnection, TIssueField* pt, uint32_t nFieldId)
{
	return One(hConnection, "SELECT " FIELD_COLS " FROM issue_fields WHERE id = ?", { nFieldId }, pt);
}

extern "C" TRC PCM_GetFirstIssueState(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueState* pt)
{
	return Walk(hConnection, "SELECT " STATE_COLS " FROM issue_states WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueState(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueState* pt)
{
	return Walk(hConnection, "SELECT " STATE_COLS " FROM issue_states WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueStateCount(void* hConnection, uint32_t nTypeId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM issue_states WHERE type = ?", { nTypeId }, pnCount);
}

extern "C" TRC PCM_GetIssueStateById(void* hConnection, TIssueState* pt, uint32_t nStateId)
{
	return One(hConnection, "SELECT " STATE_COLS " FROM issue_states WHERE id = ?", { nStateId }, pt);
}

extern "C" TRC PCM_GetFirstIssueAction(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueAction* pt)
{
	return Walk(hConnection, "SELECT " ACTION_COLS " FROM issue_actions WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueAction(void* hConnection, uint32_t nTypeId, intptr_t* pnPos, TIssueAction* pt)
{
	return Walk(hConnection, "SELECT " ACTION_COLS " FROM issue_actions WHERE type = ? AND id > ? ORDER BY id LIMIT 1", { nTypeId }, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueActionCount(void* hConnection, uint32_t nTypeId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM issue_actions WHERE type = ?", { nTypeId }, pnCount);
}

extern "C" TRC PCM_GetIssueActionById(void* hConnection, TIssueAction* pt, uint32_t nActionId)
{
	return One(hConnection, "SELECT " ACTION_COLS " FROM issue_actions WHERE id = ?", { nActionId }, pt);
}

extern "C" TRC PCM_GetFirstIssueView(void* hConnection, uint32_t nReposId, uint32_t nParentId, uint32_t* pnPos, TIssueView* pt)
{
	return Walk(hConnection, "SELECT " VIEW_COLS " FROM issue_views WHERE repos = ? AND parent = ? AND id > ? ORDER BY id LIMIT 1", { nReposId, nParentId }, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueView(void* hConnection, uint32_t nReposId, uint32_t nParentId, uint32_t* pnPos, TIssueView* pt)
{
	return Walk(hConnection, "SELECT " VIEW_COLS " FROM issue_views WHERE repos = ? AND parent = ? AND id > ? ORDER BY id LIMIT 1", { nReposId, nParentId }, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueViewCount(void* hConnection, uint32_t nReposId, uint32_t nParentId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*) FROM issue_views WHERE repos = ? AND parent = ?", { nReposId, nParentId }, pnCount);
}

extern "C" TRC PCM_GetIssueViewById(void* hConnection, uint32_t nReposId, TIssueView* pt, uint32_t nViewId)
{
	return One(hConnection, "SELECT " VIEW_COLS " FROM issue_views WHERE repos = ? AND id = ?", { nReposId, nViewId }, pt);
}

extern "C" TRC PCM_GetIssueViewByName(void* hConnection, uint32_t nReposId, TIssueView* pt, const char* strName)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT " VIEW_COLS " FROM issue_views WHERE repos = ? AND name = ? ORDER BY id LIMIT 1");
	if (!q.Bind(nReposId).Bind(strName).Row())
		return pcmFailure;
	Fill(q, pt);
	return pcmSuccess;
}

// ---- issues

extern "C" void* PCM_CreateIssueQueryHandle(void* hConnection, uint32_t nReposId, uint32_t nViewId)
{
	if (!Live(Begin(hConnection)))
		return nullptr;
	return new IssueQuery{ nReposId, nViewId, 0 };
}

extern "C" void* PCM_CreateAllIssuesQueryHandle(void* hConnection, uint32_t nReposId)
{
	return PCM_CreateIssueQueryHandle(hConnection, nReposId, 0);
}

extern "C" void PCM_DestroyIssueQueryHandle(void* hQuery)
{
	delete (IssueQuery*)hQuery;
}

static TRC NextIssue(void* hConnection, void* hQuery, TIssue* pt, bool bFirst)
{
	IssueQuery* pQuery = (IssueQuery*)hQuery;
	if (pQuery == nullptr)
		return pcmFailure;
	return Walk(hConnection, "SELECT " ISSUE_COLS ISSUE_QUERY " AND i.id > ? ORDER BY i.id LIMIT 1",
		{ pQuery->nView, pQuery->nRepos, pQuery->nView }, &pQuery->nPos, bFirst, pt);
}

extern "C" TRC PCM_GetFirstIssue(void* hConnection, void* hQuery, TIssue* pt)
{
	return NextIssue(hConnection, hQuery, pt, true);
}

extern "C" TRC PCM_GetNextIssue(void* hConnection, void* hQuery, TIssue* pt)
{
	return NextIssue(hConnection, hQuery, pt, false);
}

extern "C" TRC PCM_GetIssueCount(void* hConnection, void* hQuery, uint32_t* pnCount)
{
	IssueQuery* pQuery = (IssueQuery*)hQuery;
	if (pQuery == nullptr)
		return pcmFailure;
	return Count(hConnection, "SELECT COUNT(*)" ISSUE_QUERY, { pQuery->nView, pQuery->nRepos, pQuery->nView }, pnCount);
}

extern "C" TRC PCM_GetIssueById(void* hConnection, TIssue* pt, uint32_t nReposId, uint32_t nIssueId)
{
	return One(hConnection, "SELECT " ISSUE_COLS " FROM issues i WHERE i.repos = ? AND i.id = ?", { nReposId, nIssueId }, pt);
}

extern "C" TRC PCM_GetIssueByRef(void* hConnection, TIssue* pt, uint32_t nReposId, const char* strRef)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT " ISSUE_COLS " FROM issues i WHERE i.repos = ? AND i.ref = ?");
	if (!q.Bind(nReposId).Bind(strRef).Row())
		return pcmFailure;
	Fill(q, pt);
	return pcmSuccess;
}

#define VALUE_QUERY " FROM issue_values v JOIN issues i ON i.id = v.issue WHERE i.repos = ? AND v.issue = ?"

extern "C" TRC PCM_GetFirstIssueValue(void* hConnection, uint32_t nReposId, uint32_t nIssueId, uint32_t* pnPos, TIssueValue* pt)
{
	return Walk(hConnection, "SELECT " VALUE_COLS VALUE_QUERY " AND v.field > ? ORDER BY v.field LIMIT 1", { nReposId, nIssueId }, pnPos, true, pt);
}

extern "C" TRC PCM_GetNextIssueValue(void* hConnection, uint32_t nReposId, uint32_t nIssueId, uint32_t* pnPos, TIssueValue* pt)
{
	return Walk(hConnection, "SELECT " VALUE_COLS VALUE_QUERY " AND v.field > ? ORDER BY v.field LIMIT 1", { nReposId, nIssueId }, pnPos, false, pt);
}

extern "C" TRC PCM_GetIssueValueCount(void* hConnection, uint32_t nReposId, uint32_t nIssueId, uint32_t* pnCount)
{
	return Count(hConnection, "SELECT COUNT(*)" VALUE_QUERY, { nReposId, nIssueId }, pnCount);
}

extern "C" TRC PCM_GetIssueValueById(void* hConnection, uint32_t nReposId, uint32_t nIssueId, TIssueValue* pt, uint16_t nFieldId)
{
	return One(hConnection, "SELECT " VALUE_COLS VALUE_QUERY " AND v.field = ?", { nReposId, nIssueId, nFieldId }, pt);
}

// The submitted changeset stored with the issue (issues.change); none fails.
extern "C" TRC PCM_GetIssueChangeset(void* hConnection, uint32_t nReposId, uint32_t nIssueId, TChangeset* pt)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("SELECT change FROM issues WHERE repos = ? AND id = ? AND change <> 0");
	if (!q.Bind(nReposId).Bind(nIssueId).Row())
		return pcmFailure;
	FillSubmitted(pConn, q.Int(0), pt);
	return pcmSuccess;
}

extern "C" void* PCM_StartIssueSave()
{
	return new IssueValues();
}

extern "C" TRC PCM_AddIssueValueForUpdate(void* hValues, TIssueValue* pt)
{
	if (hValues == nullptr || pt == nullptr)
		return pcmFailure;
	((IssueValues*)hValues)->arrValues.emplace_back(pt->nFieldValueId, pt->strFieldValue ? pt->strFieldValue : "");
	return pcmSuccess;
}

extern "C" void PCM_DestroyIssueValuesHandle(void* hValues)
{
	delete (IssueValues*)hValues;
}

// Refuses values for fields that are not of the issue type; otherwise stores them.
static TRC SaveValues(Conn* pConn, int64_t nIssueId, int64_t nTypeId, IssueValues* pValues, bool bStore)
{
	for (auto& tValue : pValues->arrValues)
	{
		Q q("SELECT 1 FROM issue_fields WHERE id = ? AND type = ?");
		if (!q.Bind(tValue.first).Bind(nTypeId).Row())
			return Refuse(pConn, pcmFailure, "Field " + std::to_string(tValue.first) + " is not a field of this issue type");
		if (bStore)
			Q("INSERT OR REPLACE INTO issue_values(issue, field, value) VALUES(?, ?, ?)").Bind(nIssueId).Bind(tValue.first).Bind(tValue.second).Run();
	}
	return pcmSuccess;
}

extern "C" TRC PCM_UpdateIssueValues(void* hConnection, uint32_t nReposId, uint32_t nIssueId, void* hValues)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn) || hValues == nullptr)
		return pcmFailure;
	Q q("SELECT type FROM issues WHERE repos = ? AND id = ?");
	if (!q.Bind(nReposId).Bind(nIssueId).Row())
		return Refuse(pConn, pcmFailure, "No issue " + std::to_string(nIssueId));
	return SaveValues(pConn, nIssueId, q.Int(0), (IssueValues*)hValues, true);
}

// The action of the issue type that the connection's user may perform from state nFromState
// (0: the creation action); on success the action's name, end state and mandatory fields.
static TRC MayPerform(Conn* pConn, uint32_t nActionId, int64_t nTypeId, int64_t nFromState, std::string& strName, int64_t& nEndState, std::string& strMandatory)
{
	Q q("SELECT name, end_state, valid_operators, mandatory_fields FROM issue_actions WHERE id = ? AND type = ?");
	if (!q.Bind(nActionId).Bind(nTypeId).Row())
		return Refuse(pConn, pcmFailure, "No action " + std::to_string(nActionId) + " for this issue type");
	strName = q.Text(0);
	nEndState = q.Int(1);
	strMandatory = q.Text(3);
	bool bMay = q.Text(2).empty() || Listed(q.Text(2), pConn->nUserId);
	// A group the user is mapped into may be listed instead of the user.
	Q qGroups("SELECT group_id FROM user_groups WHERE user_id = ?");
	qGroups.Bind(pConn->nUserId);
	while (!bMay && qGroups.Row())
		bMay = Listed(q.Text(2), (uint32_t)qGroups.Int(0));
	if (!bMay)
		return Refuse(pConn, pcmAccessDenied, pConn->strUser + " may not perform " + strName);
	if (nFromState != 0)
	{
		Q qState("SELECT name, valid_actions FROM issue_states WHERE id = ?");
		if (qState.Bind(nFromState).Row() && !Listed(qState.Text(1), nActionId))
			return Refuse(pConn, pcmFailure, strName + " can't be performed from state " + qState.Text(0));
	}
	return pcmSuccess;
}

// Records the action in the issue's history and posts it as a server event.
static void Performed(Conn* pConn, uint32_t nReposId, int64_t nIssueId, uint32_t nActionId, const std::string& strAction,
	uint32_t nUserId, int64_t nFromState, int64_t nToState, const char* strDescription, uint32_t nTime)
{
	Q("INSERT INTO issue_history(issue, action, operator, user, from_state, to_state, description, time) VALUES(?,?,?,?,?,?,?,?)")
		.Bind(nIssueId).Bind(nActionId).Bind(pConn->nUserId).Bind(nUserId).Bind(nFromState).Bind(nToState)
		.Bind(strDescription ? strDescription : "").Bind(nTime != 0 ? (int64_t)nTime : NowUnix()).Run();
	Q q("SELECT i.ref, t.name FROM issues i JOIN issue_types t ON t.id = i.type WHERE i.id = ?");
	q.Bind(nIssueId).Row();
	SysEvent tEvent;
	tEvent.tType = eventIssueAction;
	tEvent.strRepos = ReposName(nReposId);
	tEvent.strIssueRef = q.Text(0);
	tEvent.strIssueType = q.Text(1);
	tEvent.strIssueAction = strAction;
	tEvent.strDescription = strDescription ? strDescription : "";
	PostEvent(pConn, tEvent);
}

extern "C" TRC PCM_CreateNewIssue(void* hConnection, uint32_t nReposId, uint32_t nTypeId, void* hValues, uint32_t nEndUserId,
	const char* strDescription, uint32_t nTime, uint32_t* pnNewIssueId)
{
	Conn* pConn = Begin(hConnection);
	IssueValues* pValues = (IssueValues*)hValues;
	if (!Live(pConn) || pValues == nullptr)
		return pcmFailure;
	Q qType("SELECT ref_format, creation_action FROM issue_types WHERE id = ?");
	if (ReposName(nReposId).empty() || !qType.Bind(nTypeId).Row())
		return Refuse(pConn, pcmFailure, "No issue type " + std::to_string(nTypeId) + " or repository " + std::to_string(nReposId));
	std::string strAction, strMandatory;
	int64_t nState;
	uint32_t nActionId = (uint32_t)qType.Int(1);
	TRC tRet = MayPerform(pConn, nActionId, nTypeId, 0, strAction, nState, strMandatory);
	if (tRet == pcmSuccess)
		tRet = SaveValues(pConn, 0, nTypeId, pValues, false);
	if (tRet != pcmSuccess)
		return tRet;
	uint32_t anMandatory[64];
	Ids(strMandatory, anMandatory, 64, 0);
	for (int i = 0; i < 64 && anMandatory[i] != 0; i++)
	{
		bool bGiven = false;
		for (auto& tValue : pValues->arrValues)
			bGiven = bGiven || (tValue.first == anMandatory[i] && !tValue.second.empty());
		Q qField("SELECT name FROM issue_fields WHERE id = ?");
		qField.Bind(anMandatory[i]).Row();
		if (!bGiven)
			return Refuse(pConn, pcmFailure, "Field " + qField.Text(0) + " is mandatory for " + strAction);
	}
	Q qNumber("SELECT COALESCE(MAX(number), 0) + 1 FROM issues WHERE repos = ? AND type = ?");
	qNumber.Bind(nReposId).Bind(nTypeId).Row();
	int64_t nNumber = qNumber.Int(0);
	Q q("INSERT INTO issues(repos, type, number, ref, state, user) VALUES(?, ?, ?, ?, ?, ?)");
	if (!q.Bind(nReposId).Bind(nTypeId).Bind(nNumber).Bind(qType.Text(0) + std::to_string(nNumber)).Bind(nState).Bind(nEndUserId).Run())
		return pcmFailure;
	int64_t nIssueId = Q::LastId();
	Q("INSERT INTO issue_values(issue, field, value) SELECT ?, id, default_value FROM issue_fields WHERE type = ?").Bind(nIssueId).Bind(nTypeId).Run();
	SaveValues(pConn, nIssueId, nTypeId, pValues, true);
	Performed(pConn, nReposId, nIssueId, nActionId, strAction, nEndUserId, 0, nState, strDescription, nTime);
	*pnNewIssueId = (uint32_t)nIssueId;
	return pcmSuccess;
}

extern "C" TRC PCM_PerformIssueAction(void* hConnection, uint32_t nReposId, uint32_t nIssueId, uint32_t nActionId, uint32_t nEndUserId,
	const char* strDescription, uint32_t nTime)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qIssue("SELECT type, state FROM issues WHERE repos = ? AND id = ?");
	if (!qIssue.Bind(nReposId).Bind(nIssueId).Row())
		return Refuse(pConn, pcmFailure, "No issue " + std::to_string(nIssueId));
	std::string strAction, strMandatory;
	int64_t nState;
	TRC tRet = MayPerform(pConn, nActionId, qIssue.Int(0), qIssue.Int(1), strAction, nState, strMandatory);
	if (tRet != pcmSuccess)
		return tRet;
	// The action's mandatory fields must hold a value on the issue, as a creation action's must be given.
	uint32_t anMandatory[64];
	Ids(strMandatory, anMandatory, 64, 0);
	for (int i = 0; i < 64 && anMandatory[i] != 0; i++)
	{
		Q qValue("SELECT f.name, COALESCE(v.value, '') FROM issue_fields f LEFT JOIN issue_values v ON v.field = f.id AND v.issue = ? WHERE f.id = ?");
		qValue.Bind(nIssueId).Bind(anMandatory[i]).Row();
		if (qValue.Text(1).empty())
			return Refuse(pConn, pcmFailure, "Field " + qValue.Text(0) + " is mandatory for " + strAction);
	}
	Q("UPDATE issues SET state = ?, user = ? WHERE id = ?").Bind(nState).Bind(nEndUserId).Bind(nIssueId).Run();
	Performed(pConn, nReposId, nIssueId, nActionId, strAction, nEndUserId, qIssue.Int(1), nState, strDescription, nTime);
	return pcmSuccess;
}
