/*
 * Two Find overloads return an IVariable, one by name and one by Guid.
 */
using System;

namespace Garvaren.Interface
{
    public interface IVariableFinder
    {
        IVariable Find(string variableName);
        IVariable Find(Guid variableGuid);
    }
}
