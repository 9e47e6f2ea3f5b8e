/*
 * Exception for a revision that cannot be found in a repository file. It carries the file name and
 * either the revision GUID or the revision's creation date.
 */
using System;

namespace TalreRix.RepositoryBLL
{
	public class RevisionNotFoundException : Exception
	{
		public readonly string FileName;
        public readonly Guid RevisionId;
        public readonly DateTime RevisionCreationDate;

        public RevisionNotFoundException(string filename, DateTime revCreationDate)
            : base(GetMessage(filename, Guid.Empty, revCreationDate))
        {
            FileName = filename;
            RevisionCreationDate = revCreationDate;
        }

		public RevisionNotFoundException(string filename, Guid revisionGuid)
			: base(GetMessage(filename, revisionGuid, DateTime.MinValue))
		{
			FileName = filename;
			RevisionId = revisionGuid;
		}

        static string GetMessage(string filename, Guid revisionGuid, DateTime creationDate)
        {
            // Only the creation date and the file name appear in the text. The GUID overload
            // passes DateTime.MinValue, so its message shows that minimum date.
            return string.Format("The database backup created on {0} was not found in the {1} file.", creationDate, filename);
        }
	}
}
