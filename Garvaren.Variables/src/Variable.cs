/*
 * Holds one user variable's settings and moves them to and from a Serializer under fixed key
 * names. A new Variable gets a new Guid and empty or zero values. MakeSameAs copies every
 * property, Id included, so an editor can work on a copy that still counts as the same variable.
 * Load reads the stored values typed by the variable's Type, then seeds CompiledDefaultValue and
 * ValueOnJobStart from the loaded default.
 */
using System;
using System.Globalization;
using Brarimex.Utilities;
using Garvaren.Interface;
using Garvaren.Interface.Enums;

namespace Garvaren.Variables
{
    /// <summary>
    /// A user variable. Field text refers to it as "_v:" plus its Guid (stored) or its name
    /// (displayed).
    /// </summary>
    public class Variable : IVariable, ISerializer
    {
        /// <summary>
        /// DisplayText joins this prefix to the name, so a variable named lot shows as "_v:lot".
        /// </summary>
        const string variableFormat = "_v:";

        public string Name { get; set; }
        public Guid Id { get; set; }
        public VariableScope Global { get; set; }
        public object DefaultValue { get; set; }
        /// <summary>
        /// CompiledDefaultValue and ValueOnJobStart aren't written by Save. Load sets both to the
        /// loaded DefaultValue.
        /// </summary>
        public object CompiledDefaultValue { get; set; }
        public VariableType Type { get; set; }
        public bool EditableOnJobStart { get; set; }
        public object ValueOnJobStart { get; set; }
        public string Prompt { get; set; }
        public object MaxValue { get; set; }
        public object MinValue { get; set; }
        public bool UsedInJob { get; set; }
        /// <summary>
        /// Static line a prompted variable is sent on at job start; 0 when it has none.
        /// </summary>
        public int StaticFieldNumber { get; set; }
        /// <summary>
        /// When set, a preview compile takes the value from the preview database column of the
        /// same name.
        /// </summary>
        public bool DatabasePreview { get; set; }
        public DateTime LastEditTime { get; set; }

        public string DisplayText
        {
            get { return variableFormat + Name; }
        }

        public Variable() : this(VariableType.Undefined)
        {
        }

        public Variable(VariableType type)
        {
            Id = Guid.NewGuid();
            Name = "";
            Global = VariableScope.Job;
            Type = type;
            DefaultValue = "";
            CompiledDefaultValue = "";
            ValueOnJobStart = "";
            Prompt = "";
            // Min and max start as int 0, the same type ReadValue gives them for non-Real types.
            MinValue = 0;
            MaxValue = 0;
            LastEditTime = DateTime.Now;
        }

        public bool IsValid()
        {
            // Enum.IsDefined also rejects a Type that Load cast from an unknown stored number.
            return !string.IsNullOrEmpty(Name) && Type != VariableType.Undefined && Enum.IsDefined(typeof(VariableType), Type);
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: object-typed properties such as DefaultValue refer to
            // the same objects in the clone.
            return MemberwiseClone();
        }

        public void MakeSameAs(Variable variable)
        {
            Name = variable.Name;
            // Copying Id makes the copy count as the same variable wherever Ids are compared, for
            // example in the duplicate-name check of the substring editor.
            Id = variable.Id;
            Global = variable.Global;
            DefaultValue = variable.DefaultValue;
            CompiledDefaultValue = variable.CompiledDefaultValue;
            Type = variable.Type;
            EditableOnJobStart = variable.EditableOnJobStart;
            ValueOnJobStart = variable.ValueOnJobStart;
            Prompt = variable.Prompt;
            MaxValue = variable.MaxValue;
            MinValue = variable.MinValue;
            UsedInJob = variable.UsedInJob;
            StaticFieldNumber = variable.StaticFieldNumber;
            DatabasePreview = variable.DatabasePreview;
            LastEditTime = variable.LastEditTime;
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("id", Id);
            serializer.Write("name", Name);
            serializer.Write("global", (int)Global);
            serializer.Write("type", (int)Type);
            // Values are written as invariant-culture text, so a Real of 1.5 is written "1.5"
            // whatever the current culture.
            serializer.Write("defaultValue", Convert.ToString(DefaultValue, CultureInfo.InvariantCulture));
            serializer.Write("minValue", Convert.ToString(MinValue, CultureInfo.InvariantCulture));
            serializer.Write("maxValue", Convert.ToString(MaxValue, CultureInfo.InvariantCulture));
            serializer.Write("prompt", Prompt);
            serializer.Write("editableOnJobStart", EditableOnJobStart);
            serializer.Write("usedInJob", UsedInJob);
            serializer.Write("staticFieldNumber", StaticFieldNumber);
            serializer.Write("databasePreview", DatabasePreview);
            serializer.Write("lastEditTime", LastEditTime);
        }

        public void Load(Serializer serializer)
        {
            // A missing id gets a fresh Guid, so such a variable gets an identity of its own
            // rather than matching another one.
            Id = serializer.Read("id", Guid.NewGuid());
            Name = serializer.Read("name", "");
            Global = (VariableScope)serializer.Read("global", (int)VariableScope.Job);
            // Type must be read before the values, because ReadValue picks their type from it.
            Type = (VariableType)serializer.Read("type", (int)VariableType.Undefined);
            // The default is read as integral only for Integer and Hex. Min and max always pass
            // true, so they are ints for every non-Real type.
            DefaultValue = ReadValue(serializer, "defaultValue", Type == VariableType.Integer || Type == VariableType.Hex);
            MinValue = ReadValue(serializer, "minValue", true);
            MaxValue = ReadValue(serializer, "maxValue", true);
            Prompt = serializer.Read("prompt", "");
            EditableOnJobStart = serializer.Read("editableOnJobStart", false);
            UsedInJob = serializer.Read("usedInJob", false);
            StaticFieldNumber = serializer.Read("staticFieldNumber", 0);
            DatabasePreview = serializer.Read("databasePreview", false);
            LastEditTime = serializer.Read("lastEditTime", DateTime.MinValue);
            CompiledDefaultValue = DefaultValue;
            ValueOnJobStart = DefaultValue;
        }

        /// <summary>
        /// Values are stored as text and typed by the variable's type: Real as double, the
        /// integral types as int, text types as string.
        /// </summary>
        private object ReadValue(Serializer serializer, string name, bool integral)
        {
            // Real takes priority over the integral flag, so a Real variable's default, min and
            // max are all doubles, and a missing one reads as 0.0.
            if (Type == VariableType.Real)
            {
                return serializer.Read(name, 0.0);
            }
            if (integral)
            {
                return serializer.Read(name, 0);
            }
            return serializer.Read(name, "");
        }
    }
}
