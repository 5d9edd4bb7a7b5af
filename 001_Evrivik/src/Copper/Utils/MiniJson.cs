/*
 * Decodes JSON by recursive descent. JsonDecode starts ParseValue at index 0, and every helper
 * moves one shared index forward by ref and clears one shared ok flag by ref on the first error.
 * ParseValue picks a branch from the first non-blank character and calls itself for object members
 * and array items, so a failure deep inside ends every enclosing loop. JsonDecode accepts the
 * result only if the flag is still set and nothing but whitespace is left.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Copper.Utils
{
	/// <summary>
	/// Reads JSON text into plain objects: Dictionary&lt;string, object&gt;, List&lt;object&gt;,
	/// string, long, double, bool or null. Text that is not valid JSON gives null.
	/// </summary>
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (json == null)
			{
				return null;
			}
			int index = 0;
			bool ok = true;
			object value = ParseValue(json, ref index, ref ok);
			SkipWhite(json, ref index);
			// Trailing text also fails. For "1 2", parsing stops after the 1 and the whitespace at
			// index 2, which is not the length 3, so null is returned.
			return ok && index == json.Length ? value : null;
		}

		private static void SkipWhite(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
			{
				i++;
			}
		}

		private static object ParseValue(string s, ref int i, ref bool ok)
		{
			SkipWhite(s, ref i);
			if (i >= s.Length)
			{
				ok = false;
				return null;
			}
			char c = s[i];
			if (c == '{')
			{
				Dictionary<string, object> obj = new Dictionary<string, object>();
				i++;
				SkipWhite(s, ref i);
				if (i < s.Length && s[i] == '}')
				{
					i++;
					return obj;
				}
				while (ok)
				{
					SkipWhite(s, ref i);
					if (i >= s.Length || s[i] != '"')
					{
						ok = false;
						break;
					}
					string key = ParseString(s, ref i, ref ok);
					SkipWhite(s, ref i);
					if (!ok || i >= s.Length || s[i] != ':')
					{
						ok = false;
						break;
					}
					i++;
					// A repeated key keeps the last value.
					obj[key] = ParseValue(s, ref i, ref ok);
					SkipWhite(s, ref i);
					if (i < s.Length && s[i] == ',')
					{
						i++;
						continue;
					}
					if (i < s.Length && s[i] == '}')
					{
						i++;
						return obj;
					}
					ok = false;
				}
				return null;
			}
			if (c == '[')
			{
				List<object> list = new List<object>();
				i++;
				SkipWhite(s, ref i);
				if (i < s.Length && s[i] == ']')
				{
					i++;
					return list;
				}
				while (ok)
				{
					list.Add(ParseValue(s, ref i, ref ok));
					SkipWhite(s, ref i);
					if (i < s.Length && s[i] == ',')
					{
						i++;
						continue;
					}
					if (i < s.Length && s[i] == ']')
					{
						i++;
						return list;
					}
					ok = false;
				}
				return null;
			}
			if (c == '"')
			{
				return ParseString(s, ref i, ref ok);
			}
			// Word matches a prefix only, so "truex" reads true and stops at x, which the caller
			// then rejects.
			if (Word(s, ref i, "true"))
			{
				return true;
			}
			if (Word(s, ref i, "false"))
			{
				return false;
			}
			if (Word(s, ref i, "null"))
			{
				return null;
			}
			// Any other character reaches ParseNumber. If no number characters follow, the empty
			// text fails both TryParse calls and clears the flag.
			return ParseNumber(s, ref i, ref ok);
		}

		private static bool Word(string s, ref int i, string word)
		{
			if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0)
			{
				i += word.Length;
				return true;
			}
			return false;
		}

		private static string ParseString(string s, ref int i, ref bool ok)
		{
			StringBuilder sb = new StringBuilder();
			i++;
			while (i < s.Length)
			{
				char c = s[i++];
				if (c == '"')
				{
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (i >= s.Length)
				{
					break;
				}
				char e = s[i++];
				switch (e)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						int code;
						if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							ok = false;
							return null;
						}
						sb.Append((char)code);
						i += 4;
						break;
					// Other escapes keep the escaped character itself, so \" gives a quote and \q
					// gives q.
					default: sb.Append(e); break;
				}
			}
			ok = false;
			return null;
		}

		private static object ParseNumber(string s, ref int i, ref bool ok)
		{
			int start = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
			{
				i++;
			}
			string number = s.Substring(start, i - start);
			long whole;
			// Text with no dot or exponent becomes a long, so "12" gives 12L while "1e3" gives
			// 1000.0. A whole number too large for a long, such as 9223372036854775808, falls
			// through to double.
			if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
			{
				return whole;
			}
			double real;
			if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
			{
				return real;
			}
			ok = false;
			return null;
		}
	}
}
