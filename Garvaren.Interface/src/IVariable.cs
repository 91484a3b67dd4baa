/*
 * Variable contract extending ICloneable, so implementers also supply Clone. Its scope is typed
 * VariableScope but named Global, and the default, start, minimum and maximum values are plain
 * object, so the interface fixes none of their runtime types.
 */
using System;
using Garvaren.Interface.Enums;



namespace Garvaren.Interface
{
    public interface IVariable : ICloneable
    {
        string Name { get; set; }
        Guid Id { get; set; }
        VariableScope Global { get; set; }
        object DefaultValue { get; set; }
        object CompiledDefaultValue { get; set; }
        VariableType Type { get; set; }
        string DisplayText { get; }
        bool EditableOnJobStart { get; set; }
        object ValueOnJobStart { get; set; }
        string Prompt { get; set; }
        object MaxValue { get; set; }
        object MinValue { get; set; }
        bool UsedInJob { get; set; }
        bool IsValid();
    }
}
