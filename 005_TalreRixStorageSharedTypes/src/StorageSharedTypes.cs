/*
 * Defines a serializable response that adds an array of disk details to a string operation result.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TalreRix.StorageSharedTypes
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            
        }
    }
    [Serializable]
    public class StartUploadRevisionResponseString : OperationResultString
    {
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public DiskInfo[] RepositoryDiskIds { get; set; }
    }
}
