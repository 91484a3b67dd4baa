/*
 * Defines a substring operation (LEFT, RIGHT, MID or MID2) over a named variable's job-start
 * value. It can be built from parts, or parsed from text such as "[MID2(_v:name,3,4)]", and
 * ToString writes it back in that form. Each Run overload finds the source variable its own way,
 * turns ValueOnJobStart into a string and passes it to InnerRun, which checks bounds and slices. A
 * failed lookup or bad bounds returns the text "invalid parameters" instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brarimex;
using Brarimex.Constants;
using Garvaren.Interface;

namespace Garvaren.Variables
{
	public class SubStringFunc
	{
		public SSTYPE Function { get; set; }
		public string SrcVariable { get; set; }
		public int Value1 { get; set; }
		public int Value2 { get; set; }

		/// <summary>
		/// Prefix that marks a variable reference; the constructor and TryParse strip it, so
		/// SrcVariable holds the bare name, and ToString adds it back.
		/// </summary>
		const string variableFormat = "_v:";

		public SubStringFunc(SSTYPE func, string srcVariable, int val1, int val2)
		{
			Function						= func;
			SrcVariable				= srcVariable;
			if (SrcVariable.StartsWith(variableFormat))
			{
				SrcVariable = SrcVariable.Remove(0, variableFormat.Length);
			}
			Value1					= val1;
			Value2					= val2;
		}

		public SubStringFunc(string str)
		{
			if (!TryParse(str))
			{
				throw new ArgumentException("Cannot parse the string " + str);
			}
		}

		public override string ToString()
		{
			// Value2 is printed only for MID2, so LEFT on x with 3 gives "[LEFT(_v:x,3)]".
			return string.Format("[{0}({1}{2},{3}{4})]", Function, variableFormat, SrcVariable, Value1,
				(Function == SSTYPE.MID2 ? "," + Value2.ToString() : ""));
		}

		public bool Validate()
		{
			return SrcVariable != null;
		}
		public string Run(IVariableFinder finder)
		{

		    IVariable var = finder.Find(SrcVariable);
			if (var == null)
			{
				return "invalid parameters";
			}
			string srcString = var.ValueOnJobStart.ToString();
		    return InnerRun(srcString);
		}

	    private string InnerRun(string str)
	    {
	        // Value1 is checked against the length for every function; on "abcde", LEFT 5 returns
	        // the whole string and LEFT 6 returns the error text.
	        if (Value1 < 0 || Value1 > str.Length)
	        {
	            return "invalid parameters";
	        }
	        switch (Function)
	        {
	            case SSTYPE.LEFT:
	                return str.Substring(0, Value1);
	            case SSTYPE.RIGHT:
	                // RIGHT 2 on "abcde" starts at index 3, giving "de".
	                return str.Substring(str.Length - Value1);
	            case SSTYPE.MID:
	                // MID 1 on "abcde" gives "bcde"; a Value1 equal to the length gives "".
	                return str.Substring(Value1);
	            case SSTYPE.MID2:
	                // Keeps Value1 plus Value2 within the string: on "abcde", (1,4) gives "bcde"
	                // and (1,5) is rejected.
	                if (Value2 > str.Length - Value1)
	                {
	                    return "invalid parameters";
	                }
	                return str.Substring(Value1, Value2);

	            default:
	                throw new NotImplementedException("SubString function " + Function + " is not implemented");
	        }
	    }

	    public string Run(List<Variable> col)
		{
			// Takes the first variable whose name matches exactly.
			Variable var = col.Find(v => v.Name == SrcVariable);
			if (var == null)
			{
                return "invalid parameters";
            }
			string srcString = var.ValueOnJobStart.ToString();
		    return InnerRun(srcString);
		}
        public string Run(IVariable srcVar)
        {
            System.Diagnostics.Trace.Assert(srcVar.Name == SrcVariable);
            string srcString = srcVar.ValueOnJobStart.ToString();
            return InnerRun(srcString);
        }
		public bool TryParse(string str)
		{
			// Every space is removed, including any inside the variable name, so "[ LEFT ( _v:x ,
			// 3 ) ]" parses like the compact form.
			str = str.Trim().DeleteAll(' ');

			if (!str.StartsWith("["))
			{
				return false;
			}

			int pos = "[".Length;
			int end = str.IndexOf("(", pos);
			if (end == -1)
			{
				return false;
			}
			string funcStr = str.Substring(pos, end - pos).Trim().ToUpper();
			// Enum.Parse throws on an unknown name instead of returning false, and Function is
			// already set if a later check fails.
			this.Function = (SSTYPE)Enum.Parse(typeof(SSTYPE), funcStr);

			pos = end + "(".Length;
			end = str.IndexOf(")", pos);
			// The first ")" must be the one directly before the closing "]" at the end.
			if (end == -1 || !str.EndsWith(")]") || str.IndexOf(")]") != end)
			{
				return false;
			}

			string[] vals = str.Substring(pos, end - pos).Split(',');
			// Name and Value1 are required; any further values are ignored unless the function is
			// MID2.
			if (vals.Length < 2)
			{
				return false;
			}
			if (!vals[0].StartsWith(variableFormat))
			{
				return false;
			}
			this.SrcVariable = vals[0].Substring(variableFormat.Length);

			int val;
			if (!vals[1].TryParseToInt32(out val))
			{
				return false;
			}
			else
			{
				this.Value1 = val;
			}

			if (funcStr == "MID2")
			{
				if (vals.Length != 3)
				{
					return false;
				}
				if (!vals[2].TryParseToInt32(out val))
				{
					return false;
				}
				else
				{
					this.Value2 = val;
				}
			}

			return true;
		}
	}


	public static class StringExtension
	{
		public static string DeleteAll(this string str, char ch)
		{
			var sb = new StringBuilder();
			foreach (char c in str)
			{
				if (c != ch) sb.Append(c);
			}
			return sb.ToString();
		}

		public static bool TryParseToInt32(this string str, out int val)
		{
			try
			{
				// A parse exception becomes false with val set to 0.
				val = int.Parse(str);
				return true;
			}
			catch (System.Exception)
			{
				val = 0;
				return false;
			}
		}
	}
}
