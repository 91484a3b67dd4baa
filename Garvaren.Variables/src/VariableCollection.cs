using System;
using System.Collections.Generic;
using Brarimex.Utilities;
using Garvaren.Interface;

namespace Garvaren.Variables
{
    /// <summary>
    /// Variables kept in order; saved as a "variables" section of "variable" items.
    /// </summary>
    public class VariableCollection : List<Variable>, ISerializer
    {
        const string variableFormat = "_v:";

        public void Load(Serializer serializer)
        {
            Clear();
            foreach (Variable variable in serializer.ReadCollection("variables", "variable", typeof(Variable)))
            {
                Add(variable);
            }
        }

        public void Save(Serializer serializer)
        {
            serializer.WriteCollection("variables", "variable", GetEnumerator());
        }

        /// <summary>
        /// Finds a variable by name; the "_v:" prefix of field text is allowed.
        /// </summary>
        public IVariable Find(string variableName)
        {
            if (variableName.StartsWith(variableFormat))
            {
                variableName = variableName.Substring(variableFormat.Length);
            }
            return Find(v => v.Name == variableName);
        }

        public Variable Find(Guid variableGuid)
        {
            return Find(v => v.Id == variableGuid);
        }

        public bool Contains(Guid variableGuid)
        {
            return Exists(v => v.Id == variableGuid);
        }

        public bool ContainsVariablesWithUserPrompt()
        {
            return Exists(v => v.EditableOnJobStart);
        }
    }
}
