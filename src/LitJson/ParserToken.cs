namespace LitJson
{
	/// <summary>
	/// None starts at Char.MaxValue + 1 = 65536, so token codes never collide with character codes.
	/// </summary>
	internal enum ParserToken {
		// Lexer tokens (see section A.1.1. of the manual)
		None        = System.Char.MaxValue + 1,
		Number,
		True,
		False,
		Null,
		CharSeq,
		Char,

		// Parser Rules (see section A.2.1 of the manual)
		Text,
		Object,
		ObjectPrime,
		Pair,
		PairRest,
		Array,
		ArrayPrime,
		Value,
		ValueRest,
		String,

		// End of input token
		End,

		// The empty rule
		Epsilon
	}
}
