/*
 * Splits a packed SQL Server version integer into major (top byte), minor (next byte) and build
 * (low 16 bits); for example, 0x0A0009C4 gives 10.0.2500.
 */
using System;
using System.Data.SqlClient;

namespace TalreRix.SharedLocalBLL
{
    public static class SqlServerVersion
    {
        public static Version GetVersion(int fullversion)
        {
            return new Version(
                (fullversion >> 24) & 0xFF,
                (fullversion >> 16) & 0xFF,
                (fullversion) & 0xFFFF
                );
        }
    }
}
