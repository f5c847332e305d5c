using System.Collections;

namespace AddSNCConfig
{
	/// <summary>
	/// An enumerator that allows easy parsing of the parameters of a command-line based upon some delimiter, with peek capability.
	/// </summary>
	public class TokenEnumerator
	{
		/// <summary>
		/// Constructor takes an array of strings as tokens; empty strings are skipped.
		/// </summary>
		/// <param name="tokens"></param>
		public TokenEnumerator(string [] tokens)
		{
			// Empty strings from consecutive delimiters are dropped here, so callers never see ""
			// tokens.
			ArrayList al = new ArrayList();
			
			foreach(string token in tokens)
			{
				if(token.Length > 0)
					al.Add(token);
			}
			
			this.tokens = (string [])al.ToArray(typeof(string));
			this.index = 0;
		}

		/// <summary>
		/// Gets the next token in the list of tokens.  This function is NOT idempotent, 
		/// it will modify the enumerator!  If you do not wish to modify the enumerator,
		/// you should call PeekNextToken.
		/// </summary>
		/// <returns>The next token in the list of tokens.</returns>
		public string GetNextToken()
		{
			// Past the end both methods return null rather than throwing; callers test
			// HasMoreTokens or null.
			if(index >= tokens.Length)
				return null;

			return tokens[index++];
		}

		/// <summary>
		/// Gets the next token in the list, and does NOT modify the enumerator.
		/// </summary>
		/// <returns>The next token in the list, or NULL if none is available.</returns>
		public string PeekNextToken()
		{
			// Reads at the current index without advancing, so a peek followed by GetNextToken
			// returns the same token.
			int lookahead = this.index;
			
			if(lookahead >= tokens.Length)
				return null;

			return tokens[lookahead];
		}

		/// <summary>
		/// Determines whether there exist more tokens in the tokenized list.
		/// </summary>
		public bool HasMoreTokens	{ get { return this.index < this.tokens.Length; } }

		/// <summary>
		/// An array of all tokens that we enumerate.
		/// </summary>
		private string [] tokens;

		/// <summary>
		/// Stores our index into the array, allows us to determine the 'current' or 'next' item.
		/// </summary>
		private int index;
	}
}
