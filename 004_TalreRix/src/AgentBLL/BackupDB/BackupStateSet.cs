/*
 * Tracks which section of a backup stream is being scanned, moving from metadata to data,
 * filestream metadata, filestream and finally a closing log-and-metadata section. Each state scans
 * a buffer with FindMarks and then names its successor through GetNextState. Successors come from
 * one shared BackupStateSet, so progress a state has made survives across buffers. The set builds
 * the data state lazily from the block count that the metadata state captured, so that state must
 * be requested only after the metadata marks have been found.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.BackupDB
{
    /// <summary>
    /// Base for the section states. FileMarks lists the byte marks a section expects, in order, and
    /// currentMark counts how many of them have been found so far.
    /// </summary>
    public abstract class BaseState
    {
        protected List<FileMark> FileMarks;
        protected int currentMark;
        protected readonly BackupStateSet _StateSet;
        public abstract BackupSectionType BlockType { get; }
        public virtual bool PresentInBackup
        {
            get { return true; }
        }
        public BaseState(BackupStateSet stateSet)
        {
            _StateSet = stateSet;
        }
        /// <summary>
        /// Resumes at the first mark not yet found and advances currentMark for each mark found in
        /// this buffer. It stops at the first miss, so marks are matched strictly in order. For
        /// example, with two marks, a buffer holding only the first leaves currentMark at 1, and
        /// the next call starts with the second mark.
        /// </summary>
        public virtual void FindMarks(byte[] buffer, uint size)
        {
            for (var i = currentMark; i < FileMarks.Count; i++)
            {
                if (!FileMarks[i].FindItself(buffer, size))
                {
                    return;
                }
                currentMark++;
            }
        }
        /// <summary>
        /// By default a state stays where it is; the closing state inherits this and so never moves
        /// on.
        /// </summary>
        public virtual BaseState GetNextState()
        {
            return this;
        }
    }
    /// <summary>
    /// Treats each FindMarks call as one data block and leaves the section after BlocksCount of
    /// them.
    /// </summary>
    public class StateBackupData : BaseState
    {
        public override BackupSectionType BlockType
        {
            get { return BackupSectionType.Data; }
        }
        private readonly uint BlocksCount;
        private uint CurrentBlock;
        public StateBackupData(uint dataSize, BackupStateSet stateSet)
            : base(stateSet)
        {
            BlocksCount = dataSize;
        }
        /// <summary>
        /// No marks are searched here; the call only counts a block.
        /// </summary>
        public override void FindMarks(byte[] buffer, uint size)
        {
            CurrentBlock++;
        }
        /// <summary>
        /// With BlocksCount 3, the third FindMarks call makes CurrentBlock equal 3, and the state
        /// hands over to filestream metadata.
        /// </summary>
        public override BaseState GetNextState()
        {
            if (BlocksCount == CurrentBlock)
            {
                return _StateSet.GetState(BackupSectionType.FilestreamMetadata);
            }
            return this;
        }
    }
    public class StateBackupMetadata : BaseState
    {
        public override BackupSectionType BlockType
        {
            get { return BackupSectionType.Metadata; }
        }

        public StateBackupMetadata(BackupStateSet stateSet) : base(stateSet)
        {
            currentMark = 0;
            // The value captured by the second mark later becomes DataBlockSize.
            FileMarks = new List<FileMark> {new FileMark("SSET", 0), new FileMark("MQDA", 24, false, 14)};
        }
        /// <summary>
        /// Moves to the data section only once both marks have been found, possibly across several
        /// buffers.
        /// </summary>
        public override BaseState GetNextState()
        {
            if (FileMarks.Count == currentMark)
            {
                return _StateSet.GetState(BackupSectionType.Data);
            }
            return this;
        }

        /// <summary>
        /// Reads the value captured by the second mark, so it is meaningful only after that mark
        /// has been found; the set uses it as the data state's block count.
        /// </summary>
        public uint DataBlockSize
        {
            get { return FileMarks[1].MarkValue.Value; }
        }
    }
    /// <summary>
    /// Final state: it searches nothing and keeps returning itself.
    /// </summary>
    class StateClosingBackup : BaseState
    {
        public override BackupSectionType BlockType
        {
            get { return BackupSectionType.LogAndMetadata; }
        }
        public StateClosingBackup(BackupStateSet stateSet) : base(stateSet)
        {
        }
        /// <summary>
        /// Overridden so the base loop never reads FileMarks, which this state never assigns.
        /// </summary>
        public override void FindMarks(byte[] buffer, uint size)
        {
            return;
        }
    }
    public class StateFilestream : BaseState
    {
        private BackupSectionType _BlockType;
        public override BackupSectionType BlockType
        {
            get { return _BlockType; }
        }

        public StateFilestream(BackupStateSet stateSet) : base(stateSet)
        {
            _BlockType = BackupSectionType.Filesream;
            FileMarks = new List<FileMark> {new FileMark("MSTL", 0)};
        }
        /// <summary>
        /// Once the single mark is found, the block type switches to LogAndMetadata, so the buffer
        /// that held the mark is already reported as the closing section.
        /// </summary>
        public override void FindMarks(byte[] buffer, uint size)
        {
            base.FindMarks(buffer, size);
            if (currentMark > 0)
            {
                _BlockType = BackupSectionType.LogAndMetadata;
            }
        }
        public override BaseState GetNextState()
        {
            if (_BlockType == BackupSectionType.LogAndMetadata)
            {
                return _StateSet.GetState(BackupSectionType.LogAndMetadata);
            }
            return this;
        }
    }
    public class StateFilestreamMetadata : BaseState
    {
        public override BackupSectionType BlockType { get { return BackupSectionType.FilestreamMetadata; } }
        private bool _PresentInBackup;
        public override bool PresentInBackup
        {
            get { return _PresentInBackup; }
        }

        public StateFilestreamMetadata(BackupStateSet stateSet) : base(stateSet)
        {
            _PresentInBackup = true;
            FileMarks = new List<FileMark> { new FileMark("MQDA", 0), new FileMark("PH6S", 1024)};
            FileMarks[1].FixedPosition = false;
        }
        void FindPH6S()
        {
        }
        /// <summary>
        /// If fewer than two marks have been found after this call, the section is treated as
        /// absent, and the flag is never set back to true. Both marks must therefore turn up in the
        /// first buffer scanned in this state.
        /// </summary>
        public override void FindMarks(byte[] buffer, uint size)
        {
            base.FindMarks(buffer, size);
            if (currentMark < 2)
            {
                _PresentInBackup = false;
            }
        }
        /// <summary>
        /// An absent section skips straight to the closing state; otherwise the filestream state
        /// follows once both marks are found.
        /// </summary>
        public override BaseState GetNextState()
        {
            if (!_PresentInBackup)
            {
                return _StateSet.GetState(BackupSectionType.LogAndMetadata);
            }
            if (FileMarks.Count == currentMark)
            {
                return _StateSet.GetState(BackupSectionType.Filesream);
            }
            return this;
        }
    }
    /// <summary>
    /// Holds one state object per section, so every state and caller share the same instances and
    /// their progress.
    /// </summary>
    public class BackupStateSet
    {
        private Dictionary<BackupSectionType, BaseState> BackupStates;
        private void Initialize()
        {
            BackupStates.Add(BackupSectionType.Metadata, new StateBackupMetadata(this));
			// The Data key exists but holds null because its block count is known only after the
			// metadata marks have been read.
			BackupStates.Add(BackupSectionType.Data, null);
            BackupStates.Add(BackupSectionType.FilestreamMetadata, new StateFilestreamMetadata(this));
            BackupStates.Add(BackupSectionType.Filesream, new StateFilestream(this));
            BackupStates.Add(BackupSectionType.LogAndMetadata, new StateClosingBackup(this));
		}
		public BackupStateSet()
		{
            BackupStates = new Dictionary<BackupSectionType, BaseState>();
            Initialize();
        }
        /// <summary>
        /// Returns the shared state for a section, creating the data state on its first request
        /// from the metadata state's DataBlockSize. Sections outside the five listed return null.
        /// </summary>
        public BaseState GetState(BackupSectionType blockType)
        {
            switch (blockType)
            {
                case BackupSectionType.Metadata:
                case BackupSectionType.FilestreamMetadata:
                case BackupSectionType.Filesream:
                case BackupSectionType.LogAndMetadata:
                    return BackupStates[blockType];
                case BackupSectionType.Data:
                    if (BackupStates[BackupSectionType.Data] == null)
                    {
                        var stateBackupMetadata = BackupStates[BackupSectionType.Metadata] as StateBackupMetadata;
                        BackupStates[blockType] = new StateBackupData(stateBackupMetadata.DataBlockSize, this);
                    }
                    return BackupStates[blockType];
                default:
                    return null;

            }
        }
    }
}
