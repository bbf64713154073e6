// Stand-in for the product's native SDK and its server; it is not the product. Server events: the
// wait for the events other sessions post, custom action replies and the server's event log.
#include "stub.h"
#include <unistd.h>

struct TSysEvent
{
	int32_t tType;
	char* strRepos;
	char* strStream;
	char* strUser;
	char* strClient;
	char* strAddress;
	TDateTime oTimestamp;
	char* strChangeID;
	char* strPreChangeID;
	char* strIssueRef;
	char* strIssueType;
	char* strIssueAction;
	uint32_t nEventID;
	char* strCustomAction;
	uint16_t nCustomActionID;
	char* strMergeStream;
	uint32_t nProjectID, nVersionID, nProjectItemID, nOldID, nNewID;
};

struct TEvent
{
	char* strId;
	TDateTime tDateTime;
	char* strUser;
	char* strTitle;
	char* strType;
	char* strClient;
	char* strDescription;
	char* strRepos;
};

static Schema s_oEventsSchema(
	"CREATE TABLE IF NOT EXISTS custom_action_replies(id INTEGER PRIMARY KEY, custom_action_id INTEGER, user TEXT,"
	" handled INTEGER, success INTEGER, message TEXT, time INTEGER);");

static const char* s_astrTypeNames[] =
{
	"User connected", "User disconnected", "Repository created", "Repository deleted", "Stream created",
	"Stream deleted", "Change submitted", "Review assigned", "Review accepted", "Review rejected", "Review failed",
	"Issue action", "Event created", "Custom action", "Automatic merge failed", "Project item created",
	"Project item assigned", "Project item changed state", "Project item moved", "Project item updated"
};

static const char* TypeName(int64_t tType)
{
	return (tType >= 0 && tType < (int64_t)(sizeof(s_astrTypeNames) / sizeof(s_astrTypeNames[0]))) ? s_astrTypeNames[tType] : "Event";
}

static const char* s_strColumns = "SELECT id, type, time, user, client, address, repos, stream, change_id, pre_change_id, issue_ref,"
	" issue_type, issue_action, custom_action, custom_action_id, merge_stream, project_id, version_id, item_id, old_id,"
	" new_id, description FROM sysevents ";

// Waits about half a second for an event another session posted after the connection's cursor;
// PCM_WakeUpSysEvents ends the wait early. nEventID is the event's row in the event log.
extern "C" TRC PCM_WaitForSysEvent(void* hConnection, TSysEvent* ptEvent)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	for (int nTry = 0; nTry < 10; nTry++)
	{
		Q q((std::string(s_strColumns) + "WHERE id > ? AND session IS NOT ? ORDER BY id LIMIT 1").c_str());
		q.Bind(pConn->nLastEvent).Bind(pConn->nSession);
		if (q.Row())
		{
			pConn->nLastEvent = q.Int(0);
			ptEvent->tType = (int32_t)q.Int(1);
			ptEvent->oTimestamp = ToDateTime(q.Int(2));
			ptEvent->strUser = q.Dup(3);
			ptEvent->strClient = q.Dup(4);
			ptEvent->strAddress = q.Dup(5);
			ptEvent->strRepos = q.Dup(6);
			ptEvent->strStream = q.Dup(7);
			ptEvent->strChangeID = q.Dup(8);
			ptEvent->strPreChangeID = q.Dup(9);
			ptEvent->strIssueRef = q.Dup(10);
			ptEvent->strIssueType = q.Dup(11);
			ptEvent->strIssueAction = q.Dup(12);
			ptEvent->strCustomAction = q.Dup(13);
			ptEvent->nCustomActionID = (uint16_t)q.Int(14);
			ptEvent->strMergeStream = q.Dup(15);
			ptEvent->nProjectID = (uint32_t)q.Int(16);
			ptEvent->nVersionID = (uint32_t)q.Int(17);
			ptEvent->nProjectItemID = (uint32_t)q.Int(18);
			ptEvent->nOldID = (uint32_t)q.Int(19);
			ptEvent->nNewID = (uint32_t)q.Int(20);
			ptEvent->nEventID = (uint32_t)q.Int(0);
			return pcmSuccess;
		}
		if (pConn->bWake)
			break;
		usleep(50000);
	}
	pConn->bWake = false;
	return pcmNoMore;
}

extern "C" TRC PCM_WakeUpSysEvents(void* hConnection)
{
	Conn* pConn = (Conn*)hConnection;
	if (pConn == nullptr)
		return pcmFailure;
	pConn->bWake = true;
	return pcmSuccess;
}

extern "C" TRC PCM_CustomActionReply(void* hConnection, BOOL32 bHandled, BOOL32 bSuccess, const char* strMessage, uint32_t nCustomActionID)
{
	Conn* pConn = Begin(hConnection);
	if (!Live(pConn))
		return pcmFailure;
	Q q("INSERT INTO custom_action_replies(custom_action_id, user, handled, success, message, time) VALUES(?, ?, ?, ?, ?, ?)");
	return q.Bind(nCustomActionID).Bind(pConn->strUser).Bind(bHandled != 0).Bind(bSuccess != 0).Bind(strMessage ? strMessage : "")
		.Bind(NowUnix()).Run() ? pcmSuccess : pcmFailure;
}

// ---- the event log: every server event, oldest first; nPos holds the row id

static TRC NextEvent(void* hConnection, uint32_t* pnPos, TEvent* ptEvent, bool bFirst)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q((std::string(s_strColumns) + "WHERE id > ? ORDER BY id LIMIT 1").c_str());
	q.Bind(bFirst ? 0 : (int64_t)*pnPos);
	if (!q.Row())
		return pcmNoMore;
	*pnPos = (uint32_t)q.Int(0);
	// Without a description of its own an event is described by the names it concerns.
	std::string strDescription = q.Text(21);
	if (strDescription.empty())
	{
		for (int nCol : { 6, 7, 8, 10, 13 })
		{
			if (!q.Text(nCol).empty())
				strDescription += (strDescription.empty() ? "" : " ") + q.Text(nCol);
		}
	}
	ptEvent->strId = Dup(q.Text(0));
	ptEvent->tDateTime = ToDateTime(q.Int(2));
	ptEvent->strUser = q.Dup(3);
	ptEvent->strTitle = Dup(TypeName(q.Int(1)));
	ptEvent->strType = Dup(TypeName(q.Int(1)));
	ptEvent->strClient = q.Dup(4);
	ptEvent->strDescription = Dup(strDescription);
	ptEvent->strRepos = q.Dup(6);
	return pcmSuccess;
}

extern "C" TRC PCM_GetFirstEvent(void* hConnection, uint32_t* pnPos, TEvent* ptEvent)
{
	return NextEvent(hConnection, pnPos, ptEvent, true);
}

extern "C" TRC PCM_GetNextEvent(void* hConnection, uint32_t* pnPos, TEvent* ptEvent)
{
	return NextEvent(hConnection, pnPos, ptEvent, false);
}

extern "C" TRC PCM_GetEventCount(void* hConnection, uint32_t* pnCount)
{
	if (!Live(Begin(hConnection)))
		return pcmFailure;
	Q q("SELECT COUNT(*) FROM sysevents");
	*pnCount = q.Row() ? (uint32_t)q.Int(0) : 0;
	return pcmSuccess;
}
