/*
 * Plain record pairing a stored text value with its id, hash and type.
 */
using System;
using TalreRix.SharedLocalBLL.Utils;

namespace TalreRix.SharedLocalBLL.DAL
{
	public class LargeTextsDb
	{
		public int Id;
		public int Hash;
		public LargetTextType Type;
		public string Value;
	}
}
