// Stand-in for the framework maker's view compiler: the little JSON it reads (its options) and writes (its result).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DotVVM.Compiler
{
    public static class Json
    {
        public static string Write(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            switch (value)
            {
                case null: builder.Append("null"); break;
                case bool b: builder.Append(b ? "true" : "false"); break;
                case string s: WriteString(builder, s); break;
                // Of the number types only int is written; a double, a long or any other number
                // reaches the default case and throws NotSupportedException, even though Parse
                // returns every number as a double.
                case int i: builder.Append(i.ToString(CultureInfo.InvariantCulture)); break;
                // This case has to come before the IEnumerable one, because a dictionary is
                // enumerable too and would otherwise be written as an array of key and value
                // pairs.
                case IDictionary<string, object> dictionary:
                    builder.Append('{');
                    var first = true;
                    foreach (var entry in dictionary)
                    {
                        if (!first) builder.Append(',');
                        first = false;
                        WriteString(builder, entry.Key);
                        builder.Append(':');
                        Write(builder, entry.Value);
                    }
                    builder.Append('}');
                    break;
                case IEnumerable items:
                    builder.Append('[');
                    var firstItem = true;
                    foreach (var item in items)
                    {
                        if (!firstItem) builder.Append(',');
                        firstItem = false;
                        Write(builder, item);
                    }
                    builder.Append(']');
                    break;
                default: throw new NotSupportedException("No JSON for " + value.GetType());
            }
        }

        private static void WriteString(StringBuilder builder, string s)
        {
            builder.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4"));
                        else builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }

        /// <summary>Objects become dictionaries, arrays lists, numbers doubles.</summary>
        public static object Parse(string text)
        {
            var index = 0;
            var value = ParseValue(text, ref index);
            SkipSpace(text, ref index);
            if (index != text.Length) throw new FormatException($"Unexpected '{text[index]}' at {index} in the JSON options.");
            return value;
        }

        private static object ParseValue(string text, ref int index)
        {
            SkipSpace(text, ref index);
            if (index >= text.Length) throw new FormatException("The JSON options end too early.");
            var c = text[index];
            if (c == '{')
            {
                var result = new Dictionary<string, object>();
                index++;
                SkipSpace(text, ref index);
                if (text[index] == '}') { index++; return result; }
                while (true)
                {
                    SkipSpace(text, ref index);
                    var key = ParseString(text, ref index);
                    SkipSpace(text, ref index);
                    Expect(text, ref index, ':');
                    result[key] = ParseValue(text, ref index);
                    SkipSpace(text, ref index);
                    if (text[index] == ',') { index++; continue; }
                    Expect(text, ref index, '}');
                    return result;
                }
            }
            if (c == '[')
            {
                var result = new List<object>();
                index++;
                SkipSpace(text, ref index);
                if (text[index] == ']') { index++; return result; }
                while (true)
                {
                    result.Add(ParseValue(text, ref index));
                    SkipSpace(text, ref index);
                    if (text[index] == ',') { index++; continue; }
                    Expect(text, ref index, ']');
                    return result;
                }
            }
            if (c == '"') return ParseString(text, ref index);
            foreach (var (word, value) in new[] { ("true", (object)true), ("false", false), ("null", null) })
            {
                if (string.CompareOrdinal(text, index, word, 0, word.Length) == 0)
                {
                    index += word.Length;
                    return value;
                }
            }
            var start = index;
            while (index < text.Length && "+-.eE0123456789".IndexOf(text[index]) >= 0) index++;
            if (start == index) throw new FormatException($"Unexpected '{c}' at {index} in the JSON options.");
            return double.Parse(text.Substring(start, index - start), CultureInfo.InvariantCulture);
        }

        private static string ParseString(string text, ref int index)
        {
            Expect(text, ref index, '"');
            var builder = new StringBuilder();
            while (text[index] != '"')
            {
                var c = text[index++];
                if (c != '\\') { builder.Append(c); continue; }
                var escaped = text[index++];
                switch (escaped)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u': builder.Append((char)int.Parse(text.Substring(index, 4), NumberStyles.HexNumber)); index += 4; break;
                    // Any other escaped character stands for itself, so "\/" gives "/" as JSON
                    // says, and escapes JSON does not define, such as "\x", give the bare
                    // character instead of an error.
                    default: builder.Append(escaped); break;
                }
            }
            index++;
            return builder.ToString();
        }

        private static void SkipSpace(string text, ref int index)
        {
            while (index < text.Length && char.IsWhiteSpace(text[index])) index++;
        }

        private static void Expect(string text, ref int index, char c)
        {
            if (index >= text.Length || text[index] != c) throw new FormatException($"Expected '{c}' at {index} in the JSON options.");
            index++;
        }
    }
}
