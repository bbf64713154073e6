// Stand-in for the product's native SDK and its server; it is not the product. Project planning
// items are the rows of project_items (SDK.TStreamType: a project is a row an admin puts in the
// store, the other kinds are made by PCM_CreateStreamType); task_changesets links tasks to changes.
#include "stub.h"
#include <vector>

static Schema s_oProjectsSchema(
	"CREATE TABLE IF NOT EXISTS project_items(id INTEGER PRIMARY KEY, repos INTEGER NOT NULL, parent INTEGER DEFAULT 0,"
	" project INTEGER DEFAULT 0, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, state INTEGER DEFAULT 0,"
	" name TEXT DEFAULT '', description TEXT DEFAULT '', inherit_owner INTEGER DEFAULT 0, owner INTEGER DEFAULT 0,"
	" stream INTEGER DEFAULT 0, create_stream INTEGER DEFAULT 0, stream_parent INTEGER DEFAULT 0, units INTEGER DEFAULT 0,"
	" priority INTEGER DEFAULT 0, active INTEGER DEFAULT 1, url TEXT DEFAULT '', updated INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS task_changesets(item INTEGER, change_ref INTEGER, PRIMARY KEY(item, change_ref));");

// SDK.TStreamDataType and SDK.TStreamDataState.
enum { typeProject, typeVersion, typeFeature, typeTask, typeRelease, typeVersionFolder };
enum { stateOpen, stateCompleted, stateClosed, stateRejected, stateUnknown };

// SDK.TStreamDataGetOption: kind bits, state bits, owner bits.
const uint32_t GET_KINDS = 0x803F, GET_STATES = 0x1FC0, GET_OWNERME = 0x2000, GET_OWNERGROUP = 0x4000;

struct TStreamType
{
	uint32_t nId, nParentId, nProjectId, nVersionId;
	int32_t tType, tState;
	char* pszName;
	char* pszDescription;
	BOOL32 bInheritOwnerFromParent;
	uint32_t nOwnerId, nStreamId;
	BOOL32 bCreateNewStream;
	uint32_t nStreamParentId;
	uint16_t nUnits, nPriority;
	BOOL32 bIsActive;
	char* strUrl;
};

// A stream-type query handle: children of a parent, the tasks of a changeset or a project's
// updated tasks; the ids are listed again by each PCM_GetFirstStreamType.
struct ItemQuery
{
	Conn* pConn;
	uint32_t nRepos;
	uint32_t nParent, nOptions, nRecurse;
	bool bChangeset, bUpdated;
	uint32_t nChangeRef, nProject;
	int64_t nSince;
	std::vector<uint32_t> arrIds;
	size_t nPos;
};

#define ITEM_COLS "id, parent, project, version, type, state, name, description, inherit_owner, owner, stream," \
	" create_stream, stream_parent, units, priority, active, url"

static void Fill(Q& q, TStreamType* pt)
{
	pt->nId = (uint32_t)q.Int(0);
	pt->nParentId = (uint32_t)q.Int(1);
	pt->nProjectId = (uint32_t)q.Int(2);
	pt->nVersionId = (uint32_t)q.Int(3);
	pt->tType = (int32_t)q.Int(4);
	pt->tState = (int32_t)q.Int(5);
	pt->pszName = q.Dup(6);
	pt->pszDescription = q.Dup(7);
	pt->bInheritOwnerFromParent = (BOOL32)q.Int(8);
	pt->nOwnerId = (uint32_t)q.Int(9);
	pt->nStreamId = (uint32_t)q.Int(10);
	pt->bCreateNewStream = (BOOL32)q.Int(11);
	pt->nStreamParentId = (uint32_t)q.Int(12);
	pt->nUnits = (uint16_t)q.Int(13);
	pt->nPriority = (uint16_t)q.Int(14);
	pt->bIsActive = (BOOL32)q.Int(15);
	pt->strUrl = q.Dup(16);
}

// The item's TStreamDataGetOption bits: its kind (a feature without a stream is a task folder),
// its state and whether the caller or one of the caller's groups owns it.
static uint32_t Bits(Q& q, uint32_t nUserId)
{
	static const uint32_t s_anKind[] = { 0x20, 0x10, 0x02, 0x01, 0x08, 0x8000 };
	static const uint32_t s_anState[] = { 0x80, 0x400, 0x800, 0x1000, 0x40 };
	int64_t tType = q.Int(1), tState = q.Int(2);
	uint32_t nBits = (tType >= 0 && tType <= typeVersionFolder) ? s_anKind[tType] : 0;
	if (tType == typeFeature && q.Int(4) == 0 && q.Int(5) == 0)
		nBits = 0x04;
	nBits |= (tState >= 0 && tState <= stateUnknown) ? s_anState[tState] : 0;
	if (q.Int(3) == nUserId)
		nBits |= GET_OWNERME;
	if (q.Int(6) != 0)
		nBits |= GET_OWNERGROUP;
	return nBits;
}

static bool Matches(uint32_t nBits, uint32_t nMask)
{
	return (nBits & nMask & GET_KINDS) != 0 && (nBits & nMask & GET_STATES) != 0 &&
		((nMask & (GET_OWNERME | GET_OWNERGROUP)) == 0 || (nBits & nMask & (GET_OWNERME | GET_OWNERGROUP)) != 0);
}

static void Walk(ItemQuery* pQuery, uint32_t nParent)
{
	Q q("SELECT id, type, state, owner, stream, create_stream, owner IN (SELECT group_id FROM user_groups WHERE user_id = ?)"
		" FROM project_items WHERE repos = ? AND parent = ? ORDER BY id");
	q.Bind(pQuery->pConn->nUserId).Bind(pQuery->nRepos).Bind(nParent);
	while (q.Row())
	{
		uint32_t nBits = Bits(q, pQuery->pConn->nUserId);
		if (Matches(nBits, pQuery->nOptions))
			pQuery->arrIds.push_back((uint32_t)q.Int(0));
		if (pQuery->nRecurse != 0 && Matches(nBits, pQuery->nRecurse))
			Walk(pQuery, (uint32_t)q.Int(0));
	}
}

static void List(ItemQuery* pQuery)
{
	pQuery->arrIds.clear();
	pQuery->nPos = 0;
	if (pQuery->bChangeset || pQuery->bUpdated)
	{
		Q q(pQuery->bChangeset
			? "SELECT i.id FROM task_changesets t JOIN project_items i ON i.id = t.item WHERE i.repos = ? AND t.change_ref = ? ORDER BY i.id"
			: "SELECT id FROM project_items WHERE repos = ? AND project = ? AND type = 3 AND updated >= ? ORDER BY id");
		q.Bind(pQuery->nRepos).Bind(pQuery->bChangeset ? pQuery->nChangeRef : pQuery->nProject);
		if (pQuery->bUpdated)
			q.Bind(pQuery->nSince);
		while (q.Row())
			pQuery->arrIds.push_back((uint32_t)q.Int(0));
		return;
	}
	Walk(pQuery, pQuery->nParent);
}

static ItemQuery* NewQuery(void* hConnection, uint32_t nReposId)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return nullptr;
	return new ItemQuery{ pConn, nReposId, 0, 0, 0, false, false, 0, 0, 0, {}, 0 };
}

// Where an item under nParent belongs: the project and version it is in (0 at the top level).
static bool Place(uint32_t nReposId, uint32_t nParent, uint32_t* pnProject, uint32_t* pnVersion, uint32_t* pnOwner)
{
	*pnProject = *pnVersion = *pnOwner = 0;
	if (nParent == 0)
		return true;
	Q q("SELECT type, project, version, owner FROM project_items WHERE id = ? AND repos = ?");
	q.Bind(nParent).Bind(nReposId);
	if (!q.Row())
		return false;
	*pnProject = q.Int(0) == typeProject ? nParent : (uint32_t)q.Int(1);
	*pnVersion = q.Int(0) == typeVersion ? nParent : (uint32_t)q.Int(2);
	*pnOwner = (uint32_t)q.Int(3);
	return true;
}

// The items below a moved item take their project and version from their new place.
static void Replace(uint32_t nReposId, uint32_t nParent)
{
	std::vector<uint32_t> arrIds;
	Q q("SELECT id FROM project_items WHERE parent = ?");
	q.Bind(nParent);
	while (q.Row())
		arrIds.push_back((uint32_t)q.Int(0));
	uint32_t nProject, nVersion, nOwner;
	Place(nReposId, nParent, &nProject, &nVersion, &nOwner);
	for (uint32_t nId : arrIds)
	{
		Q qSet("UPDATE project_items SET project = ?, version = ? WHERE id = ?");
		qSet.Bind(nProject).Bind(nVersion).Bind(nId).Run();
		Replace(nReposId, nId);
	}
}

static void PostItemEvent(Conn* pConn, int32_t tType, uint32_t nReposId, uint32_t nItemId, uint32_t nOldId, uint32_t nNewId)
{
	SysEvent tEvent;
	tEvent.tType = tType;
	tEvent.strRepos = ReposName(nReposId);
	Q q("SELECT project, version FROM project_items WHERE id = ?");
	q.Bind(nItemId);
	if (q.Row())
	{
		tEvent.nProjectID = (uint32_t)q.Int(0);
		tEvent.nVersionID = (uint32_t)q.Int(1);
	}
	tEvent.nProjectItemID = nItemId;
	tEvent.nOldID = nOldId;
	tEvent.nNewID = nNewId;
	PostEvent(pConn, tEvent);
}

extern "C" void* PCM_CreateChildStreamTypesHandle(void* hConnection, uint32_t nReposId, uint32_t nParentId, uint32_t nOptions, uint32_t nRecursiveOptions)
{
	ItemQuery* pQuery = NewQuery(hConnection, nReposId);
	if (pQuery != nullptr)
	{
		pQuery->nParent = nParentId;
		pQuery->nOptions = nOptions;
		pQuery->nRecurse = nRecursiveOptions;
	}
	return pQuery;
}

extern "C" void* PCM_CreateChangesetStreamTypesHandle(void* hConnection, uint32_t nReposId, uint32_t nChangeRef)
{
	ItemQuery* pQuery = NewQuery(hConnection, nReposId);
	if (pQuery != nullptr)
	{
		pQuery->bChangeset = true;
		pQuery->nChangeRef = nChangeRef;
	}
	return pQuery;
}

extern "C" void* PCM_CreateUpdatedTasksStreamTypesHandle(void* hConnection, uint32_t nReposId, uint32_t nProjectId, TDateTime tLastUpdateTime)
{
	ItemQuery* pQuery = NewQuery(hConnection, nReposId);
	if (pQuery != nullptr)
	{
		pQuery->bUpdated = true;
		pQuery->nProject = nProjectId;
		pQuery->nSince = FromDateTime(tLastUpdateTime);
	}
	return pQuery;
}

extern "C" void* PCM_CopyStreamTypesHandle(void* hQuery)
{
	return hQuery ? new ItemQuery(*(ItemQuery*)hQuery) : nullptr;
}

extern "C" void PCM_DestroyStreamTypesHandle(void* hQuery)
{
	delete (ItemQuery*)hQuery;
}

static TRC NextItem(void* hConnection, void* hQuery, TStreamType* ptItem, bool bFirst)
{
	ItemQuery* pQuery = (ItemQuery*)hQuery;
	if (!Live(Begin(hConnection)) || pQuery == nullptr)
		return pcmFailure;
	if (bFirst)
		List(pQuery);
	while (pQuery->nPos < pQuery->arrIds.size())
	{
		Q q("SELECT " ITEM_COLS " FROM project_items WHERE id = ?");
		q.Bind(pQuery->arrIds[pQuery->nPos++]);
		if (q.Row())
		{
			Fill(q, ptItem);
			return pcmSuccess;
		}
	}
	return pcmNoMore;
}

extern "C" TRC PCM_GetFirstStreamType(void* hConnection, void* hQuery, TStreamType* ptItem)
{
	return NextItem(hConnection, hQuery, ptItem, true);
}

extern "C" TRC PCM_GetNextStreamType(void* hConnection, void* hQuery, TStreamType* ptItem)
{
	return NextItem(hConnection, hQuery, ptItem, false);
}

extern "C" TRC PCM_GetStreamTypeCount(void* hConnection, void* hQuery, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)) || hQuery == nullptr)
		return pcmFailure;
	ItemQuery tCopy = *(ItemQuery*)hQuery;
	List(&tCopy);
	*pnCount = (uint32_t)tCopy.arrIds.size();
	return pcmSuccess;
}

extern "C" TRC PCM_GetStreamTypeByID(void* hConnection, uint32_t nReposId, uint32_t nItemId, TStreamType* ptItem)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("SELECT " ITEM_COLS " FROM project_items WHERE id = ? AND repos = ?");
	q.Bind(nItemId).Bind(nReposId);
	if (!q.Row())
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(nItemId));
	Fill(q, ptItem);
	return pcmSuccess;
}

extern "C" uint32_t PCM_GetStreamTypeIDFromStreamID(void* hConnection, uint32_t nReposId, uint32_t nStreamId)
{
	if (!Live(Begin(hConnection)))
		return 0;
	Q q("SELECT id FROM project_items WHERE repos = ? AND stream = ? ORDER BY id LIMIT 1");
	q.Bind(nReposId).Bind(nStreamId);
	return q.Row() ? (uint32_t)q.Int(0) : 0;
}

extern "C" TRC PCM_CreateStreamType(void* hConnection, void* hQuery, TStreamType* ptItem)
{
	Conn* pConn = Begin(hConnection);
	ItemQuery* pQuery = (ItemQuery*)hQuery;
	if (!Live(pConn) || pQuery == nullptr)
		return pcmFailure;
	uint32_t nProject, nVersion, nOwner;
	if (!Place(pQuery->nRepos, ptItem->nParentId, &nProject, &nVersion, &nOwner))
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(ptItem->nParentId) + " to add to");
	if (!ptItem->bInheritOwnerFromParent)
		nOwner = ptItem->nOwnerId;
	Q q("INSERT INTO project_items(repos, parent, project, version, type, state, name, description, inherit_owner, owner,"
		" create_stream, stream_parent, units, priority, active, url, updated) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)");
	q.Bind(pQuery->nRepos).Bind(ptItem->nParentId).Bind(nProject).Bind(nVersion).Bind(ptItem->tType).Bind(stateOpen)
		.Bind(ptItem->pszName ? ptItem->pszName : "").Bind(ptItem->pszDescription ? ptItem->pszDescription : "")
		.Bind(ptItem->bInheritOwnerFromParent).Bind(nOwner).Bind(ptItem->bCreateNewStream).Bind(ptItem->nStreamParentId)
		.Bind(ptItem->nUnits).Bind(ptItem->nPriority).Bind(ptItem->bIsActive).Bind(ptItem->strUrl ? ptItem->strUrl : "")
		.Bind(NowUnix());
	if (!q.Run())
		return pcmFailure;
	ptItem->nId = (uint32_t)Q::LastId();
	ptItem->nProjectId = nProject;
	ptItem->nVersionId = nVersion;
	ptItem->nOwnerId = nOwner;
	ptItem->tState = stateOpen;
	PostItemEvent(pConn, eventProjectItemCreated, pQuery->nRepos, ptItem->nId, 0, 0);
	return pcmSuccess;
}

// Stores the item's fields; a new owner is an assignment, a new state a change of state.
extern "C" TRC PCM_UpdateStreamType(void* hConnection, uint32_t nReposId, TStreamType* ptItem)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qOld("SELECT owner, state FROM project_items WHERE id = ? AND repos = ?");
	qOld.Bind(ptItem->nId).Bind(nReposId);
	if (!qOld.Row())
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(ptItem->nId));
	uint32_t nOldOwner = (uint32_t)qOld.Int(0), nOldState = (uint32_t)qOld.Int(1);
	bool bAssigned = nOldOwner != ptItem->nOwnerId, bState = nOldState != (uint32_t)ptItem->tState;
	Q q("UPDATE project_items SET name = ?, description = ?, inherit_owner = ?, owner = ?, state = ?, units = ?, priority = ?,"
		" active = ?, url = ?, updated = ? WHERE id = ?");
	q.Bind(ptItem->pszName ? ptItem->pszName : "").Bind(ptItem->pszDescription ? ptItem->pszDescription : "")
		.Bind(ptItem->bInheritOwnerFromParent).Bind(ptItem->nOwnerId).Bind(ptItem->tState).Bind(ptItem->nUnits)
		.Bind(ptItem->nPriority).Bind(ptItem->bIsActive).Bind(ptItem->strUrl ? ptItem->strUrl : "").Bind(NowUnix())
		.Bind(ptItem->nId);
	if (!q.Run())
		return pcmFailure;
	if (bAssigned)
		PostItemEvent(pConn, eventProjectItemAssigned, nReposId, ptItem->nId, nOldOwner, ptItem->nOwnerId);
	if (bState)
		PostItemEvent(pConn, eventProjectItemChangedState, nReposId, ptItem->nId, nOldState, ptItem->tState);
	if (!bAssigned && !bState)
		PostItemEvent(pConn, eventProjectItemUpdated, nReposId, ptItem->nId, 0, 0);
	return pcmSuccess;
}

extern "C" TRC PCM_MoveStreamType(void* hConnection, uint32_t nReposId, TStreamType* ptChild, TStreamType* ptParent)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	uint32_t nProject, nVersion, nOwner;
	if (!Place(nReposId, ptParent->nId, &nProject, &nVersion, &nOwner))
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(ptParent->nId) + " to move to");
	Q qOld("SELECT parent FROM project_items WHERE id = ? AND repos = ?");
	qOld.Bind(ptChild->nId).Bind(nReposId);
	if (!qOld.Row())
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(ptChild->nId));
	Q q("UPDATE project_items SET parent = ?, project = ?, version = ?, updated = ? WHERE id = ?");
	if (!q.Bind(ptParent->nId).Bind(nProject).Bind(nVersion).Bind(NowUnix()).Bind(ptChild->nId).Run())
		return pcmFailure;
	Replace(nReposId, ptChild->nId);
	ptChild->nParentId = ptParent->nId;
	ptChild->nProjectId = nProject;
	ptChild->nVersionId = nVersion;
	PostItemEvent(pConn, eventProjectItemMoved, nReposId, ptChild->nId, (uint32_t)qOld.Int(0), ptParent->nId);
	return pcmSuccess;
}

// The item's stream, made as PCM_CreateStream makes one: under the stream the item was given, else
// under the stream of its nearest item above that has one.
extern "C" TRC PCM_CreateStreamTypeStream(void* hConnection, uint32_t nReposId, TStreamType* ptItem)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("SELECT name, description, stream_parent, parent FROM project_items WHERE id = ? AND repos = ?");
	q.Bind(ptItem->nId).Bind(nReposId);
	if (!q.Row())
		return Refuse(pConn, pcmFailure, "No project item " + std::to_string(ptItem->nId));
	uint32_t nParentStream = (uint32_t)q.Int(2), nAbove = (uint32_t)q.Int(3);
	while (nParentStream == 0 && nAbove != 0)
	{
		Q qAbove("SELECT stream, parent FROM project_items WHERE id = ?");
		qAbove.Bind(nAbove);
		if (!qAbove.Row())
			break;
		nParentStream = (uint32_t)qAbove.Int(0);
		nAbove = (uint32_t)qAbove.Int(1);
	}
	uint32_t nStreamId = 0;
	TRC tRet = CreateStream(pConn, nReposId, nParentStream, q.Text(0), q.Text(1), 0, 0, &nStreamId);
	if (tRet != pcmSuccess)
		return tRet;
	Q qSet("UPDATE project_items SET stream = ?, updated = ? WHERE id = ?");
	qSet.Bind(nStreamId).Bind(NowUnix()).Bind(ptItem->nId).Run();
	ptItem->nStreamId = nStreamId;
	return pcmSuccess;
}

// Links a submitted change (by its ref number in the repository) to a task.
extern "C" TRC PCM_AddTaskChangeset(void* hConnection, uint32_t nReposId, uint32_t nTaskId, uint32_t nChangeRef)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qTask("SELECT id FROM project_items WHERE id = ? AND repos = ?");
	qTask.Bind(nTaskId).Bind(nReposId);
	Q qChange("SELECT id FROM changesets WHERE repos_id = ? AND ref_no = ?");
	qChange.Bind(nReposId).Bind(nChangeRef);
	if (!qTask.Row() || !qChange.Row())
		return Refuse(pConn, pcmFailure, "No task " + std::to_string(nTaskId) + " or change " + std::to_string(nChangeRef));
	Q q("INSERT OR IGNORE INTO task_changesets(item, change_ref) VALUES(?, ?)");
	if (!q.Bind(nTaskId).Bind(nChangeRef).Run())
		return pcmFailure;
	PostItemEvent(pConn, eventProjectItemUpdated, nReposId, nTaskId, 0, 0);
	return pcmSuccess;
}

// Completes a feature: the head files of its stream that its parent stream lacks or holds otherwise
// go into the parent stream as one submitted change, and the feature's item is completed.
extern "C" TRC PCM_StreamClobber(void* hConnection, uint32_t nReposId, const char* strDescription, uint32_t nSrcStreamId,
	const char* strSrcStreamPath, const char* strSrcChangeId, uint32_t nDstStreamId, const char* strDstStreamPath, BOOL32 bForce,
	uint32_t nTaskId)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q qStreams("SELECT COUNT(*) FROM streams WHERE repos_id = ? AND id IN (?, ?)");
	qStreams.Bind(nReposId).Bind(nSrcStreamId).Bind(nDstStreamId);
	if (!qStreams.Row() || qStreams.Int(0) != 2)
		return Refuse(pConn, pcmFailure, "No stream " + std::to_string(nSrcStreamId) + " or " + std::to_string(nDstStreamId));
	std::vector<StreamRev> arrDst = FilesAtRef(nDstStreamId, 0);
	std::vector<ChangeFile> arrFiles;
	for (const StreamRev& tSrc : FilesAtRef(nSrcStreamId, 0))
	{
		int32_t tType = 0;
		for (const StreamRev& tDst : arrDst)
			if (tDst.strPath == tSrc.strPath)
				tType = tDst.strContent == tSrc.strContent ? -1 : 1;
		if (tType >= 0)
			arrFiles.push_back(ChangeFile{ tType, tSrc.strPath, "", tSrc.strContent });
	}
	if (!arrFiles.empty())
		RecordChangeset(pConn, nDstStreamId, strDescription ? strDescription : "", pConn->strUser, NowUnix(), arrFiles);
	Q qDone("UPDATE project_items SET state = ?, updated = ? WHERE id = ? AND repos = ? AND state <> ?");
	qDone.Bind(stateCompleted).Bind(NowUnix()).Bind(nTaskId).Bind(nReposId).Bind(stateCompleted).Run();
	if (Q::Changes() > 0)
		PostItemEvent(pConn, eventProjectItemChangedState, nReposId, nTaskId, stateOpen, stateCompleted);
	return pcmSuccess;
}
