/*
 * Defines the serializable revision-list result and a second result type built from it. The second
 * type copies the error fields and converts each serializable revision into a LocalRevisionInfo. A
 * null input list becomes an empty array, so Revisions is never null there.
 */
using System;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
    public class RevisionListQueryResult : ServiceQueryResult
	{
		public SerializableLocalRevisionInfo[] Revisions;
	}

    /// <summary>
    /// Not marked Serializable, unlike the type it converts from.
    /// </summary>
    public class RevisionListQueryResult2 : ServiceQueryResult
    {
        public LocalRevisionInfo[] Revisions;

        public RevisionListQueryResult2(RevisionListQueryResult result)
        {
            Error = result.Error;
            FailReason = result.FailReason;
            Revisions = Convert(result.Revisions);
        }

        private LocalRevisionInfo[] Convert(SerializableLocalRevisionInfo[] inputList)
        {
            if (inputList == null)
                return new LocalRevisionInfo[]{};
            
            var output = new LocalRevisionInfo[inputList.Length];
            for (int i = 0; i < inputList.Length; i++)
                output[i] = new LocalRevisionInfo(inputList[i]);
            return output;
        }
    }
}
