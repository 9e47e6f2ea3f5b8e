/*
 * Inner is zero, so default(JoinType) is Inner, not None.
 */
namespace TalreRix.AgentBLL.DAL.Factories
{
    public enum JoinType
    {
        Inner,
        Left,
        None
    }
}
