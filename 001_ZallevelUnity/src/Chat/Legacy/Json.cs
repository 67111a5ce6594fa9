using System.Text;

namespace Zallevel.Unity.Chat.Legacy
{
    class Json
	{
		/// <summary>
		/// Returns whether the character at i must be escaped. Surrogates are escaped only when
		/// unpaired; a valid pair stays as is.
		/// </summary>
		static bool NeedEscape(string src, int i)
		{
			char c = src[i];
			return c < 32 || c == '"' || c == '\\'
				// Broken lead surrogate
				|| (c >= '\uD800' && c <= '\uDBFF' &&
					(i == src.Length - 1 || src[i + 1] < '\uDC00' || src[i + 1] > '\uDFFF'))
				// Broken tail surrogate
				|| (c >= '\uDC00' && c <= '\uDFFF' &&
					(i == 0 || src[i - 1] < '\uD800' || src[i - 1] > '\uDBFF'))
				// To produce valid JavaScript
				|| c == '\u2028' || c == '\u2029'
				// Escape "</" for <script> tags
				|| (c == '/' && i > 0 && src[i - 1] == '<');
		}

		static string EscapeString(string src)
		{
			var sb = new StringBuilder();

			int start = 0;
			for (int i = 0; i < src.Length; i++)
				if (NeedEscape(src, i))
				{
					// The unescaped run since the last escape is copied in one append rather than
					// char by char.
					sb.Append(src, start, i - start);
					switch (src[i])
					{
						case '\b': sb.Append("\\b"); break;
						case '\f': sb.Append("\\f"); break;
						case '\n': sb.Append("\\n"); break;
						case '\r': sb.Append("\\r"); break;
						case '\t': sb.Append("\\t"); break;
						case '\"': sb.Append("\\\""); break;
						case '\\': sb.Append("\\\\"); break;
						case '/': sb.Append("\\/"); break;
						default:
							sb.Append("\\u");
							sb.Append(((int)src[i]).ToString("x04"));
							break;
					}
					start = i + 1;
				}
			sb.Append(src, start, src.Length - start);
			return sb.ToString();
		}

        /// <summary>
        /// Turns each rawData value that is an inline JSON object into an escaped JSON string, so
        /// it deserializes into a string field.
        /// </summary>
        public static string FixJsonRawData(string json)
        {
            int fixAt = 0;
            if (!string.IsNullOrEmpty(json))
            {
                //Find rawData item in json
                string rawData = "\"rawData\":";
                while ((fixAt = json.IndexOf(rawData, fixAt)) != -1)
                {
                    int jsonLen = 0;
                    int objStart = 0;
                    int objEnd = 0;
                    bool fixed_ok = false;
                    bool inStr = false;
                    fixAt += rawData.Length;
                    int peek = fixAt;
                    while (peek < json.Length && char.IsWhiteSpace(json[peek])) peek++;
                    if (peek >= json.Length || json[peek] != '{') continue;
                    //Json object is not bounded so we need to find the end of it
                    while (!fixed_ok)
                    {
                        // Braces inside quoted values are not counted. Input that never balances
                        // runs past the end and throws.
                        char ch = json[fixAt + jsonLen];
                        if (inStr)
                        {
                            if (ch == '\\') jsonLen++;
                            else if (ch == '"') inStr = false;
                        }
                        else if (ch == '"') inStr = true;
                        else if (ch == '{') objStart++;
                        else if (ch == '}') objEnd++;
                        jsonLen++;
                        // objEnd > 0 lets leading whitespace before '{' be scanned without ending
                        // early.
                        if (objEnd > 0 && objEnd == objStart)
                        {
                            string jsonObj = json.Substring(fixAt, jsonLen);
                            json = json.Substring(0, fixAt - rawData.Length) + rawData + "\"" + EscapeString(jsonObj) + "\"" + json.Substring(fixAt + jsonLen);
                            // The search resumes from inside the rewritten text. The escaped text
                            // is longer than jsonLen, so part of it is scanned again. A value
                            // that does not start with '{' is left as it is.
                            fixAt += jsonLen;
                            fixed_ok = true;
                        }
                    }
                }
            }

            return json;
        }
    }
}
