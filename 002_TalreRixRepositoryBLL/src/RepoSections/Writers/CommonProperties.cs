/*
 * Keeps a revision list's fullness flag, revision count and two table offsets, loaded from a
 * record keyed by field number.
 */
using System.Collections.Generic;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
	/// <summary>
	/// Общие свойства списка редакций
	/// </summary>
	public class CommonProperties
	{
		public int CurrentListRevCount;
		public bool IsFull;
		public long CloneTableOffset;
		public long NextTableOffset;

		public void Init(Dictionary<byte, object> record)
		{
			// Field 2 must hold a boxed short, so it is unboxed as short before widening; unboxing
			// it straight to int would throw.
			CurrentListRevCount = (short)record[2];
			IsFull = (bool)record[1];
			CloneTableOffset = (long)record[3];
			NextTableOffset = (long)record[4];
		}

		public CommonProperties Clone()
		{
			return new CommonProperties()
			{
				IsFull = IsFull,
				CurrentListRevCount = CurrentListRevCount,
				CloneTableOffset = CloneTableOffset,
				NextTableOffset = NextTableOffset
			};
		}
	}
}
