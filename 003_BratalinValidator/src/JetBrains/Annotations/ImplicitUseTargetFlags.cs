/*
 * Bit flags where Default equals Itself (1) and WithMembers is 1 | 2 = 3.
 */
namespace JetBrains.Annotations
{
    [System.Flags]
    internal enum ImplicitUseTargetFlags
    {
        Default = Itself,

        Itself = 1,

        Members = 2,

        WithMembers = Itself | Members
    }
}
