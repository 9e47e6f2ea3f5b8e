// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): how SqlCeEngine.Repair
// treats rows it cannot read.
namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        /// <summary>Copies every row that can still be read, table by table and row by row.</summary>
        RecoverAllPossibleRows
    }
}
