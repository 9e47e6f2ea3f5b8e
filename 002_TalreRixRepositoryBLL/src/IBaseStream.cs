using System;

namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// Base of the readable and writable stream chain links; a link disposes the one it wraps.
	/// </summary>
	public interface IBaseStream : IDisposable
	{
	}
}
