/*
 * Ranks password strength in five ascending levels, starting at zero.
 */
namespace TalreRix.GuiTool.Engine
{
    public enum PasswordStrength
    {
        VeryWeak = 0,
        Weak = 1,
        Good = 2,
        Strong = 3,
        VeryStrong = 4,
    }
}
