/*
 * Bit flags with one bit per kind; Default combines Access, Assign and
 * InstantiatedWithFixedConstructorSignature into 1 | 2 | 4 = 7.
 */
namespace JetBrains.Annotations
{
    [System.Flags]
    internal enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        Access = 1,

        Assign = 2,

        InstantiatedWithFixedConstructorSignature = 4,

        InstantiatedNoFixedConstructorSignature = 8
    }
}
