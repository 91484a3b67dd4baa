/*
 * Exposes one read-only member, SrcVariable, typed as IVariable.
 */
using Garvaren.Interface.Enums;



namespace Garvaren.Interface
{
    public interface ISubStringVariable
    {
        IVariable SrcVariable { get; }
    }
}
