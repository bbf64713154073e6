// Stand-in for the product's native SDK and its server; it is not the product. What a stream
// holds (folders, files, revisions and their content, from the tables of streams.cpp), file
// types and custom properties. Tables, filled by an admin:
//   file_types(id, repos_id, type, description, filters, flags): repos_id 0 for the server-wide
//     types; filters are file name patterns ("*.txt;*.md"), the first type whose filter matches a
//     submitted file's name (the repository's before the server's) is its revision's type; a type
//     with "exclusive" among its flags makes a checkout exclusive.
//   custom_properties(id, repos_id, stream_id, name, value): stream_id 0 for a repository's
//     properties, both 0 for the server's.
#include "streams.h"
#include <cstring>
#include <fnmatch.h>
#include <map>
#include <mutex>

static Schema s_oStreamFilesSchema(
	"CREATE TABLE IF NOT EXISTS file_types(id INTEGER PRIMARY KEY, repos_id INTEGER DEFAULT 0, type TEXT NOT NULL,"
	" description TEXT DEFAULT '', filters TEXT DEFAULT '', flags TEXT DEFAULT '');"
	"CREATE TABLE IF NOT EXISTS custom_properties(id INTEGER PRIMARY KEY, repos_id INTEGER DEFAULT 0, stream_id INTEGER DEFAULT 0,"
	" name TEXT NOT NULL, value TEXT DEFAULT '');");

std::string FileTypeFor(uint32_t nReposId, const std::string& strPath, std::string* pstrFlags)
{
	std::string strName = strPath.substr(strPath.rfind('/') == std::string::npos ? 0 : strPath.rfind('/') + 1);
	Q q("SELECT type, filters, flags FROM file_types WHERE repos_id IN (?, 0) ORDER BY repos_id DESC, id");
	q.Bind(nReposId);
	while (q.Row())
	{
		std::string strFilters = q.Text(1);
		for (char* strFilter = strtok(&strFilters[0], ";, "); strFilter != nullptr; strFilter = strtok(nullptr, ";, "))
		{
			if (fnmatch(strFilter, strName.c_str(), 0) == 0)
			{
				if (pstrFlags != nullptr)
					*pstrFlags = q.Text(2);
				return q.Text(0);
			}
		}
	}
	return std::string();
}

static std::string Trim(const std::string& str)
{
	size_t nStart = str.find_first_not_of('/'), nEnd = str.find_last_not_of('/');
	return nStart == std::string::npos ? std::string() : str.substr(nStart, nEnd - nStart + 1);
}

// ---- folders, files and revisions

struct TPCMStreamFolder
{
	uint32_t nId;
	char* pszName;
};

struct TPCMStreamFile
{
	uint32_t nId;
	char* pszName;
	uint32_t nHeadRev;
	uint32_t nRevision;
	TDateTime tModTime;
	uint16_t nState;
	char* strLockedBy;
	uint32_t xxxnConflictRev;
	char* strMIMEType;
};

struct TPCMStreamFileRev
{
	char* pszChangeID;
	uint32_t nFileID;
	uint32_t nRevision;
	TDateTime tModTime;
	char* pszFileType;
	char* pszClient;
	uint16_t tChangeItemType;
};

// A folder, file or revision query: the rows (folder, file or revision ids) read by GetFirst.
struct ContentQuery
{
	int nKind;
	uint32_t nStreamId;
	std::string strPath;
	int64_t nFileId;
	std::vector<int64_t> arrRows;
	size_t nPos;
};

enum { qryFolders, qryFiles, qryRevs };

static void* NewContentQuery(void* hConnection, int nKind, uint32_t nStreamId, const char* strPath, int64_t nFileId)
{
	Begin(hConnection);
	return new ContentQuery{ nKind, nStreamId, Trim(strPath ? strPath : ""), nFileId, {}, 0 };
}

// Folders and files directly in the query's folder, or the file's revisions.
static bool NextRow(void* hConnection, void* hQuery, bool bFirst, int64_t* pnId)
{
	ContentQuery* pQuery = (ContentQuery*)hQuery;
	if (!Live(Begin(hConnection)) || pQuery == nullptr)
		return false;
	if (bFirst)
	{
		pQuery->arrRows.clear();
		pQuery->nPos = 0;
		Q q(pQuery->nKind == qryRevs ? "SELECT id FROM revisions WHERE file_id = ? ORDER BY revision"
			: pQuery->nKind == qryFolders
			? "SELECT id FROM folders WHERE stream_id = ? AND deleted = 0 AND path <> '' AND"
			  " (CASE WHEN ?2 = '' THEN path ELSE substr(path, length(?2) + 2) END) NOT LIKE '%/%' AND (?2 = '' OR path LIKE ?2 || '/%') ORDER BY path"
			: "SELECT id FROM files WHERE stream_id = ? AND deleted = 0 AND"
			  " (CASE WHEN ?2 = '' THEN path ELSE substr(path, length(?2) + 2) END) NOT LIKE '%/%' AND (?2 = '' OR path LIKE ?2 || '/%') ORDER BY path");
		if (pQuery->nKind == qryRevs)
			q.Bind(pQuery->nFileId);
		else
			q.Bind(pQuery->nStreamId).Bind(pQuery->strPath);
		while (q.Row())
			pQuery->arrRows.push_back(q.Int(0));
	}
	if (pQuery->nPos >= pQuery->arrRows.size())
		return false;
	*pnId = pQuery->arrRows[pQuery->nPos++];
	return true;
}

static std::string Name(const std::string& strPath)
{
	return strPath.substr(strPath.rfind('/') == std::string::npos ? 0 : strPath.rfind('/') + 1);
}

static TRC NextFolder(void* hConnection, void* hQuery, TPCMStreamFolder* ptFolder, bool bFirst)
{
	int64_t nId;
	if (!NextRow(hConnection, hQuery, bFirst, &nId))
		return ((Conn*)hConnection)->tExcept == pcmExceptNone ? pcmNoMore : pcmFailure;
	Q q("SELECT path FROM folders WHERE id = ?");
	q.Bind(nId);
	q.Row();
	ptFolder->nId = (uint32_t)nId;
	ptFolder->pszName = Dup(Name(q.Text(0)));
	return pcmSuccess;
}

static void FillFile(int64_t nId, TPCMStreamFile* ptFile)
{
	Q q("SELECT f.id, f.path, f.head_rev, r.time, r.file_type FROM files f LEFT JOIN revisions r ON r.file_id = f.id AND r.revision = f.head_rev WHERE f.id = ?");
	q.Bind(nId);
	q.Row();
	*ptFile = TPCMStreamFile();
	ptFile->nId = (uint32_t)q.Int(0);
	ptFile->pszName = Dup(Name(q.Text(1)));
	ptFile->nHeadRev = ptFile->nRevision = (uint32_t)q.Int(2);
	ptFile->tModTime = ToDateTime(q.Int(3));
	ptFile->strLockedBy = Dup("");
	ptFile->strMIMEType = q.Dup(4);
}

static TRC NextFile(void* hConnection, void* hQuery, TPCMStreamFile* ptFile, bool bFirst)
{
	int64_t nId;
	if (!NextRow(hConnection, hQuery, bFirst, &nId))
		return ((Conn*)hConnection)->tExcept == pcmExceptNone ? pcmNoMore : pcmFailure;
	FillFile(nId, ptFile);
	return pcmSuccess;
}

static TRC NextRev(void* hConnection, void* hQuery, TPCMStreamFileRev* ptRev, bool bFirst)
{
	int64_t nId;
	if (!NextRow(hConnection, hQuery, bFirst, &nId))
		return ((Conn*)hConnection)->tExcept == pcmExceptNone ? pcmNoMore : pcmFailure;
	Q q("SELECT c.name, r.file_id, r.revision, r.time, r.file_type, r.client, r.item_type FROM revisions r JOIN changesets c ON c.id = r.change_id WHERE r.id = ?");
	q.Bind(nId);
	q.Row();
	ptRev->pszChangeID = q.Dup(0);
	ptRev->nFileID = (uint32_t)q.Int(1);
	ptRev->nRevision = (uint32_t)q.Int(2);
	ptRev->tModTime = ToDateTime(q.Int(3));
	ptRev->pszFileType = q.Dup(4);
	ptRev->pszClient = q.Dup(5);
	ptRev->tChangeItemType = (uint16_t)q.Int(6);
	return pcmSuccess;
}

extern "C" void* PCM_CreateStreamFolderQueryHandle(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* pszRelativePath)
{
	return NewContentQuery(hConnection, qryFolders, nStreamId, pszRelativePath, 0);
}

extern "C" void PCM_DestroyStreamFolderQueryHandle(void* hQuery)
{
	delete (ContentQuery*)hQuery;
}

extern "C" TRC PCM_GetFirstStreamFolder(void* hConnection, void* hQuery, TPCMStreamFolder* ptFolder)
{
	return NextFolder(hConnection, hQuery, ptFolder, true);
}

extern "C" TRC PCM_GetNextStreamFolder(void* hConnection, void* hQuery, TPCMStreamFolder* ptFolder)
{
	return NextFolder(hConnection, hQuery, ptFolder, false);
}

extern "C" void* PCM_CreateStreamFileQueryHandle(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* pszRelativePath)
{
	return NewContentQuery(hConnection, qryFiles, nStreamId, pszRelativePath, 0);
}

extern "C" void PCM_DestroyStreamFileQueryHandle(void* hQuery)
{
	delete (ContentQuery*)hQuery;
}

extern "C" TRC PCM_GetFirstStreamFile(void* hConnection, void* hQuery, TPCMStreamFile* ptFile)
{
	return NextFile(hConnection, hQuery, ptFile, true);
}

extern "C" TRC PCM_GetNextStreamFile(void* hConnection, void* hQuery, TPCMStreamFile* ptFile)
{
	return NextFile(hConnection, hQuery, ptFile, false);
}

extern "C" TRC PCM_GetStreamFile(void* hConnection, uint32_t nReposId, uint32_t nStreamId, const char* pszRelativePath, TPCMStreamFile* ptFile)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id FROM files WHERE stream_id = ? AND path = ? AND deleted = 0");
	q.Bind(nStreamId).Bind(Trim(pszRelativePath ? pszRelativePath : ""));
	if (!q.Row())
		return pcmNotControlled;
	FillFile(q.Int(0), ptFile);
	return pcmSuccess;
}

extern "C" void* PCM_CreateStreamFileRevQueryHandle(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t nFileId)
{
	return NewContentQuery(hConnection, qryRevs, nStreamId, "", nFileId);
}

extern "C" void PCM_DestroyStreamFileRevQueryHandle(void* hQuery)
{
	delete (ContentQuery*)hQuery;
}

extern "C" TRC PCM_GetFirstStreamFileRev(void* hConnection, void* hQuery, TPCMStreamFileRev* ptRev)
{
	return NextRev(hConnection, hQuery, ptRev, true);
}

extern "C" TRC PCM_GetNextStreamFileRev(void* hConnection, void* hQuery, TPCMStreamFileRev* ptRev)
{
	return NextRev(hConnection, hQuery, ptRev, false);
}

// The content of one revision, read from the start.
struct RevStream
{
	std::string strContent;
	size_t nPos;
};

extern "C" void* PCM_OpenStreamFileRev(void* hConnection, uint32_t nReposID, uint32_t nStreamID, uint32_t nFileID, uint32_t nRevision)
{
	if (!Live(Begin(hConnection)))
		return nullptr;
	Q q("SELECT r.content FROM revisions r JOIN files f ON f.id = r.file_id WHERE f.stream_id = ? AND r.file_id = ? AND r.revision = ? AND r.item_type <> 3");
	q.Bind(nStreamID).Bind(nFileID).Bind(nRevision);
	if (!q.Row())
		return nullptr;
	return new RevStream{ q.Blob(0), 0 };
}

extern "C" uint32_t PCM_ReadFromStream(void* hStream, uint8_t* pbyBuffer, uint32_t nOffset, uint32_t nSize)
{
	RevStream* pStream = (RevStream*)hStream;
	if (pStream == nullptr)
		return 0;
	size_t nCount = std::min((size_t)nSize, pStream->strContent.size() - pStream->nPos);
	memcpy(pbyBuffer + nOffset, pStream->strContent.data() + pStream->nPos, nCount);
	pStream->nPos += nCount;
	return (uint32_t)nCount;
}

extern "C" void PCM_CloseStream(void* hStream)
{
	delete (RevStream*)hStream;
}

// ---- file types

struct TFileType
{
	char* strType;
	char* strDescription;
	char* strFilters;
	char* strFlags;
};

static bool FillFileType(Q& q, TFileType* ptFileType)
{
	if (!q.Row())
		return false;
	ptFileType->strType = q.Dup(1);
	ptFileType->strDescription = q.Dup(2);
	ptFileType->strFilters = q.Dup(3);
	ptFileType->strFlags = q.Dup(4);
	return true;
}

// The cursor of PCM_GetFirst/NextFileType, kept per connection.
static TRC NextFileType(void* hConnection, uint32_t nReposId, TFileType* ptFileType, bool bFirst)
{
	static std::mutex s_oLock;
	static std::map<void*, int64_t> s_mapPos;
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	std::lock_guard<std::mutex> oGuard(s_oLock);
	Q q("SELECT id, type, description, filters, flags FROM file_types WHERE repos_id = ? AND id > ? ORDER BY id LIMIT 1");
	q.Bind(nReposId).Bind(bFirst ? 0 : s_mapPos[hConnection]);
	if (!FillFileType(q, ptFileType))
		return pcmNoMore;
	s_mapPos[hConnection] = q.Int(0);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstFileType(void* hConnection, uint32_t nReposId, TFileType* ptFileType)
{
	return NextFileType(hConnection, nReposId, ptFileType, true);
}

extern "C" TRC PCM_GetNextFileType(void* hConnection, uint32_t nReposId, TFileType* ptFileType)
{
	return NextFileType(hConnection, nReposId, ptFileType, false);
}

extern "C" TRC PCM_GetFileType(void* hConnection, uint32_t nReposId, TFileType* ptFileType, const char* strFileType)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, type, description, filters, flags FROM file_types WHERE repos_id = ? AND type = ?");
	q.Bind(nReposId).Bind(strFileType);
	return FillFileType(q, ptFileType) ? pcmSuccess : pcmFailure;
}

extern "C" TRC PCM_GetFileTypeCount(void* hConnection, uint32_t nReposId, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT COUNT(*) FROM file_types WHERE repos_id = ?");
	q.Bind(nReposId);
	*pnCount = q.Row() ? (uint32_t)q.Int(0) : 0;
	return pcmSuccess;
}

// ---- custom properties

struct TCustomProperty
{
	char* strName;
	char* strValue;
};

static TRC FindProperty(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t* pnPos, const char* strName, TCustomProperty* ptProperty)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT id, name, value FROM custom_properties WHERE repos_id = ? AND stream_id = ? AND id > ? AND (? IS NULL OR name = ?) ORDER BY id LIMIT 1");
	q.Bind(nReposId).Bind(nStreamId).Bind(*pnPos).Bind(strName).Bind(strName);
	if (!q.Row())
		return strName ? pcmFailure : pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	ptProperty->strName = q.Dup(1);
	ptProperty->strValue = q.Dup(2);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstCustomProperty(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t* pnPos, TCustomProperty* ptProperty)
{
	*pnPos = 0;
	return FindProperty(hConnection, nReposId, nStreamId, pnPos, nullptr, ptProperty);
}

extern "C" TRC PCM_GetNextCustomProperty(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t* pnPos, TCustomProperty* ptProperty)
{
	return FindProperty(hConnection, nReposId, nStreamId, pnPos, nullptr, ptProperty);
}

extern "C" TRC PCM_GetCustomPropertyValueByName(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t* pnPos, const char* strName,
	TCustomProperty* ptProperty)
{
	*pnPos = 0;
	return FindProperty(hConnection, nReposId, nStreamId, pnPos, strName ? strName : "", ptProperty);
}

extern "C" TRC PCM_GetCustomPropertyCount(void* hConnection, uint32_t nReposId, uint32_t nStreamId, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT COUNT(*) FROM custom_properties WHERE repos_id = ? AND stream_id = ?");
	q.Bind(nReposId).Bind(nStreamId);
	*pnCount = q.Row() ? (uint32_t)q.Int(0) : 0;
	return pcmSuccess;
}
