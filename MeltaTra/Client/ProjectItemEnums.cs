/*
 * Three enumerators walk a native stream-types query, and each keeps its own copy of the query
 * handle, which its finalizer destroys. MoveNext asks the SDK for the first entry on its first
 * call and for the next entry after that. It keeps only entries of its own stream type, calling
 * itself again to skip the others, and wraps each match in a Version, Project or Task object.
 */
using System;
using System.Collections;
namespace MeltaTra.Client {
	public class VersionEnum : IEnumerator {
		private Project m_oProject;
		private IntPtr m_tQueryHandle;
		private Version m_oCurrent;
		internal VersionEnum(Project oProject, IntPtr tQueryHandle) {
			m_oProject     = oProject;
			// Copies the caller's handle so that this enumerator's finalizer can destroy its own
			// copy.
			m_tQueryHandle = SDK.PCM_CopyStreamTypesHandle(tQueryHandle);
			m_oCurrent     = null;
		}
		/// <summary>
		/// Frees the copied handle and zeroes the field.
		/// </summary>
		~VersionEnum() {
			if(m_tQueryHandle != IntPtr.Zero) {
				SDK.PCM_DestroyStreamTypesHandle(m_tQueryHandle);
				m_tQueryHandle = IntPtr.Zero;
			}
		}
		public object Current{
			get {
				// Reading Current before any MoveNext advances to the first entry; if the query
				// has no entries, null is returned.
				if(m_oCurrent == null) {
					MoveNext();
				}
				return m_oCurrent;
			}
		}
		public bool MoveNext() {
			SDK.TStreamType tNext = new SDK.TStreamType();
			SDK.TPCMReturnCode tRetCode;
			// A null current item means iteration has not begun or was reset, so the query
			// restarts from its first entry.
			if(m_oCurrent == null) {
				tRetCode = SDK.PCM_GetFirstStreamType(m_oProject.Repository.Connection.Handle, m_tQueryHandle, ref tNext);
			}
			else {
				tRetCode = SDK.PCM_GetNextStreamType(m_oProject.Repository.Connection.Handle, m_tQueryHandle, ref tNext);
			}
			// The connection's error check runs after every SDK call, before the return code is
			// read.
			m_oProject.Repository.Connection.HandleExceptions();
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess) {
				m_oCurrent = new Version(tNext, m_oProject);
				// An entry of another type is skipped by recursing, so a call returns true only on
				// a version entry and false at the end of the query.
				if(tNext.tType == SDK.TStreamDataType.pcmStreamTypeVersion) {
					return true;
				}
				else {
					return MoveNext();
				}
			}
			else {
				return false;
			}
		}
		/// <summary>
		/// Clearing the current item makes the next MoveNext start again from the first entry.
		/// </summary>
		public void Reset() {
			m_oCurrent = null;
		}
	}
	public class ProjectEnum : IEnumerator {
		private Repository m_oRepos;
		private IntPtr m_tQueryHandle;
		private Project m_oCurrent;
		/// <summary>
		/// Tracks whether the first entry was fetched, separately from the current item, which is
		/// set only for project entries.
		/// </summary>
		private bool m_bStarted;
		internal ProjectEnum(Repository oRepos, IntPtr tQueryHandle) {
			m_oRepos		= oRepos;
			m_tQueryHandle	= SDK.PCM_CopyStreamTypesHandle(tQueryHandle);
			m_oCurrent		= null;
		}
		~ProjectEnum() {
			if(m_tQueryHandle != IntPtr.Zero) {
				SDK.PCM_DestroyStreamTypesHandle(m_tQueryHandle);
				m_tQueryHandle = IntPtr.Zero;
			}
		}
		public object Current{
			get {
				if(m_oCurrent == null) {
					MoveNext();
				}
				return m_oCurrent;
			}
		}
		public bool MoveNext() {
			SDK.TStreamType tNext = new SDK.TStreamType();
			SDK.TPCMReturnCode tRetCode;
			if(!m_bStarted) {
				tRetCode = SDK.PCM_GetFirstStreamType(this.Connection.Handle, m_tQueryHandle, ref tNext);
				m_bStarted = true;
			}
			else {
				tRetCode = SDK.PCM_GetNextStreamType(this.Connection.Handle, m_tQueryHandle, ref tNext);
			}
			this.Connection.HandleExceptions();
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess) {
				// Only project entries are wrapped; others are skipped by recursing until one
				// matches or the query ends.
				if(tNext.tType == SDK.TStreamDataType.pcmStreamTypeProject) {
					m_oCurrent = new Project(tNext, m_oRepos);
					return true;
				}
				else {
					return MoveNext();
				}
			}
			else {
				return false;
			}
		}
		public Connection Connection {
			get {
				return m_oRepos.Connection;
			}
		}
		/// <summary>
		/// Both fields are cleared so that the next MoveNext fetches the first entry again.
		/// </summary>
		public void Reset() {
			m_oCurrent = null;
			m_bStarted = false;
		}
	}
	public class TaskEnum : IEnumerator {
		private Version m_oVersion;
		private IntPtr m_tQueryHandle;
		private Task m_oCurrent;
		internal TaskEnum(Version oVersion, IntPtr tQueryHandle) {
			m_oVersion     = oVersion;
			m_tQueryHandle = SDK.PCM_CopyStreamTypesHandle(tQueryHandle);
			m_oCurrent     = null;
		}
		~TaskEnum() {
			if(m_tQueryHandle != IntPtr.Zero) {
				SDK.PCM_DestroyStreamTypesHandle(m_tQueryHandle);
				m_tQueryHandle = IntPtr.Zero;
			}
		}
		public object Current{
			get {
				if(m_oCurrent == null) {
					MoveNext();
				}
				return m_oCurrent;
			}
		}
		public bool MoveNext() {
			SDK.TStreamType tNext = new SDK.TStreamType();
			SDK.TPCMReturnCode tRetCode;
			// As in VersionEnum, a null current item means the first entry is fetched.
			if(m_oCurrent == null) {
				tRetCode = SDK.PCM_GetFirstStreamType(m_oVersion.Project.Repository.Connection.Handle, m_tQueryHandle, ref tNext);
			}
			else {
				tRetCode = SDK.PCM_GetNextStreamType(m_oVersion.Project.Repository.Connection.Handle, m_tQueryHandle, ref tNext);
			}
			m_oVersion.Project.Repository.Connection.HandleExceptions();
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess) {
				m_oCurrent = new Task(tNext, m_oVersion);
				// Non-task entries are skipped by recursing until a task entry is found or the
				// query ends.
				if(tNext.tType == SDK.TStreamDataType.pcmStreamTypeTask) {
					return true;
				}
				else {
					return MoveNext();
				}
			}
			else {
				return false;
			}
		}
		public void Reset() {
			m_oCurrent = null;
		}
	}
}
