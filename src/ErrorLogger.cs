/*
 * Collects exceptions in a static, process-wide list and writes their messages and stack traces to
 * errors.log on request.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TetrisClient
{
	public class ErrorLogger
	{
		private static readonly List<Exception> Errors = new List<Exception>();

		public static void AddError(Exception ex)
		{
			Errors.Add(ex);
		}

		public static void SaveLog()
		{
			// The relative path puts the file in the current working directory and overwrites any
			// earlier log.
			var writer = new StreamWriter("errors.log");
			for (int i = 0; i < Errors.Count; i++)
			{
				writer.WriteLine(Errors[i].Message);
				writer.WriteLine(Errors[i].StackTrace);
			}
			writer.Close();
		}
	}
}
