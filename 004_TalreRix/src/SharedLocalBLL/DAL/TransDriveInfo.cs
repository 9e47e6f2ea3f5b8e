/*
 * Serializable drive name paired with its System.IO.DriveType.
 */
using System;
using System.IO;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class TransDriveInfo
    {
        public string Name;
        public DriveType Type;
    }
}
