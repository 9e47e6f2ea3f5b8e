/*
 * Base for storages that write repository data in 8192-byte blocks. It maps stream positions to
 * 1-based block IDs through _Writer and exposes the current fragment from _RepoDataWriter.
 * Subclasses supply SaveData and must assign both writers before these properties are read.
 */
using System;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Interfaces;
using System.IO;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL.IO
{
  public abstract class BaseFileStorage:IFileStorage, IDisposable
  {
    #region Fields
    protected BinaryWriter _Writer;
    protected RepoDataWriter _RepoDataWriter;
    #endregion

    #region Methods


    #region IFileStorage Members
    public abstract void SaveData(byte[] data, int length, byte[] hash);
    #endregion
    #endregion


    #region IFileStorage Members

    public virtual int NextBlockID
    {
        // Position 0 is block 1, and positions 8192 to 16383 are block 2.
        get { return (int) (_Writer.BaseStream.Position/8192L) + 1;}
        // The setter is the inverse of the getter. Setting ID n moves to the start of block n.
        set { _Writer.BaseStream.Position = ((long)value - 1)*8192; }
    }

    public long FragmentLength
    {
      get { return _RepoDataWriter.FragmentLength; }
    }

    public int FragmentStartBlockID
    {
      get { return (int)((_RepoDataWriter.FragmentStartPos + 1) / 8192L) + 1; }
    }

    #endregion

    #region IDisposable Members

    public virtual void Dispose()
    {
      // Dispose closes only _Writer and nulls it, so a second call does nothing.
      if (_Writer!=null)
      {
        _Writer.Close();
        _Writer = null;
      }
    }

    #endregion
  }
}
