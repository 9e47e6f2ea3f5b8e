/*
 * Plain exception carrying a message and an optional inner exception; SpyListener wraps text-only
 * errors in it.
 */
using System;

namespace TalreRix.RepositoryBLL.Interfaces
{
  public class TalreRixInternalException : Exception
  {
    public TalreRixInternalException(string text)
      : base(text)
    {
    }

    public TalreRixInternalException(string text, Exception innerException)
      : base(text, innerException)
    {
    }
  }
}
