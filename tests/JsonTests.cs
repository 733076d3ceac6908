/*
 * Tests the SimpleJSON reader and writer: object enumeration order, missing keys that read as null
 * but can still be indexed, array indexing rules, text layout with round trips through Parse, the
 * binary layout, and parse errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    public class JsonTests
    {
        [Fact]
        public void IndexJsonEnumeratesInOrderAndMissingKeyReadsAsNull()
        {
            // "GUI" and "independent" are enumerated in their written order, which the expected
            // list below depends on.
            var obj = JSON.Parse("{\"GUI\":{\"files\":[\"a.prefab\",\"b.prefab\"]}, \"independent\" : {\"files\":[]}}");
            var seen = new List<string>();
            foreach (var e in obj.AsObject)
            {
                var files = e.Value["files"];
                for (int j = 0; j < files.Count; j++) seen.Add(e.Key + ":" + files[j].Value);
                seen.Add(e.Key + "#" + files.Count);
            }
            Assert.Equal(new[] { "GUI:a.prefab", "GUI:b.prefab", "GUI#2", "independent#0" }, seen);
            // A missing key gives a node that equals null under its overloaded ==, yet it can
            // still be indexed, giving Count 0, so chained reads need no checks.
            Assert.True(obj["missing"] == null);
            Assert.Equal(0, obj["missing"]["files"].Count);
            Assert.False(obj["GUI"] == null);
        }

        [Fact]
        public void ArrayOutOfRangeReadsNullWritesAppendAndRemoveGivesNull()
        {
            var a = new JSONArray();
            // On an empty array, index 0, index -1 and index Count all append, which gives [ 1, 2,
            // 3 ].
            a[0] = 1;
            a[-1] = 2;
            a[a.Count] = 3;
            Assert.Equal("[ 1, 2, 3 ]", a.ToString());
            // Reading past the end yields null, and Remove with an index outside 0..Count-1
            // returns null; Remove(0) returns the removed node, leaving two items.
            Assert.True(a[3] == null);
            Assert.Null(a.Remove(3));
            Assert.Null(a.Remove(-1));
            Assert.Equal(1, a.Remove(0).AsInt);
            Assert.Equal(2, a.Count);
        }

        [Fact]
        public void ToStringLayoutRoundTripsThroughParse()
        {
            var inner = new JSONArray();
            inner.Add(2);
            var a = new JSONArray();
            a.Add(1);
            a.Add("x");
            a.Add(inner);
            // Layout puts spaces inside brackets and after commas; Parse of that text prints back
            // identically.
            Assert.Equal("[ 1, \"x\", [ 2 ] ]", a.ToString());
            Assert.Equal(a.ToString(), JSON.Parse(a.ToString()).ToString());

            // The level-package shape: grids of ints and flags, written through missing keys.
            var o = new JSONClass();
            // Writing through missing keys creates the containers: index -1 makes "grid" an array
            // and appends, and "opts" becomes an object.
            o["grid"][-1] = a[2];
            o["opts"]["on"] = true;
            o["name"] = "q\"\n";
            // The quote and the newline in the name are written as the escapes \" and \n.
            var text = "{\"grid\":[ [ 2 ] ], \"opts\":{\"on\":true}, \"name\":\"q\\\"\\n\"}";
            Assert.Equal(text, o.ToString());
            var back = JSON.Parse(o.ToString("")).AsObject;
            Assert.Equal(text, back.ToString());
            Assert.Equal(2, back["grid"][0][0].AsInt);
            Assert.True(back["opts"]["on"].AsBool);
            Assert.Equal("q\"\n", back["name"].Value);
        }

        [Fact]
        public void SerializeWritesTagCountThenChildren()
        {
            var a = new JSONArray();
            a.Add(7);
            a.Add("x");
            var ms = new MemoryStream();
            a.Serialize(new BinaryWriter(ms));
            // An array is written as its tag byte, a 4-byte little-endian count, then each child.
            // 7 becomes its tag plus 7,0,0,0, and "x" becomes its tag plus BinaryWriter's length
            // prefix 1 and the byte 'x'.
            Assert.Equal(new byte[] { (byte)JSONBinaryTag.Array, 2, 0, 0, 0,
                (byte)JSONBinaryTag.IntValue, 7, 0, 0, 0, (byte)JSONBinaryTag.Value, 1, (byte)'x' }, ms.ToArray());
        }

        [Fact]
        public void MalformedInputThrowsAndEscapesDecode()
        {
            // These cover an unclosed object, a trailing comma, trailing text, a missing colon, a
            // leading zero, an unknown escape and empty input.
            foreach (var bad in new[] { "{bad", "[1,", "[1] x", "{\"a\" 1}", "01", "\"\\q\"", "" })
                Assert.ThrowsAny<Exception>(() => JSON.Parse(bad));
            Assert.Equal("a\nA/", JSON.Parse("\"a\\n\\u0041\\/\"").Value);
            Assert.Equal("1", JSON.Parse("{\"a\":1}")["a"].ToString());
            // A number prints bare and a string prints quoted, so the value kind survives
            // ToString.
            Assert.Equal("\"1\"", JSON.Parse("{\"a\":\"1\"}")["a"].ToString());
            // -1.5e2 is -150.
            Assert.Equal(-150, JSON.Parse("-1.5e2").AsInt);
            Assert.Null(JSON.Parse("5").AsObject);
        }
    }
}
