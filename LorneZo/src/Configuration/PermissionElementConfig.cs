/*
 * Stores one permission element with its required level, defaulting to DateTime at Operator, and
 * round-trips both as enum names through the serializer.
 */
using System;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
    public class PermissionElementConfig : ISerializer
    {
        public PermissionElement Element { get; set; }
        public PermissionLevel Level { get; set; }

        public PermissionElementConfig()
        {
            Element = PermissionElement.DateTime;
            Level = PermissionLevel.Operator;
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("Element", Element.ToString());
            serializer.Write("Level", Level.ToString());
        }

        public void Load(Serializer serializer)
        {
            // Parsing ignores case; a stored name matching no enum member makes Enum.Parse throw
            // ArgumentException rather than fall back to the default.
            Element = (PermissionElement)Enum.Parse(typeof(PermissionElement), serializer.Read("Element", PermissionElement.DateTime.ToString()), true);
            Level = (PermissionLevel)Enum.Parse(typeof(PermissionLevel), serializer.Read("Level", PermissionLevel.Operator.ToString()), true);
        }
        
    }
}
