/*
 * Declares an empty internal class that has no members.
 */
using V4Communications;

namespace LorneZo.Utilities
{
    class Compiler
    {
    }
}
