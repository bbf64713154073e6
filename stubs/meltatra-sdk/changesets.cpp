// Stand-in for the product's native SDK and its server; it is not the product. Changesets and
// their items, submit, update to latest, synchronise and check consistency. No tables of its own:
// submitted changes are the changesets and change_items of streams.cpp; a workspace's local
// changeset is its ws_items with a pending change (workspaces.cpp), one default changeset per
// workspace; its integration changes are the base stream's changesets after the stream's
// last_parent_ref.
#include "streams.h"
#include <filesystem>

namespace fs = std::filesystem;

enum { pcmWSLocalChanges = 0, pcmWSIntegChanges = 1 };
enum { qryStream, qryName, qryId, qryLocal, qryInteg };

static const char* LOCAL_CHANGE = "default";

struct TChangeItem
{
	uint32_t nChangeID;
	char* strChangeID;
	uint32_t nItem;
	int32_t nType;
	uint32_t tFolderID;
	uint32_t tFileID;
	char* strPath;
	char* strRenamePath;
	uint32_t nServerBaseRevision;
	uint32_t nServerNewRevision;
	uint32_t nLocalBaseRevision;
	uint32_t nLocalNewRevision;
	TDateTime oTimestamp;
	char* strMIMEType;
	BOOL32 bReinstate;
	BOOL32 bMerge;
	uint32_t dwLockFlags;
	BOOL32 bFileType;
};

// A changesets or change query: what it asks for; the rows are read again by each GetFirst.
struct Query
{
	int nKind;
	uint32_t nReposId = 0, nStreamId = 0;
	int64_t nId = 0;
	std::string strName;
	Ws tWs = { nullptr, 0 };
	std::vector<int64_t> arrRows;
	size_t nPos = 0;
};

static void LoadChangesets(Query* pQuery)
{
	pQuery->arrRows.clear();
	pQuery->nPos = 0;
	WsInfo t;
	if (pQuery->nKind == qryLocal)
	{
		if (LoadWs(&pQuery->tWs, t))
			pQuery->arrRows.push_back(t.nId);
		return;
	}
	if (pQuery->nKind == qryInteg && !LoadWs(&pQuery->tWs, t))
		return;
	Q q(pQuery->nKind == qryStream ? "SELECT id FROM changesets WHERE stream_id = ? ORDER BY ref_no"
		: pQuery->nKind == qryName ? "SELECT id FROM changesets WHERE repos_id = ? AND name = ?"
		: pQuery->nKind == qryId ? "SELECT id FROM changesets WHERE repos_id = ? AND id = ?"
		: "SELECT c.id FROM changesets c JOIN streams s ON c.stream_id = s.base_stream_id WHERE s.id = ? AND c.ref_no > s.last_parent_ref ORDER BY c.ref_no");
	if (pQuery->nKind == qryStream)
		q.Bind(pQuery->nStreamId);
	else if (pQuery->nKind == qryName)
		q.Bind(pQuery->nReposId).Bind(pQuery->strName);
	else if (pQuery->nKind == qryId)
		q.Bind(pQuery->nReposId).Bind(pQuery->nId);
	else
		q.Bind(t.nStreamId);
	while (q.Row())
		pQuery->arrRows.push_back(q.Int(0));
}

static void FillLocal(Conn* pConn, uint32_t nWsId, TChangeset* ptChange)
{
	Q q("SELECT w.stream_id, COUNT(i.id), SUM(i.base_rev < COALESCE(f.head_rev, 0) AND i.pending IN (1, 3)) FROM workspaces w"
		" LEFT JOIN ws_items i ON i.ws_id = w.id AND i.pending >= 0 LEFT JOIN files f ON f.id = i.file_id WHERE w.id = ?");
	q.Bind(nWsId);
	q.Row();
	*ptChange = TChangeset();
	ptChange->nId = nWsId;
	ptChange->strId = Dup(LOCAL_CHANGE);
	ptChange->nStreamId = (uint32_t)q.Int(0);
	ptChange->nMappingId = 1;
	ptChange->oTimestamp = ToDateTime(NowUnix());
	ptChange->strDescription = Dup("");
	ptChange->strBriefDescription = Dup("");
	ptChange->strClientName = Dup(ClientName());
	ptChange->nItemCount = (uint32_t)q.Int(1);
	ptChange->bPending = 1;
	ptChange->bHasConflicts = q.Int(2) > 0;
	ptChange->bIsOurChange = 1;
	ptChange->bIsDefault = 1;
}

void FillSubmitted(Conn* pConn, int64_t nId, TChangeset* ptChange)
{
	Q q("SELECT id, name, ref_no, stream_id, mapping_id, time, description, client, user, (SELECT COUNT(*) FROM change_items WHERE change_id = c.id)"
		" FROM changesets c WHERE id = ?");
	q.Bind(nId);
	q.Row();
	std::string strDescription = q.Text(6);
	*ptChange = TChangeset();
	ptChange->nId = (uint32_t)q.Int(0);
	ptChange->strId = q.Dup(1);
	ptChange->nRefNo = (uint32_t)q.Int(2);
	ptChange->nServerRefNo = (uint32_t)q.Int(2);
	ptChange->nStreamId = (uint32_t)q.Int(3);
	ptChange->nMappingId = (uint32_t)q.Int(4);
	ptChange->oTimestamp = ToDateTime(q.Int(5));
	ptChange->strDescription = Dup(strDescription);
	ptChange->strBriefDescription = Dup(strDescription.substr(0, strDescription.find('\n')));
	ptChange->strClientName = q.Dup(7);
	ptChange->nItemCount = (uint32_t)q.Int(9);
	ptChange->bIsOurChange = pConn != nullptr && q.Text(8) == pConn->strUser;
}

static TRC NextChangeset(void* hConnection, void* hQuery, TChangeset* ptChange, bool bFirst)
{
	Conn* pConn = Begin(hConnection);
	Query* pQuery = (Query*)hQuery;
	if (!Live(pConn) || pQuery == nullptr)
		return pcmFailure;
	if (bFirst)
		LoadChangesets(pQuery);
	Begin(pConn);
	if (pQuery->nPos >= pQuery->arrRows.size())
		return pcmNoMore;
	int64_t nId = pQuery->arrRows[pQuery->nPos++];
	if (pQuery->nKind == qryLocal)
		FillLocal(pConn, (uint32_t)nId, ptChange);
	else
		FillSubmitted(pConn, nId, ptChange);
	return pcmSuccess;
}

static Query* NewQuery(void* hConnection, int nKind)
{
	Query* pQuery = new Query();
	pQuery->nKind = nKind;
	Begin(hConnection);
	return pQuery;
}

extern "C" void* PCM_CreateChangesetsQueryHandle(void* hConnection, uint32_t nReposId, uint32_t nStreamId)
{
	Query* pQuery = NewQuery(hConnection, qryStream);
	pQuery->nReposId = nReposId;
	pQuery->nStreamId = nStreamId;
	return pQuery;
}

extern "C" void* PCM_CreateChangesetQueryHandleForName(void* hConnection, uint32_t nReposId, const char* strChangeName)
{
	Query* pQuery = NewQuery(hConnection, qryName);
	pQuery->nReposId = nReposId;
	pQuery->strName = strChangeName ? strChangeName : "";
	return pQuery;
}

extern "C" void* PCM_CreateChangesetQueryHandleForId(void* hConnection, uint32_t nReposId, uint32_t nChangeId)
{
	Query* pQuery = NewQuery(hConnection, qryId);
	pQuery->nReposId = nReposId;
	pQuery->nId = nChangeId;
	return pQuery;
}

extern "C" void* PCM_CreateWSChangesetsQueryHandle(void* hConnection, void* hWorkspace, int32_t tType)
{
	Query* pQuery = NewQuery(hConnection, tType == pcmWSIntegChanges ? qryInteg : qryLocal);
	pQuery->tWs = *(Ws*)hWorkspace;
	return pQuery;
}

extern "C" void PCM_DestroyChangesetsQueryHandle(void* hQuery)
{
	delete (Query*)hQuery;
}

extern "C" void* PCM_CopyChangesetsQueryHandle(void* hQuery)
{
	return hQuery ? new Query(*(Query*)hQuery) : nullptr;
}

extern "C" TRC PCM_GetFirstChangeset(void* hConnection, void* hQuery, TChangeset* ptChange)
{
	return NextChangeset(hConnection, hQuery, ptChange, true);
}

extern "C" TRC PCM_GetNextChangeset(void* hConnection, void* hQuery, TChangeset* ptChange)
{
	return NextChangeset(hConnection, hQuery, ptChange, false);
}

extern "C" TRC PCM_GetChangesetCount(void* hConnection, void* hQuery, uint32_t* pnCount)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn) || hQuery == nullptr)
		return pcmFailure;
	Query tQuery = *(Query*)hQuery;
	LoadChangesets(&tQuery);
	*pnCount = (uint32_t)tQuery.arrRows.size();
	return pcmSuccess;
}

// ---- change items

static void LoadItems(Query* pQuery)
{
	pQuery->arrRows.clear();
	pQuery->nPos = 0;
	WsInfo t;
	if (pQuery->nKind != qryName && !LoadWs(&pQuery->tWs, t))
		return;
	Q q(pQuery->nKind == qryName ? "SELECT ci.id FROM change_items ci JOIN changesets c ON c.id = ci.change_id WHERE c.repos_id = ? AND c.name = ? ORDER BY ci.item_no"
		: pQuery->nKind == qryLocal ? "SELECT id FROM ws_items WHERE ws_id = ? AND pending >= 0 ORDER BY id"
		: "SELECT ci.id FROM change_items ci JOIN changesets c ON c.id = ci.change_id JOIN streams s ON c.stream_id = s.base_stream_id"
		  " WHERE s.id = ? AND c.ref_no = ? ORDER BY ci.item_no");
	if (pQuery->nKind == qryName)
		q.Bind(pQuery->nReposId).Bind(pQuery->strName);
	else if (pQuery->nKind == qryLocal)
		q.Bind(t.nId);
	else
		q.Bind(t.nStreamId).Bind(pQuery->nId);
	while (q.Row())
		pQuery->arrRows.push_back(q.Int(0));
}

static void FillLocalItem(const WsInfo& t, int64_t nId, TChangeItem* ptItem)
{
	Q q("SELECT id, pending, file_id, path, old_path, base_rev, is_folder FROM ws_items WHERE id = ?");
	q.Bind(nId);
	q.Row();
	*ptItem = TChangeItem();
	ptItem->nChangeID = t.nId;
	ptItem->strChangeID = Dup(LOCAL_CHANGE);
	ptItem->nItem = (uint32_t)q.Int(0);
	ptItem->nType = (int32_t)q.Int(1);
	ptItem->tFileID = (uint32_t)q.Int(2);
	ptItem->strPath = q.Dup(3);
	ptItem->strRenamePath = q.Dup(4);
	ptItem->nServerBaseRevision = (uint32_t)q.Int(5);
	ptItem->nLocalBaseRevision = (uint32_t)q.Int(5);
	ptItem->nLocalNewRevision = (ptItem->nType == 0 || ptItem->nType == 1) ? (uint32_t)q.Int(5) + 1 : 0;
	ptItem->oTimestamp = ToDateTime(NowUnix());
	ptItem->strMIMEType = Dup(q.Int(6) == 0 ? FileTypeFor(t.nReposId, q.Text(3)) : "");
	ptItem->bFileType = q.Int(6) == 0;
}

static void FillSubmittedItem(int64_t nId, TChangeItem* ptItem)
{
	Q q("SELECT ci.change_id, c.name, ci.item_no, ci.type, ci.folder_id, ci.file_id, ci.path, ci.rename_path, ci.base_rev, ci.new_rev, c.time,"
		" ci.file_type FROM change_items ci JOIN changesets c ON c.id = ci.change_id WHERE ci.id = ?");
	q.Bind(nId);
	q.Row();
	*ptItem = TChangeItem();
	ptItem->nChangeID = (uint32_t)q.Int(0);
	ptItem->strChangeID = q.Dup(1);
	ptItem->nItem = (uint32_t)q.Int(2);
	ptItem->nType = (int32_t)q.Int(3);
	ptItem->tFolderID = (uint32_t)q.Int(4);
	ptItem->tFileID = (uint32_t)q.Int(5);
	ptItem->strPath = q.Dup(6);
	ptItem->strRenamePath = q.Dup(7);
	ptItem->nServerBaseRevision = ptItem->nLocalBaseRevision = (uint32_t)q.Int(8);
	ptItem->nServerNewRevision = ptItem->nLocalNewRevision = (uint32_t)q.Int(9);
	ptItem->oTimestamp = ToDateTime(q.Int(10));
	ptItem->strMIMEType = q.Dup(11);
	ptItem->bFileType = ptItem->nType != 2 && ptItem->nType != 4;
}

static TRC NextChangeItem(void* hConnection, void* hQuery, TChangeItem* ptItem, bool bFirst)
{
	Conn* pConn = Begin(hConnection);
	Query* pQuery = (Query*)hQuery;
	if (!Live(pConn) || pQuery == nullptr)
		return pcmFailure;
	if (bFirst)
		LoadItems(pQuery);
	Begin(pConn);
	if (pQuery->nPos >= pQuery->arrRows.size())
		return pcmNoMore;
	int64_t nId = pQuery->arrRows[pQuery->nPos++];
	WsInfo t;
	if (pQuery->nKind == qryLocal && LoadWs(&pQuery->tWs, t))
		FillLocalItem(t, nId, ptItem);
	else
		FillSubmittedItem(nId, ptItem);
	Begin(pConn);
	return pcmSuccess;
}

extern "C" void* PCM_CreateChangeQueryHandle(void* hConnection, uint32_t nReposId, const char* strChangeId)
{
	Query* pQuery = NewQuery(hConnection, qryName);
	pQuery->nReposId = nReposId;
	pQuery->strName = strChangeId ? strChangeId : "";
	return pQuery;
}

extern "C" void* PCM_CreateWSChangeQueryHandle(void* hConnection, void* hWorkspace, int32_t tType, uint32_t nID)
{
	Query* pQuery = NewQuery(hConnection, tType == pcmWSIntegChanges ? qryInteg : qryLocal);
	pQuery->tWs = *(Ws*)hWorkspace;
	pQuery->nId = nID;
	return pQuery;
}

extern "C" void PCM_DestroyChangeQueryHandle(void* hQuery)
{
	delete (Query*)hQuery;
}

extern "C" void* PCM_CopyChangeQueryHandle(void* hQuery)
{
	return hQuery ? new Query(*(Query*)hQuery) : nullptr;
}

extern "C" TRC PCM_GetFirstChangeItem(void* hConnection, void* hQuery, TChangeItem* ptItem)
{
	return NextChangeItem(hConnection, hQuery, ptItem, true);
}

extern "C" TRC PCM_GetNextChangeItem(void* hConnection, void* hQuery, TChangeItem* ptItem)
{
	return NextChangeItem(hConnection, hQuery, ptItem, false);
}

extern "C" TRC PCM_GetChangeItemCount(void* hConnection, void* hQuery, uint32_t* pnCount)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn) || hQuery == nullptr)
		return pcmFailure;
	Query tQuery = *(Query*)hQuery;
	LoadItems(&tQuery);
	*pnCount = (uint32_t)tQuery.arrRows.size();
	return pcmSuccess;
}

// ---- submit, update, synchronise, check consistency

static TRC Submit(void* hWorkspace, const char* strDescription, const std::string& strUser, int64_t nTime)
{
	Ws* pWs = (Ws*)hWorkspace;
	WsInfo t;
	if (!LoadWs(pWs, t) || !Live(pWs->pConn))
		return pcmFailure;
	return SubmitWorkspace(pWs->pConn, t.nId, strDescription ? strDescription : "", strUser, nTime, {});
}

extern "C" TRC PCM_SubmitChanges(void* hWorkspace, const char* strChangeID, const char* strDescription)
{
	return Submit(hWorkspace, strDescription, hWorkspace ? ((Ws*)hWorkspace)->pConn->strUser : "", NowUnix());
}

extern "C" TRC PCM_SubmitImportChanges(void* hWorkspace, const char* strChangeID, const char* strDescription, const char* strUser, TDateTime tDateTime)
{
	return Submit(hWorkspace, strDescription, strUser ? strUser : "", FromDateTime(tDateTime));
}

static TRC Sync(void* hWorkspace, const char* strChangeID)
{
	Ws* pWs = (Ws*)hWorkspace;
	WsInfo t;
	if (!LoadWs(pWs, t) || !Live(pWs->pConn))
		return pcmFailure;
	int64_t nRef = 0;
	if (strChangeID != nullptr)
	{
		Q q("SELECT ref_no FROM changesets WHERE stream_id = ? AND name = ?");
		q.Bind(t.nStreamId).Bind(strChangeID);
		if (!q.Row())
			return Refuse(pWs->pConn, pcmFailure, std::string("The workspace's stream has no change ") + strChangeID);
		nRef = q.Int(0);
	}
	TRC tRet = SyncWorkspace(t, nRef);
	if (tRet == pcmHasConflicts)
		Message(pWs->pConn, pcmMsgWarning, "Files with local changes changed in the stream; they were left alone");
	return tRet;
}

extern "C" TRC PCM_WSUpdateToLatest(void* hWorkspace)
{
	return Sync(hWorkspace, nullptr);
}

extern "C" TRC PCM_WSSynchronise(void* hWorkspace, const char* strChangeID)
{
	return Sync(hWorkspace, strChangeID ? strChangeID : "");
}

extern "C" TRC PCM_CheckConsistency(void* ptWSTxn)
{
	WsTxn* pTxn = (WsTxn*)ptWSTxn;
	WsInfo t;
	if (pTxn == nullptr || !LoadWs(&pTxn->tWs, t))
		return pcmFailure;
	Conn* pConn = pTxn->tWs.pConn;
	int nDiffers = 0;
	Q q("SELECT path, file_id, base_rev, pending FROM ws_items WHERE ws_id = ? AND is_folder = 0");
	q.Bind(t.nId);
	while (q.Row())
	{
		std::string strDisk;
		bool bOnDisk = ReadDisk(DiskPath(t, q.Text(0)), strDisk);
		if (!bOnDisk && q.Int(3) != 3)
			++nDiffers, Message(pConn, pcmMsgWarning, q.Text(0) + " is missing on disk");
		else if (bOnDisk && q.Int(3) == -1 && strDisk != RevContent(q.Int(1), q.Int(2)))
			++nDiffers, Message(pConn, pcmMsgWarning, q.Text(0) + " was changed on disk without a checkout");
	}
	std::error_code ec;
	for (fs::recursive_directory_iterator it(t.strRoot, ec), itEnd; !ec && it != itEnd; it.increment(ec))
	{
		std::string strPath;
		if (!it->is_regular_file() || !StreamPath(t, it->path().string(), strPath))
			continue;
		Q qHeld("SELECT 1 FROM ws_items WHERE ws_id = ? AND path = ?");
		qHeld.Bind(t.nId).Bind(strPath);
		if (!qHeld.Row())
			++nDiffers, Message(pConn, pcmMsgWarning, strPath + " is on disk but not controlled");
	}
	return nDiffers == 0 ? pcmSuccess : pcmFailure;
}
