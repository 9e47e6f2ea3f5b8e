/*
 * Hands out a repository data stream one fragment at a time and keeps a saved position so sending
 * can go back to it. GetNextChunk reads a fragment and counts the chunks handed out since the last
 * save. SavePoint turns that count into a new saved section and fragment ID, and RestorePoint
 * reopens the reader there. After each chunk the caller reads NeedFix to learn whether the section
 * changed or the stream ended.
 */
using System;
using System.Text;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
  class SectionDataPresenter : IDataForSendingPresenter, IDisposable
  {
    private readonly IFragmentReaderGetter _Getter;
    private RepoReadingStream2 _Stream;
    /// <summary>
    /// Chunks read since the last SavePoint, plus one; SavePoint adds this value minus one to
    /// _SavedOFID.
    /// </summary>
    private int _NotFixedCount;
    private int _SavedOFID;
    private bool _NeedFix;
    private BackupSectionType _NextSection;
    private BackupSectionType _LastSavedSection;

    private IErrorManager _ErrorManager;

    public SectionDataPresenter(IFragmentReaderGetter getter, int startSectionID, int startOFID, IErrorManager errorManager)
    {
      _NotFixedCount = 0;
      _Getter = getter;
      _SavedOFID = startOFID;
      _Stream = _Getter.GetDataReader(startSectionID, startOFID);
      _NextSection = _Stream.Section;
      _LastSavedSection = _Stream.Section;
      _ErrorManager = errorManager;
    }

    /// <summary>
    /// Stays -1 until the first GetNextChunk call; 0 marks the end of the stream.
    /// </summary>
    private int _DataLength = -1;
    public int DataLength
    {
      get { return _DataLength; }
    }

    public BackupSectionType NextSection
    {
      get { return _NextSection; }
    }

    public TransmittedSectionType NextTransSection
    {
      // A zero data length means the stream is exhausted, so the next section is the first metadata
      // section sent after the data (Fragments), whatever section the stream last held.
      get { return _DataLength == 0 ? TransmittedSectionType.Fragments : NextSection.Convert(); }
    }

    public int BlockId
    {
      get { return _Stream.BlockID; }
    }

    public int FragmentId
    {
      get { return _Stream.FragmentId; }
    }

    public byte[] GetNextChunk()
    {
      _NextSection = _Stream.Section;
      var data = _Stream.ReadFragment();

      if (data != null && data.Length > 0)
      {
        // Reading from a section other than the saved one sets the count to 1, so offsets start
        // over for the new section.
        if (_LastSavedSection != _NextSection)
          _NotFixedCount = 1;
        else
          _NotFixedCount++;

        _NeedFix = !_LastSavedSection.Equals(_NextSection);

        _DataLength = data.Length;
        return data.Data;
      }

      // A null or empty fragment means the stream is exhausted, so a fix is requested and an empty
      // array is returned.
      _NeedFix = true;
      _DataLength = 0;
      return new byte[0];
    }

    public bool NeedFix { get { return _NeedFix; } }

    public void SavePoint()
    {
      if (_NextSection != _LastSavedSection)
      {
        _LastSavedSection = _NextSection;
        _SavedOFID = 0;
      }
      else
      {
        // Example: _SavedOFID is 10 and the last save reset the count to 1; three more chunks
        // raise it to 4, so the saved ID becomes 10 + 3 = 13.
        _SavedOFID = _SavedOFID + (_NotFixedCount - 1);
      }
      _NotFixedCount = 1;
      _ErrorManager.Log("SavePoint - LastSavedSection: {0}; SavedOFID: {1}", _LastSavedSection, _SavedOFID);
    }

    public void RestorePoint()
    {
      _NextSection = _LastSavedSection;
      if (_Stream != null)
        _Stream.Dispose();
      // The section enum value minus one is passed as the section ID. The count is cleared so the
      // next save covers only chunks read after this restore.
      _Stream= _Getter.GetDataReader((int)_NextSection - 1 , _SavedOFID);
      _NotFixedCount = 0;
      _ErrorManager.Log("RestorePoint - LastSavedSection: {0}; SavedOFID: {1}", _LastSavedSection, _SavedOFID);
    }

    public void Dispose()
    {
      if (_Stream != null)
        _Stream.Dispose();
    }
  }
}
