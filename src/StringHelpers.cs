/*
 * Adds extension methods for hashing, null-safe string checks, regex extraction from JSON and HTML
 * text, form-style encoding and Newtonsoft.Json conversions. Most of the extractors return ""
 * rather than throwing when nothing matches. regexValueAtt runs its result through
 * toPostDataEncode by default, and contains is null-safe on the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

public static class StringHelpers
{
    public static string toMD5(this string input)
    {
        using (MD5 md5 = MD5.Create())
        {
            // The UTF-8 bytes are hashed and written as 32 lowercase hex characters.
            return string.Join("", md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(x => x.ToString("x2")));
        }
    }

    public static bool isNumber(this string str)
    {
        // All is true for an empty sequence, so "" counts as a number, while "-5" and "1.5" do
        // not.
        return str.All(char.IsDigit);
    }

    public static int triTuyetDoi(this int value)
    {
        // Math.Abs throws OverflowException for int.MinValue.
        return Math.Abs(value);
    }
    
    public static string deleteUnicode(this string text)
    {
        string decode = Regex.Unescape(text);
        return decode;
    }

    public static string toString(this string text)
    {
        if (text == null)
        {
            return "";
        }
        return text;
    }

    public static bool empty(this string text)
    {
        if (text == null || text == "")
        {
            return true;
        }
        return false;
    }

    public static bool empty(this List<string> list)
    {
        return list == null || list.Count == 0;
    }

    /// <summary>
    /// Splits on the whole separator and keeps empty parts.
    /// </summary>
    public static string[] split(this string text, string separator)
    {
        return text.Split(new[] { separator }, StringSplitOptions.None);
    }

    public static bool contains(this string text, string sub)
    {
        if (text == null)
        {
            return false;
        }
        // A null text gives false, but a null sub still throws from string.Contains.
        return text.Contains(sub);
    }
    
    public static string decodeUTF8(this string text)
    {
        // Undoes text that was decoded with Encoding.Default when its bytes were UTF-8; characters
        // Encoding.Default cannot represent are lost.
        byte[] bytes = Encoding.Default.GetBytes(text);
        return Encoding.UTF8.GetString(bytes);
    }


    public static string toPostDataEncode(this string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return data;
        }
        // Replacements run in array order, and the order matters. "%" goes first so that escapes
        // added later are not escaped again, and "+" comes before space becomes "+". "\r" is
        // dropped, "\n" becomes %0A and every %0A then becomes %0D%0A, so "a b\r\n" becomes
        // "a+b%0D%0A". Characters not listed, such as letters and digits, pass through unchanged.
        string[] encode = {"%", "%25",
                      "+", "%2B",
                      " ", "+",
                      "\"", "%22",
                      "#", "%23",
                      "$", "%24",
                      "&", "%26",
                      "'", "%27",
                      "(", "%28",
                      ")", "%29",
                      ",", "%2C",
                      "/", "%2F",
                      ":", "%3A",
                      ";", "%3B",
                      "<", "%3C",
                      "=", "%3D",
                      ">", "%3E",
                      "?", "%3F",
                      "@", "%40",
                      "[", "%5B",
                      "\\", "%5C",
                      "]", "%5D",
                      "^", "%5E",
                      "`", "%60",
                      "{", "%7B",
                      "|", "%7C",
                      "}", "%7D",
                      "~", "%7E",
                      "\x0100", "%c4%80",
                      "\x0101", "%c4%81",
                      "\x0112", "%c4%92",
                      "\x0113", "%c4%93",
                      "\x012A", "%c4%aa",
                      "\x012B", "%c4%ab",
                      "\x014C", "%c5%8c",
                      "\x014D", "%c5%8d",
                      "\x016A", "%c5%aa",
                      "\x016B", "%c5%ab",
                      "\r", "",
                      "\n", "%0A",
                      "%0A", "%0D%0A",
                      "\t", "%09",
                      "!", "%21" };
        // Entries are pairs: the even index is the search text and the next index is its
        // replacement.
        for (int i = 0; i < encode.Length; i += 2)
        {
            data = data.Replace(encode[i], encode[i + 1]);
        }
        return data;
    }

    public static string regexJson(this string text, string key)
    {
        // Matches only "key":"value" with no space after the colon. The lazy group stops at the
        // first quote, so an escaped quote cuts the value short, and key is read as a regex
        // pattern.
        string pattern = "\"" + key + "\":\"(.*?)\"";
        string result = Regex.Match(text, pattern).Groups[1].Value;
        return result;
    }

    public static void toHtmlFile(this string text, string path = "temp.html")
    {
        // Overwrites the file; the default relative path resolves against the current directory.
        System.IO.File.WriteAllText(path, text);
    }

    public static Dictionary<string, object> toDictionary(this string text)
    {
        Dictionary<string, object> dictnull = new Dictionary<string, object>();
        try
        {
            // Nested objects and arrays come back as JObject and JArray values. Invalid JSON gives
            // the empty dictionary below.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(text);

        }
        catch { }
        return dictnull;
    }

    public static dynamic toDynamic(this string text)
    {
        try
        {
            dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(text);
            return obj;
        }
        catch { }
        return null;
    }

    public static Dictionary<string, object> toDictionary(this Newtonsoft.Json.Linq.JToken token)
    {
        Dictionary<string, object> dictnull = new Dictionary<string, object>();
        if (token.Type == Newtonsoft.Json.Linq.JTokenType.Object)
        {
            // Arrays and plain values are not converted and give an empty dictionary.
            return token.ToObject<Dictionary<string, object>>();
        }
        return dictnull;
    }

    public static Dictionary<string, object> toDictionary(this object gpm_map)
    {
        // The object is first serialized into a JToken, so only what Newtonsoft serializes ends up
        // in the dictionary.
        var jsonToken = Newtonsoft.Json.Linq.JToken.FromObject(gpm_map);
        Dictionary<string, object> dictnull = new Dictionary<string, object>();
        if (jsonToken.Type == Newtonsoft.Json.Linq.JTokenType.Object)
        {
            return jsonToken.ToObject<Dictionary<string, object>>();
        }
        return dictnull;
    }

    public static Newtonsoft.Json.Linq.JToken toJToken(this object gpm_map)
    {
        return Newtonsoft.Json.Linq.JToken.FromObject(gpm_map);
    }

    public static string regexValueAtt(this string html, string name, bool encodedata = true)
    {
        // First looks for name before value; if that fails, it searches from the right for value
        // before name. Because . does not match newlines, both must be on the same line. name is
        // read as a regex pattern.
        string result = Regex.Match(html, @"name=""" + name + @""".*?value=""(.*?)""").Groups[1].Value;
        if(result == "")
        {
            result = Regex.Match(html, @"value=""(.*?)"".*?name=""" + name + @"""", RegexOptions.RightToLeft).Groups[1].Value;
        }
        if (encodedata)
        {
            result = result.toPostDataEncode();
        }
        return result;
    }

    public static string regexJsonNumber(this string text, string key)
    {
        // Only unsigned integers directly after the colon match, so "-3", "1.5" or a space before
        // the number give "".
        string pattern = "\"" + key + "\":(\\d+)";
        string result = Regex.Match(text, pattern).Groups[1].Value;
        return result;
    }

    public static string regexNumber(this string text, int sokytu = 0, string kytudangtruoc = "")
    {
        string result = "";
        if(sokytu > 0)
        {
            // Returns the whole match, prefix included, of exactly sokytu digits between word
            // boundaries: "code 123456 x" with 6 gives "123456".
            result = Regex.Match(text, kytudangtruoc + @"\b\d{" + sokytu.ToString() + @"}\b").Groups[0].Value;
        }
        else
        {
            // The first run of digits and dots: "v1.2.3 ab" gives "1.2.3".
            result = Regex.Match(text, "([\\d.]+)").Groups[1].Value;
        }
        return result;
    }

    public static string toBase64Encode(this string plainText)
    {
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }
}
