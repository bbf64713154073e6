// Stand-in for the product's native SDK and its server; it is not the product. Declarations the
// stream, workspace, changeset and stream-content files of the stand-in share.
#pragma once
#include "stub.h"

// The handle of a workspace (TWorkspace.tHandle); folder, file and transaction handles copy it.
struct Ws
{
	Conn* pConn;
	uint32_t nId;
};
// A workspace transaction: the operations given, applied on commit.
struct WsOp
{
	int nOp;
	std::string strPath, strTo;      // stream paths
	bool bMoveActual;
};
struct WsTxn
{
	Ws tWs;
	std::vector<WsOp> arrOps;
};
struct WsInfo
{
	uint32_t nId = 0, nReposId = 0, nStreamId = 0;
	std::string strFolder, strRoot;  // the stream folder it holds ("" the whole stream), its folder on disk
};
// Begin()s the workspace's connection and reads its row; false for a workspace that is gone.
bool LoadWs(const Ws* pWs, WsInfo& t);
std::string DiskPath(const WsInfo& t, const std::string& strStreamPath);
// The stream path of a path given to a workspace call, absolute (inside the workspace's folder) or
// relative to it; false outside the workspace.
bool StreamPath(const WsInfo& t, const std::string& strGiven, std::string& strPath);
bool ReadDisk(const std::string& strPath, std::string& strContent);
// Writes the stream's files as of change nRef (0: latest) into the workspace; a file with a local
// change that changed on the server is left alone and answers pcmHasConflicts.
TRC SyncWorkspace(const WsInfo& t, int64_t nRef);
std::string RevContent(int64_t nFileId, int64_t nRev);
// The type of the file types table whose filter matches the file's name ("" for none), and its flags.
std::string FileTypeFor(uint32_t nReposId, const std::string& strPath, std::string* pstrFlags = nullptr);
