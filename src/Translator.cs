/*
 * Looks up user-visible text by key in one fixed dictionary and ignores the language argument. A
 * key with no entry comes back unchanged, so a missing text shows as its key instead of failing.
 * The function descriptions, under keys such as "fwrite" and "exportData.CSV", are reached the
 * same way.
 */
using System.Collections.Generic;
using SMath.Manager;

namespace DataExchange
{
	/// <summary>
	/// The plug-in's user-visible strings. Only English is held, so every language gets the
	/// English text.
	/// </summary>
	public static class Translator
	{
		static readonly Dictionary<string, string> english = new Dictionary<string, string> {
			{ "file_tex", "XeLaTeX document" },
			{ "file_odt", "OpenDocument text" },
			{ "options", "Options" },
			{ "OK", "OK" },
			{ "image_math", "Save formulas as images" },
			{ "image_text", "Save texts as images" },
			{ "evaluate_equations", "Evaluate equations" },
			{ "text_language", "Text language" },
			{ "definition_symbol", "Definition symbol" },
			{ "formula_enumeration", "Formula enumeration" },
			{ "numbered", "numbered" },
			{ "unnumbered", "unnumbered" },
			{ "fwrite", "Writes data as text to a file; mode \"w\" replaces the file (default), \"a\" appends. Returns the file's path." },
			{ "exportData.CSV", "Writes a matrix to a CSV file, cells separated by \",\" or the given separator. Returns the file's path." },
			{ "exportData.ODF", "Writes an expression to an OpenDocument formula file, as typed or evaluated when the third argument is not 0. Returns the file's path." },
			{ "exportData.ODS", "Writes a matrix to an OpenDocument spreadsheet, on \"Sheet1\" or the given sheet. Returns the file's path." },
			{ "importData.ODS", "Reads a sheet of an OpenDocument spreadsheet into a matrix: the used area, from the first cell (\"B2\") on, or the block from first to last cell." }
		};

		/// <summary>
		/// For example "options" gives "Options" and "nosuchkey" gives "nosuchkey"; a null key
		/// throws from Dictionary.TryGetValue.
		/// </summary>
		public static string GetString(string key, string language)
		{
			string text;
			return english.TryGetValue(key, out text) ? text : key;
		}

		/// <summary>
		/// Both the profile and its CurrentLanguage are dereferenced, so neither may be null.
		/// </summary>
		public static string GetString(string key, SessionProfile sessionProfile)
		{
			return GetString(key, sessionProfile.CurrentLanguage.Abbr);
		}
	}
}
