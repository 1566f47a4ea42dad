/*
 * xUnit tests for the JSON helper extensions FindTokens, ReplaceSpecialCharacters, GetValueEx,
 * ToEnum and IsValidEx. The IsValidEx tests check error lines by their prefix "line N, schemaId:
 * ..., path: ..., error: ". For a failed anyOf on an item with "@type", "type: ..." takes the
 * place of the schema id. Schemas are loaded from a temporary file through a JsonTextReader, as
 * the example program does. Documents are written with explicit \n breaks so that each property
 * sits on a known line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Brimerel.Adapt.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Xunit;

namespace Brimerel.Adapt.Util.Tests
{
    public class JsonExtensionsTests
    {
        public enum Colour
        {
            Red,
            /// <summary>
            /// The EnumMember value differs from the member name, so ToEnum can be tested on both
            /// spellings.
            /// </summary>
            [EnumMember(Value = "dark-blue")]
            DarkBlue
        }

        private static JSchema LoadSchema(string json)
        {
            // The using block disposes the reader before File.Delete runs, which on Windows could
            // otherwise fail on the still-open file.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, json);
            JSchema schema;
            using (JsonTextReader reader = new JsonTextReader(File.OpenText(path)))
            {
                schema = JSchema.Load(reader);
            }
            File.Delete(path);
            return schema;
        }

        [Fact]
        public void FindTokensReturnsEveryValueOfTheNameInDocumentOrder()
        {
            JObject document = JObject.Parse("""{"id": 1, "list": [{"id": 2}, {"x": {"id": {"id": 3}}}]}""");

            List<JToken> tokens = document.FindTokens("id");

            // The order is pre-order. The outer id 1 comes first, then id 2 from the first item,
            // then the object-valued id before the id 3 inside it, so the value of a match is
            // searched as well.
            Assert.Equal(new[] { "1", "2", "{\"id\":3}", "3" }, tokens.Select(t => t.ToString(Formatting.None)));
        }

        [Fact]
        public void ReplaceSpecialCharactersRemovesTabsLineBreaksAndBraces()
        {
            // Tab and CR LF vanish without a space and the braces are dropped, while square
            // brackets stay: "{a b:\tc\r\n[d]}" gives "a b:c[d]".
            Assert.Equal("a b:c[d]", JsonExtensions.ReplaceSpecialCharacters("{a b:\tc\r\n[d]}"));
        }

        [Fact]
        public void IsValidExReportsLineSchemaIdPathAndError()
        {
            JSchema schema = LoadSchema("""{"type": "object", "properties": {"count": {"type": "integer"}}}""");

            Assert.True(JObject.Parse("""{"count": 2}""").IsValidEx(schema, out IList<string> none));
            Assert.Empty(none);

            Assert.False(JObject.Parse("{\n\"count\": \"two\"\n}").IsValidEx(schema, out IList<string> errors));
            string error = Assert.Single(errors);
            Assert.StartsWith("line 2, schemaId: /properties/count, path: count, error: ", error);
        }

        [Fact]
        public void AnyOfFailureOfAnItemIsLabelledWithItsTypeOncePerLine()
        {
            JSchema schema = LoadSchema("""
                {"properties": {"@items": {"items": {"anyOf": [{"required": ["pages"]}, {"required": ["minutes"]}]}}}}
                """);
            JObject document = JObject.Parse("{\"@items\": [\n{\"pages\": 1},\n{\"@type\": \"disc\"},\n{\"size\": 2}\n]}");

            document.IsValidEx(schema, out IList<string> errors);

            // Both alternatives fail on line 3, reported once; the item without "@type" is not labelled.
            string labelled = Assert.Single(errors, e => e.Contains(", type: "));
            Assert.StartsWith("line 3, type: disc, path: @items[1], error: ", labelled);
        }

        [Fact]
        public void AllOfChildErrorsAreAllListed()
        {
            JSchema schema = LoadSchema("""
                {"allOf": [{"properties": {"x": {"type": "integer"}}}, {"properties": {"y": {"type": "string"}}}]}
                """);
            JObject document = JObject.Parse("{\n\"x\": \"s\",\n\"y\": 1\n}");

            document.IsValidEx(schema, out IList<string> errors);

            Assert.Equal(2, errors.Count);
            Assert.StartsWith("line 2, schemaId: /allOf/0/properties/x, path: x, ", errors[0]);
            Assert.StartsWith("line 3, schemaId: /allOf/1/properties/y, path: y, ", errors[1]);
        }

        [Fact]
        public void ErrorOnALineIsKeptWhenAnotherLineStartsWithItsNumber()
        {
            JSchema schema = LoadSchema("""
                {"type": "object", "properties": {"b": {"type": "integer"}, "a": {"type": "object", "required": ["k"]}}}
                """);
            string filler = string.Concat(Enumerable.Range(3, 19).Select(i => "\"p" + i + "\": 0,\n"));
            JObject document = JObject.Parse("{\n\"a\": {},\n" + filler + "\"b\": \"x\"\n}");

            document.IsValidEx(schema, out IList<string> errors);

            Assert.Contains(errors, e => e.StartsWith("line 22, "));
            Assert.Contains(errors, e => e.StartsWith("line 2, "));
        }

        [Fact]
        public void GetValueExReadsAnIndexedPathAndAPlainName()
        {
            JObject document = JObject.Parse("""{"@items": ["a", "b"], "name": "n"}""");

            // The indexed form reads element 1 of the @items array, and the plain form reads a
            // top-level property.
            Assert.Equal("b", document.GetValueEx("@items[1]").ToString());
            Assert.Equal("n", document.GetValueEx("name").ToString());
        }

        [Fact]
        public void ToEnumReadsAMemberNameAndAnEnumMemberValue()
        {
            Assert.Equal(Colour.Red, "Red".ToEnum<Colour>());
            // "dark-blue" resolves through the EnumMember attribute, and "Red" through the member
            // name.
            Assert.Equal(Colour.DarkBlue, "dark-blue".ToEnum<Colour>());
        }
    }
}
