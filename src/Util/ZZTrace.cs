/*
 * Writes errors as "file: message" to standard error; the exception overload puts the exception
 * type's name before its message, e.g. "a.cs: IOException: denied".
 */
namespace Ixlelin.Framework.Util
{
	using System;

	public class ZZTrace
	{
		public static void Error(string cFile, string cMessage)
		{
			Console.Error.WriteLine(cFile + ": " + cMessage);
		}

		public static void Error(string cFile, Exception e)
		{
			Error(cFile, e.GetType().Name + ": " + e.Message);
		}
	}
}
