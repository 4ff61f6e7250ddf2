/*
 * Declares seven comparison operators for filter conditions, from Equal to Contains.
 */
namespace BelvoNor.Oom
{
    public enum OomFilterCondition
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEq,
        Lower,
        LowerEq,
        Contains
    }
}
