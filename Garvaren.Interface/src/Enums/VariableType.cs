/*
 * Serializable flags enum of powers of two, so types combine; Undefined is zero.
 */
using System;
namespace Garvaren.Interface.Enums
{
	[Flags, Serializable]
	public enum VariableType
	{
		Undefined = 0,
		Integer = 1,
		Real = 2,
		Alphanumeric = 4,
		Bitmap = 8,
		Hex = 16,
		SubString = 32,
		JobVariable = 64,
		InlineSubStringJobRuntime = 128
	}
}
