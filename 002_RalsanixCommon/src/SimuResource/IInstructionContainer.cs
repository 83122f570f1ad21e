/*
 * Instruction format and kind enums in which several names alias one value, e.g. XF3a equals XF0
 * and FunctionCall equals OP.
 */
namespace Ralsanix.Common.SimuResource
{
	public enum InstructionFormatType
	{
		XF0 = 0,
		XF1 = 1,
		CF  = 4,
		Unknown = 5,
		XF14 = CF,
		XF3a = XF0,
		XFb = XF1,
		XF40 = 2
	}

	public enum InstructionType
	{
		UVAR = 0,
		SVAR = 1,
		CONST = 2,
		OP = 3,
		Variable = UVAR,
		Parameter = UVAR,
		Argument = SVAR,
		BitAssignment = CONST,
		Operator = OP,
		FunctionCall = OP
	}
}
