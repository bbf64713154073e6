// Stand-in for the product's native SDK and its server; it is not the product. Streams and what
// they hold. Tables:
//   streams(id, repos_id, parent_id, name, description, path, base_stream_id, last_parent_ref):
//     path is "parent/child"; base_stream_id the stream it was made from (else the parent),
//     last_parent_ref the base stream's change it holds.
//   folders(id, stream_id, path, deleted) and files(id, stream_id, path, head_rev, deleted): what
//     a stream holds, by stream path ("" is the root folder).
//   changesets(id, repos_id, stream_id, ref_no, name, description, user, client, time, mapping_id):
//     submitted changes; ref_no counts per stream, name is "streampath@ref_no", mapping_id 0 marks
//     the stream's creation change.
//   change_items(id, change_id, item_no, type, path, rename_path, file_id, folder_id, base_rev,
//     new_rev, file_type): type is SDK.TPCMChangeItemType.
//   revisions(id, file_id, revision, change_id, path, content, file_type, time, client, item_type):
//     one row per file per change (a delete too, without content).
#include "streams.h"

static Schema s_oStreamsSchema(
	"CREATE TABLE IF NOT EXISTS streams(id INTEGER PRIMARY KEY, repos_id INTEGER, parent_id INTEGER DEFAULT 0, name TEXT,"
	" description TEXT DEFAULT '', path TEXT, base_stream_id INTEGER DEFAULT 0, last_parent_ref INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS folders(id INTEGER PRIMARY KEY, stream_id INTEGER, path TEXT, deleted INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS files(id INTEGER PRIMARY KEY, stream_id INTEGER, path TEXT, head_rev INTEGER DEFAULT 0,"
	" deleted INTEGER DEFAULT 0);"
	"CREATE TABLE IF NOT EXISTS changesets(id INTEGER PRIMARY KEY, repos_id INTEGER, stream_id INTEGER, ref_no INTEGER,"
	" name TEXT, description TEXT, user TEXT, client TEXT, time INTEGER, mapping_id INTEGER DEFAULT 1);"
	"CREATE TABLE IF NOT EXISTS change_items(id INTEGER PRIMARY KEY, change_id INTEGER, item_no INTEGER, type INTEGER,"
	" path TEXT, rename_path TEXT DEFAULT '', file_id INTEGER DEFAULT 0, folder_id INTEGER DEFAULT 0, base_rev INTEGER DEFAULT 0,"
	" new_rev INTEGER DEFAULT 0, file_type TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS revisions(id INTEGER PRIMARY KEY, file_id INTEGER, revision INTEGER, change_id INTEGER,"
	" path TEXT, content BLOB, file_type TEXT DEFAULT '', time INTEGER, client TEXT, item_type INTEGER);");

static std::string Parent(const std::string& strPath)
{
	size_t nSlash = strPath.rfind('/');
	return nSlash == std::string::npos ? std::string() : strPath.substr(0, nSlash);
}

// The folder's row, made (with its parents) when the stream does not hold it yet.
static int64_t EnsureFolder(uint32_t nStreamId, const std::string& strPath)
{
	Q q("SELECT id, deleted FROM folders WHERE stream_id = ? AND path = ?");
	q.Bind(nStreamId).Bind(strPath);
	if (q.Row())
	{
		if (q.Int(1) != 0)
			Q("UPDATE folders SET deleted = 0 WHERE id = ?").Bind(q.Int(0)).Run();
		return q.Int(0);
	}
	if (!strPath.empty())
		EnsureFolder(nStreamId, Parent(strPath));
	Q("INSERT INTO folders(stream_id, path) VALUES(?, ?)").Bind(nStreamId).Bind(strPath).Run();
	return Q::LastId();
}

std::vector<StreamRev> FilesAtRef(uint32_t nStreamId, int64_t nRef)
{
	std::vector<StreamRev> arrRevs;
	Q q("SELECT r.file_id, r.revision, r.path, r.content FROM revisions r JOIN files f ON f.id = r.file_id"
		" WHERE f.stream_id = ?1 AND r.item_type <> 3 AND r.id = (SELECT r2.id FROM revisions r2 JOIN changesets c2 ON c2.id = r2.change_id"
		" WHERE r2.file_id = r.file_id AND (?2 = 0 OR c2.ref_no <= ?2) ORDER BY r2.revision DESC LIMIT 1) ORDER BY r.path");
	q.Bind(nStreamId).Bind(nRef);
	while (q.Row())
		arrRevs.push_back(StreamRev{ q.Int(0), (uint32_t)q.Int(1), q.Text(2), q.Blob(3) });
	return arrRevs;
}

std::string RevContent(int64_t nFileId, int64_t nRev)
{
	Q q("SELECT content FROM revisions WHERE file_id = ? AND revision = ?");
	q.Bind(nFileId).Bind(nRev);
	return q.Row() ? q.Blob(0) : std::string();
}

int64_t RecordChangeset(Conn* pConn, uint32_t nStreamId, const std::string& strDescription, const std::string& strUser, int64_t nTime,
	const std::vector<ChangeFile>& arrFiles, bool bCreation)
{
	Q qStream("SELECT s.repos_id, s.path, (SELECT COALESCE(MAX(ref_no), 0) + 1 FROM changesets WHERE stream_id = s.id) FROM streams s WHERE s.id = ?");
	qStream.Bind(nStreamId);
	if (!qStream.Row())
		return 0;
	std::string strName = qStream.Text(1) + "@" + std::to_string(qStream.Int(2));
	std::string strClient = ClientName();
	Q qChange("INSERT INTO changesets(repos_id, stream_id, ref_no, name, description, user, client, time, mapping_id) VALUES(?,?,?,?,?,?,?,?,?)");
	qChange.Bind(qStream.Int(0)).Bind(nStreamId).Bind(qStream.Int(2)).Bind(strName).Bind(strDescription).Bind(strUser)
		.Bind(strClient).Bind(nTime).Bind(bCreation ? 0 : 1).Run();
	int64_t nChange = Q::LastId();
	int64_t nItem = 0;
	for (const ChangeFile& tFile : arrFiles)
	{
		int64_t nFileId = 0, nFolderId = 0, nBase = 0, nNew = 0;
		std::string strType;
		if (tFile.tType == 2)
			nFolderId = EnsureFolder(nStreamId, tFile.strPath);
		else if (tFile.tType == 4)
		{
			Q qDel("UPDATE folders SET deleted = 1 WHERE stream_id = ? AND (path = ? OR path LIKE ? || '/%')");
			qDel.Bind(nStreamId).Bind(tFile.strPath).Bind(tFile.strPath).Run();
		}
		else
		{
			nFolderId = EnsureFolder(nStreamId, Parent(tFile.strPath));
			Q qFile("SELECT id, head_rev FROM files WHERE stream_id = ? AND path = ? ORDER BY deleted LIMIT 1");
			qFile.Bind(nStreamId).Bind(tFile.strOldPath.empty() ? tFile.strPath : tFile.strOldPath);
			if (qFile.Row())
			{
				nFileId = qFile.Int(0);
				nBase = qFile.Int(1);
			}
			else
			{
				Q("INSERT INTO files(stream_id, path) VALUES(?, ?)").Bind(nStreamId).Bind(tFile.strPath).Run();
				nFileId = Q::LastId();
			}
			nNew = nBase + 1;
			Q qUpd("UPDATE files SET path = ?, head_rev = ?, deleted = ? WHERE id = ?");
			qUpd.Bind(tFile.strPath).Bind(nNew).Bind(tFile.tType == 3 ? 1 : 0).Bind(nFileId).Run();
			strType = FileTypeFor((uint32_t)qStream.Int(0), tFile.strPath);
			Q qRev("INSERT INTO revisions(file_id, revision, change_id, path, content, file_type, time, client, item_type) VALUES(?,?,?,?,?,?,?,?,?)");
			qRev.Bind(nFileId).Bind(nNew).Bind(nChange).Bind(tFile.strPath).BindBlob(tFile.strContent.data(), (int)tFile.strContent.size())
				.Bind(strType).Bind(nTime).Bind(strClient).Bind(tFile.tType).Run();
			if (tFile.tType == 3)
				nNew = 0;
		}
		Q qItem("INSERT INTO change_items(change_id, item_no, type, path, rename_path, file_id, folder_id, base_rev, new_rev, file_type)"
			" VALUES(?,?,?,?,?,?,?,?,?,?)");
		qItem.Bind(nChange).Bind(++nItem).Bind(tFile.tType).Bind(tFile.strPath).Bind(tFile.strOldPath).Bind(nFileId).Bind(nFolderId)
			.Bind(nBase).Bind(nNew).Bind(strType).Run();
	}
	if (!bCreation)
	{
		SysEvent tEvent;
		tEvent.tType = eventChangeSubmitted;
		tEvent.strRepos = ReposName((uint32_t)qStream.Int(0));
		tEvent.strStream = qStream.Text(1);
		tEvent.strChangeID = strName;
		tEvent.strDescription = strDescription;
		PostEvent(pConn, tEvent);
	}
	return nChange;
}

TRC CreateStream(Conn* pConn, uint32_t nReposId, uint32_t nParentId, const std::string& strName, const std::string& strDescription,
	uint32_t nBaseStreamId, uint32_t nBaseChangeRef, uint32_t* pnStreamId)
{
	if (strName.empty() || strName.find('/') != std::string::npos)
		return Refuse(pConn, pcmInvalidPath, "A stream needs a name without '/'");
	if (ReposName(nReposId).empty())
		return Refuse(pConn, pcmFailure, "No repository " + std::to_string(nReposId));
	std::string strPath = strName;
	if (nParentId != 0)
	{
		Q qParent("SELECT path FROM streams WHERE id = ? AND repos_id = ?");
		qParent.Bind(nParentId).Bind(nReposId);
		if (!qParent.Row())
			return Refuse(pConn, pcmFailure, "No parent stream " + std::to_string(nParentId));
		strPath = qParent.Text(0) + "/" + strName;
	}
	Q qFind("SELECT id FROM streams WHERE repos_id = ? AND path = ?");
	qFind.Bind(nReposId).Bind(strPath);
	if (qFind.Row())
		return Refuse(pConn, pcmFailure, "Stream " + strPath + " already exists");
	uint32_t nBase = nBaseStreamId != 0 ? nBaseStreamId : nParentId;
	int64_t nRef = nBaseChangeRef;
	if (nBase != 0 && nRef == 0)
	{
		Q qRef("SELECT COALESCE(MAX(ref_no), 0) FROM changesets WHERE stream_id = ?");
		qRef.Bind(nBase);
		if (qRef.Row())
			nRef = qRef.Int(0);
	}
	Q qNew("INSERT INTO streams(repos_id, parent_id, name, description, path, base_stream_id, last_parent_ref) VALUES(?,?,?,?,?,?,?)");
	if (!qNew.Bind(nReposId).Bind(nParentId).Bind(strName).Bind(strDescription).Bind(strPath).Bind(nBase).Bind(nRef).Run())
		return pcmFailure;
	uint32_t nStreamId = (uint32_t)Q::LastId();
	EnsureFolder(nStreamId, "");
	std::vector<ChangeFile> arrFiles;
	if (nBase != 0)
		for (const StreamRev& tRev : FilesAtRef(nBase, nRef))
			arrFiles.push_back(ChangeFile{ 0, tRev.strPath, "", tRev.strContent });
	RecordChangeset(pConn, nStreamId, strDescription, pConn ? pConn->strUser : "", NowUnix(), arrFiles, true);
	SysEvent tEvent;
	tEvent.tType = eventStreamCreated;
	tEvent.strRepos = ReposName(nReposId);
	tEvent.strStream = strPath;
	PostEvent(pConn, tEvent);
	if (pnStreamId != nullptr)
		*pnStreamId = nStreamId;
	return pcmSuccess;
}

// ---- exports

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

static TRC NextStream(void* hConnection, uint32_t nReposId, intptr_t* pnPos, TStream* ptStream, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT s.id, s.parent_id, s.name, s.description, (SELECT id FROM folders WHERE stream_id = s.id AND path = ''),"
		" s.last_parent_ref, s.path FROM streams s WHERE s.repos_id = ? AND s.id > ? ORDER BY s.id LIMIT 1");
	q.Bind(nReposId).Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (intptr_t)q.Int(0);
	ptStream->nId = (uint32_t)q.Int(0);
	ptStream->nParentId = (uint32_t)q.Int(1);
	ptStream->strName = q.Dup(2);
	ptStream->strDescription = q.Dup(3);
	ptStream->nRootFolderId = (uint32_t)q.Int(4);
	ptStream->bIsFolder = 0;
	ptStream->nLastParentRefNo = (uint32_t)q.Int(5);
	ptStream->nLockUserId = 0;
	ptStream->strStreamPath = q.Dup(6);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstStream(void* hConnection, uint32_t nReposId, intptr_t* pnPos, TStream* ptStream)
{
	return NextStream(hConnection, nReposId, pnPos, ptStream, true);
}

extern "C" TRC PCM_GetNextStream(void* hConnection, uint32_t nReposId, intptr_t* pnPos, TStream* ptStream)
{
	return NextStream(hConnection, nReposId, pnPos, ptStream, false);
}

extern "C" TRC PCM_RefreshStreams(void* hConnection, uint32_t nReposId)
{
	return Live(Begin(hConnection)) ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_CreateStream(void* hConnection, uint32_t nReposId, uint32_t nFolderID, const char* strName, const char* strDescription,
	uint32_t nBaseStreamID, uint32_t nBaseChangeRef)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	return CreateStream(pConn, nReposId, nFolderID, strName ? strName : "", strDescription ? strDescription : "", nBaseStreamID, nBaseChangeRef, nullptr);
}
