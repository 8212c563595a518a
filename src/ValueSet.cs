/*
 * Declares ValueSet, an interface with no members, in the Medium namespace.
 */
namespace Medium
{
    interface ValueSet
    {
    }
}
