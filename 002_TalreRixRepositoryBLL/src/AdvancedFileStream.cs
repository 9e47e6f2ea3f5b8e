/*
 * Wraps FileStream so that each opened file is reported to the shared FileStreamWatcher. Each
 * constructor first opens the file through the base FileStream. It then builds a one-line
 * description of the calling method, path, mode, access, share, buffer settings and open time, and
 * registers that description under a fresh GUID. Close releases the file and then removes that
 * GUID from the watcher, so the entries that stay in the watcher belong to streams that were never
 * closed.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL
{
	class AdvancedFileStream : FileStream
	{
		#region fields

        /// <summary>
        /// Key under which this stream is registered in the watcher. It is set in
        /// NoteThatStreamIsOpen and sent again by Close.
        /// </summary>
        Guid _FileStreamID;

	    string _FileName;
        IErrorManager _ErrorManager;
		#endregion

		#region constructors

		/// <summary>
		/// Chains to the five-argument constructor, so the file is already open and registered
		/// before the file name and error manager are stored.
		/// </summary>
		public AdvancedFileStream(
            string parentMethod,
            string path,
            FileMode mode, 
            FileAccess access,
            FileShare share,
            IErrorManager errorManager)
            : this(parentMethod, path, mode, access, share)
		{
            _FileName = path;
            _ErrorManager = errorManager;
        }

        public AdvancedFileStream(
            string parentMethod,
            string path,
            FileMode mode,
            FileAccess access,
            FileShare share)
            : base(path, mode, access, share)
        {
            // Overloads without buffer settings record bufferSize -1 and useAsync false in the
            // description.
            var streamInfo = GetFileStreamInfo(parentMethod, path, mode, access, share, -1, false);
            NoteThatStreamIsOpen(streamInfo);
		}

        public AdvancedFileStream(
            string parentMethod,
			string path,
			FileMode mode,
			FileAccess access,
			FileShare share,
			int bufferSize,
			bool useAsync)
			: base(path, mode, access, share, bufferSize, useAsync)
        {
            var streamInfo = GetFileStreamInfo(parentMethod, path, mode, access, share, bufferSize, useAsync);
            NoteThatStreamIsOpen(streamInfo);
		}

		#endregion

		#region public methods

		/// <summary>
		/// The watcher entry is removed only after the base stream has closed. A second Close sends
		/// the same GUID again, and the watcher ignores it because the key is already gone.
		/// </summary>
		public override void Close()
		{
			base.Close();
            NoteThatStreamWasClose();
		}

		#endregion

        #region private methods for stream watcher

        string GetFileStreamInfo(
            string parentMethod,
            string path,
            FileMode mode,
            FileAccess access,
            FileShare share,
			int bufferSize,
			bool useAsync)
        {
            var m = FileModeToString(mode);
            var a = FileAccessToString(access);
            var s = FileShareToString(share);
            // Produces one comma-separated line such as
            // parentMethod-Reader.Load,path-a.bin,fileMode-Open,fileAccess-Read,fileShare-ReadWrite,bufferSize--1,useAsync-False,openTime-<ticks>,
            // where the open time is DateTime.Now in ticks.
            var result = string.Format("parentMethod-{0},path-{1},fileMode-{2},fileAccess-{3},fileShare-{4},bufferSize-{5},useAsync-{6},openTime-{7}",
                parentMethod, path, m, a, s, bufferSize, useAsync, DateTime.Now.Ticks);
            return result;
        }

        /// <summary>
        /// Returns the name of a single named value. Combined flags such as Read | Delete match no
        /// case and fall through to the enum's own ToString, and the access and mode converters
        /// below handle unlisted values the same way.
        /// </summary>
        string FileShareToString(FileShare share)
        {
            switch (share)
            {
                case FileShare.Delete: return "Delete";
                case FileShare.Inheritable: return "Inheritable";
                case FileShare.None: return "None";
                case FileShare.Read: return "Read";
                case FileShare.ReadWrite: return "ReadWrite";
                case FileShare.Write: return "Write";
            }
            return share.ToString();
        }

        string FileAccessToString(FileAccess access)
        {
            switch (access)
            {
                case FileAccess.Read: return "Read";
                case FileAccess.ReadWrite: return "ReadWrite";
                case FileAccess.Write: return "Write";
            }
            return access.ToString();
        }

        string FileModeToString(FileMode mode)
        {
            switch (mode)
            {
                case FileMode.Append: return "Append";
                case FileMode.Create: return "Create";
                case FileMode.CreateNew: return "CreateNew";
                case FileMode.Open: return "Open";
                case FileMode.OpenOrCreate: return "OpenOrCreate";
                case FileMode.Truncate: return "Truncate";
            }
            return mode.ToString();
        }

        void NoteThatStreamIsOpen(string streamInfo)
        {
            // A new GUID per stream keeps entries distinct even when the same file is open several
            // times at once.
            _FileStreamID = Guid.NewGuid();
            FileStreamWatcher.Instance.StreamWasOpen(_FileStreamID, streamInfo);
        }

        void NoteThatStreamWasClose()
        {
            FileStreamWatcher.Instance.StreamWasClose(_FileStreamID);
        }

        #endregion
    }
}
