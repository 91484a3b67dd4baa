using Garvaren.Interface;
using Garvaren.Interface.Enums;

namespace Garvaren.Variables
{
    /// <summary>
    /// A substring variable bound to the variable it is taken from, so the controller can
    /// evaluate its formula (DefaultValue) against the source's value at job run time.
    /// </summary>
    public class SubStringVariable : Variable, ISubStringVariable
    {
        public IVariable SrcVariable { get; private set; }

        public SubStringVariable(Variable variable, IVariable srcVariable)
        {
            MakeSameAs(variable);
            SrcVariable = srcVariable;
            Type = VariableType.InlineSubStringJobRuntime;
        }
    }
}
