// Stand-in for the product's native SDK (meltatra-sdk.dll) and the server behind it; it is not
// the product. Shared declarations of the stand-in: the store (one SQLite database named by the
// environment variable MELTATRA_STORE, which is the server's state), connection handles, error
// status, messages and server events. Each area of the SDK lives in a .cpp file of its own.
#pragma once
#include <sqlite3.h>
#include <cstdint>
#include <set>
#include <string>
#include <vector>

typedef int32_t TRC;
typedef int32_t BOOL32;

enum
{
	pcmSuccess = 0, pcmNoMore = 1, pcmFailure = 2, pcmSuccessButArrayTooSmall = 3, pcmFailedToConnect = 4,
	pcmAlreadyCheckedOut = 5, pcmCheckedOutExclusive = 6, pcmNotControlled = 7, pcmUnderReview = 8,
	pcmAccessDenied = 9, pcmInvalidPath = 10, pcmHasConflicts = 11, pcmEmptyChangeset = 12
};

enum { pcmExceptNone = 0, pcmExceptDisconnected = 1, pcmExceptOther = 2 };
enum { pcmMsgInfo = 0, pcmMsgWarning = 1, pcmMsgError = 2, pcmMsgFatal = 3 };

// SDK.TPCMSDKOptions.pcmsdkoptionMessageCB: messages go to the PCM_SetMessageCB callback.
const uint32_t SDKOPTION_MESSAGECB = 4;

struct TDateTime
{
	int32_t nYear, nMonth, nDay, nHour, nMinute, nSecond;
};

typedef void (*TMessageCB)(int32_t tType, const char* strMsg, void* pvUserData);

// A connection handle (PCM_CreateConnection / PCM_CreateConnectionByID).
struct Conn
{
	uint32_t nStoredId = 0;          // row of the stored connections, 0 when made from arguments
	std::string strServer, strUser, strPassword;
	uint32_t nPort = 0;
	int32_t tAuth = 0;
	uint32_t nOptions = 0;
	bool bDefault = false;
	bool bConnected = false;
	uint32_t nUserId = 0;
	int64_t nSession = 0;            // row of client_connections while connected
	int64_t nLastEvent = 0;          // last server event handed to PCM_WaitForSysEvent
	volatile bool bWake = false;
	int64_t nClientConnPos = 0;      // cursor of PCM_GetFirst/NextClientConnection
	TMessageCB pfnMsg = nullptr;
	void* pvMsgUser = nullptr;
	int32_t tExcept = pcmExceptNone;
	std::string strExcept;
};

// The store, opened on first use; its schema is made of the parts each area registers.
sqlite3* Db();
struct Schema
{
	Schema(const char* strSql);
};

// One prepared statement; values are always bound as parameters. A store failure is reported on
// the connection of the current call as pcmExceptOther.
class Q
{
public:
	Q(const char* strSql);
	~Q();
	Q& Bind(int64_t nValue);
	Q& Bind(const char* strValue);
	Q& Bind(const std::string& strValue);
	Q& BindNull();
	Q& BindBlob(const void* pvData, int nSize);
	bool Row();                      // next row; false at the end or on failure
	bool Run();                      // runs a statement that returns no rows
	int64_t Int(int nCol);
	std::string Text(int nCol);
	char* Dup(int nCol);             // malloc'ed copy, for strings handed back in structs
	std::string Blob(int nCol);
	bool Null(int nCol);
	static int64_t LastId();
	static int Changes();
private:
	sqlite3_stmt* m_pStmt;
	int m_nBind;
};

char* Dup(const std::string& str);
int64_t NowUnix();
TDateTime ToDateTime(int64_t nUnix);
int64_t FromDateTime(const TDateTime& t);

// Starts an export's work on the connection: clears its error status and makes it the current
// connection for store failures. Live() also checks that the server is reached (a stored
// connection connects with its stored credentials on first use); a lost or unconnected server is
// reported as pcmExceptDisconnected.
Conn* Begin(void* hConnection);
bool Live(Conn* pConn);
void StoreError(const std::string& strMsg);
// A refused call: the message goes to the connection's message callback, the code is returned.
TRC Refuse(Conn* pConn, TRC tCode, const std::string& strMsg);
void Message(Conn* pConn, int32_t tType, const std::string& strMsg);
// The name of the client program (the server records it with connections and changes).
std::string ClientName();

// The repository handle of TRepository.tHandle; one per repository id, kept for the process.
void* ReposHandle(uint32_t nReposId);
uint32_t ReposId(void* hRepos);
std::string ReposName(uint32_t nReposId);

// Server events (SDK.TSysEventType), queued for the other connected clients and kept as the
// server's event log. User, client, address and time come from the posting connection.
enum
{
	eventUserConnected, eventUserDisconnected, eventReposCreated, eventReposDeleted, eventStreamCreated,
	eventStreamDeleted, eventChangeSubmitted, eventReviewAssigned, eventReviewAccepted, eventReviewRejected,
	eventReviewFailed, eventIssueAction, eventEventCreated, eventCustomAction, eventAutoMergeFailed,
	eventProjectItemCreated, eventProjectItemAssigned, eventProjectItemChangedState, eventProjectItemMoved,
	eventProjectItemUpdated
};
struct SysEvent
{
	int32_t tType = 0;
	std::string strRepos, strStream, strChangeID, strPreChangeID, strIssueRef, strIssueType, strIssueAction,
		strCustomAction, strMergeStream, strDescription;
	uint32_t nCustomActionID = 0, nProjectID = 0, nVersionID = 0, nProjectItemID = 0, nOldID = 0, nNewID = 0;
};
void PostEvent(Conn* pConn, const SysEvent& tEvent);

// Streams and submitted changes (streams.cpp, workspaces.cpp), for the areas that make them too.
// Paths are stream paths ("src/a.cs", "" is the root folder).
struct ChangeFile
{
	int32_t tType;                   // SDK.TPCMChangeItemType: 0 add, 1 edit, 2 add folder, 3 delete, 4 delete folder
	std::string strPath, strOldPath; // strOldPath: the path before a move, else empty
	std::string strContent;          // the file's bytes for add and edit
};
struct StreamRev
{
	int64_t nFileId;
	uint32_t nRev;
	std::string strPath, strContent;
};
// Creates a stream under nParentId (0: top level) holding the files of nBaseStreamId (else of the
// parent) at change nBaseChangeRef (0: latest), recorded as its creation change; posts the event.
TRC CreateStream(Conn* pConn, uint32_t nReposId, uint32_t nParentId, const std::string& strName, const std::string& strDescription,
	uint32_t nBaseStreamId, uint32_t nBaseChangeRef, uint32_t* pnStreamId);
// Records a submitted changeset of the stream with new revisions of the files; returns its id and
// posts eventChangeSubmitted (not for a creation change).
int64_t RecordChangeset(Conn* pConn, uint32_t nStreamId, const std::string& strDescription, const std::string& strUser, int64_t nTime,
	const std::vector<ChangeFile>& arrFiles, bool bCreation = false);
// Submits a workspace's pending changes (only those of setOnlyPaths when not empty) as one changeset.
TRC SubmitWorkspace(Conn* pConn, uint32_t nWsId, const std::string& strDescription, const std::string& strUser, int64_t nTime,
	const std::set<std::string>& setOnlyPaths);
// The stream's files as of its change nRef (0: latest), deleted ones left out.
std::vector<StreamRev> FilesAtRef(uint32_t nStreamId, int64_t nRef);
