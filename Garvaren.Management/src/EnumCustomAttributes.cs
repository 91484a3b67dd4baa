using System;
using System.Reflection;

namespace Garvaren.Management
{
    /// <summary>     
    /// A custom attribute that defines a textual representation of an Enum.     
    /// </summary>     
    /// <example>This example shows how to use the Text attribute on an Enum.     
    /// <code>     
    /// <para>public enum MyEnum</para>     
    /// <para>{</para>     
    /// <para>     
    /// // Use the Text attribute to declare a textual representation of the Enum value      
    /// [Text("Value 2  - The Second Value!")]     
    /// Value2,      
    /// } 
    /// </code>     
    /// </example>     
    public class TextRepAttribute : Attribute 
    {     
        public readonly string Text;
        /// <summary>     
        /// Create a new Text attribute     
        /// </summary>     
        /// <param name="text">The textual representation of the Enum value.</param>     
        public TextRepAttribute( string text )     
        {       
            this.Text = text;     
        } 
    }
 
    /// <summary>     
    /// Utility class that processes Text attributes on Enums.     
    /// </summary>     
    /// <example>This example shows how to get the textual representation of an Enum.     
    /// <code>     
    /// string text = EnumCustomAttributes.GetText( MyEnum.Value2 );     
    /// // text now contains "Value 2  - The Second Value!" 
    /// </code>     
    /// </example>     
    public class EnumCustomAttributes     
    {
        /// <summary>     
        /// Gets an Enum's textual representation (see Text attribute).     
        /// </summary>     
        /// <param name="e">The Enum value to get the text for.</param>     
        /// <returns>The Enum text or, if no Text attribute was present, the string     
        /// representation of the Enum value.</returns>     
        public static string GetDescription( Enum e )     
        {         
            string description = "";         
            MemberInfo[] memInfo = e.GetType().GetMember( e.ToString() );         
            // Length is 1 only for a single named member. A combined flags value or an undefined
            // number finds no member and falls back below.
            if( memInfo != null && memInfo.Length == 1 ) {
                object[] customAttributes = memInfo[0].GetCustomAttributes( typeof( TextRepAttribute ), false );
                if( customAttributes.Length == 1 )
                    description = ((TextRepAttribute) customAttributes[0]).Text;             
            }         

            // An empty Text attribute also falls back to the name. For an undefined value GetName
            // returns null.
            if (description == "")
                description = Enum.GetName(e.GetType(), e);

            return description;     
        } 
 
        /// <summary>     
        /// Gets an Enum from its text representation.     
        /// </summary>     
        /// <param name="text">The text to get the Enum for.</param>     
        /// <param name="enumType">The Enum type to look in.</param>     
        /// <returns>The Enum the text corresponds to.</returns>     
        public static object GetEnumValue( string text, Type enumType )     
        {         
            // The first member whose Text matches exactly (case-sensitive) wins. Duplicate texts
            // therefore resolve to the earlier member.
            foreach( MemberInfo info in enumType.GetMembers() )
            {
                object[] customAttributes = info.GetCustomAttributes( typeof( TextRepAttribute ), false );
                if( customAttributes.Length == 1 )
                    if( ((TextRepAttribute) customAttributes[0]).Text == text )
                        return Enum.Parse( enumType, info.Name );
            }         
            // no enum value with such text attribute found         
            throw new ArgumentOutOfRangeException( "text", text, "The text passed does not correspond to an attributed enum value" );     
        }
    }     
}
