/*
 * Serializable variable scope with three explicit values, from 0 to 2.
 */
using System;

namespace Garvaren.Interface.Enums
{
    [Serializable]
    public enum VariableScope
    {
        Global = 0,
        Job = 1,
        Director = 2
    }
}
