/*
 * Helpers for reading a request value, with "" when it is absent, for reading a UTF-8 file, and
 * for splitting a SQL script into statements at semicolons outside single quotes.
 */
namespace Ixlelin.Framework.Util
{
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Web;

	public class ZZGeneral
	{
		public static string XRequest(string cName)
		{
			return HttpContext.Current.Request[cName] ?? "";
		}

		public static StringBuilder ReadStream(string cPath)
		{
			return new StringBuilder(File.ReadAllText(cPath, Encoding.UTF8));
		}

		public static List<string> ParseSqlFile(string cPath)
		{
			List<string> objArray = new List<string>();
			string cText = File.ReadAllText(cPath, Encoding.UTF8);
			bool lQuoted = false;
			int nStart = 0;
			// The loop runs up to and including Length, so text after the last ';' still ends as a
			// statement.
			for(int i=0;i<=cText.Length;i++)
			{
				if(i == cText.Length || (cText[i] == ';' && !lQuoted))
				{
					string cSQL = cText.Substring(nStart, i - nStart).Trim();
					// Blank pieces, as from ";;" or a trailing ';', are dropped.
					if(cSQL != "") objArray.Add(cSQL);
					nStart = i + 1;
				}
				else if(cText[i] == '\'')
				{
					// A doubled quote flips the flag twice, so in 'it''s;' the ';' is still inside
					// quotes.
					lQuoted = !lQuoted;
				}
			}
			return objArray;
		}
	}
}
