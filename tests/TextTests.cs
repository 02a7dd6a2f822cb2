/*
 * Checks the string extension helpers on fixed inputs: MD5 hex, Base64 of UTF-8 text and of raw
 * bytes, form encoding, regex extractors for JSON, HTML attributes and numbers, JSON to
 * dictionary, and a split that keeps empty parts.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

public class TextTests
{
    [Fact]
    public void HashesAndBase64()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".toMD5());
        // "áb" is the UTF-8 bytes C3 A1 62, which Base64 turns into w6Fi, so this pins the text
        // encoding to UTF-8.
        Assert.Equal("w6Fi", "áb".toBase64Encode());
        Assert.Equal("AQL/", new byte[] { 1, 2, 255 }.toBase64());
    }

    [Fact]
    public void PostDataEncodeEscapesPercentFirstAndNewlines()
    {
        // Spaces become "+", a literal "%" becomes %25 without its escape being escaped again, and
        // CR LF becomes %0D%0A.
        Assert.Equal("a+%2B+100%25%3D%26x%0D%0Ay", "a + 100%=&x\r\ny".toPostDataEncode());
        Assert.Equal("", "".toPostDataEncode());
    }

    [Fact]
    public void RegexHelpers()
    {
        Assert.Equal("tok", "{\"id\":12,\"token\":\"tok\"}".regexJson("token"));
        Assert.Equal("12", "{\"id\":12,\"token\":\"tok\"}".regexJsonNumber("id"));
        // By default the value comes back form-encoded ("a+b"); with false it comes back raw, and
        // the input named q is matched, not the first value.
        Assert.Equal("a+b", "<input name=\"q\" type=\"hidden\" value=\"a b\">".regexValueAtt("q"));
        Assert.Equal("a b", "<input value=\"x\" name=\"p\"><input value=\"a b\" name=\"q\">".regexValueAtt("q", false));
        Assert.Equal("1.2.3", "version v1.2.3 of 2024".regexNumber());
        // With 6, the six-digit run is returned and the seven-digit 1234567 is skipped.
        Assert.Equal("123456", "id 1234567 code 123456".regexNumber(6));
    }

    [Fact]
    public void JsonToDictionary()
    {
        var dict = "{\"a\":\"b\",\"n\":3}".toDictionary();
        Assert.Equal("b", dict["a"]);
        // JSON numbers come back as long, and text that is not JSON gives an empty dictionary.
        Assert.Equal(3L, dict["n"]);
        Assert.Empty("not json".toDictionary());
    }

    [Fact]
    public void SplitKeepsEmptyPartsAndWholeSeparator()
    {
        // The whole "; " is the separator and empty parts are kept.
        Assert.Equal(new[] { "a", "", "b=c" }, "a; ; b=c".split("; "));
        Assert.Equal(new[] { "a", "", "b" }, StringHelpers.split("a;;b", ";"));
        Assert.True(new List<string>().empty());
        // empty is true only for a list with no items; a list holding "" is not empty.
        Assert.False(new List<string> { "" }.empty());
    }
}
