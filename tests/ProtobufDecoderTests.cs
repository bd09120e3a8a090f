/*
 * Builds protobuf messages by hand and checks the tree that ProtobufDecoder returns: field numbers
 * become string keys, varints come back as ulong, and repeated fields become List<object>. The
 * Decoder and Parse helpers pass bytes in directly with no file path, and the alternates flag
 * controls whether extra "N (alternate)" entries appear. Other tests cover reading from a file,
 * backslash-separated FindKey paths, an embedded binary plist and truncated input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Claunia.PropertyList;
using ProtobufParser;
using Xunit;

namespace ProtobufParser.Tests
{
    public class ProtobufDecoderTests
    {
        //Field 16 (two-byte tag) = 5, 1 = 150, 2 = {1 = 42}, 3 = "abc", 4 = [{1 = 1}, {1 = 2}]
        private static readonly byte[] Message = {
            0x80, 0x01, 0x05, 0x08, 0x96, 0x01, 0x12, 0x02, 0x08, 0x2a, 0x1a, 0x03, 0x61, 0x62, 0x63,
            0x22, 0x02, 0x08, 0x01, 0x22, 0x02, 0x08, 0x02 };

        //Field 1 = 34 printable bytes that also read as a message (field 10 with 32 bytes), field 2 = 1
        private static readonly byte[] PrintableText = Encoding.ASCII.GetBytes("R abcdefghijklmnopqrstuvwxyz012345");
        /// <summary>
        /// In the text, 'R' is 0x52, which reads as field 10 with wire type 2, and the space 0x20
        /// is its length 32. That length matches the remaining letters and digits exactly, so the
        /// decoder can treat field 1 as a nested message.
        /// </summary>
        private static readonly byte[] PrintableMessage = new byte[] { 0x0a, 34 }.Concat(PrintableText).Concat(new byte[] { 0x10, 0x01 }).ToArray();

        private static ProtobufDecoder Decoder(byte[] bytes, bool alts)
        {
            ProtobufDecoder decoder = new ProtobufDecoder();
            decoder.ParseProtobuf(bytes, null, alts);
            return decoder;
        }

        private static Dictionary<string, object> Parse(byte[] bytes, bool alts)
        {
            return (Dictionary<string, object>)Decoder(bytes, alts).ReturnEntireDictionary();
        }

        [Fact]
        public void DecodesBytesIntoFieldTree()
        {
            Dictionary<string, object> tree = Parse(Message, false);

            // The first tag 0x80 0x01 is the varint 128, which is field 16 with wire type 0, yet
            // the expected key order puts 16 last; 0x96 0x01 decodes to 22 + 128 = 150.
            Assert.Equal(new[] { "1", "2", "3", "4", "16" }, tree.Keys);
            Assert.Equal(150UL, tree["1"]);
            Assert.Equal(5UL, tree["16"]);
            Assert.Equal(42UL, ((Dictionary<string, object>)tree["2"])["1"]);
            Assert.Equal(Encoding.ASCII.GetBytes("abc"), tree["3"]);
            List<object> repeated = Assert.IsType<List<object>>(tree["4"]);
            Assert.Equal(2UL, ((Dictionary<string, object>)repeated[1])["1"]);
            // Empty input gives an empty dictionary rather than null or an exception.
            Assert.Empty(Parse(new byte[0], false));
        }

        [Fact]
        public void RepeatedScalarFieldsBecomeLists()
        {
            //Nested: 1 = [3, 4], 2 = fixed32 [5, 6], 3 = fixed64 doubles [1.5, 2.5]
            byte[] nested = new byte[] { 0x08, 0x03, 0x08, 0x04, 0x15 }.Concat(BitConverter.GetBytes(5)).Concat(new byte[] { 0x15 }).Concat(BitConverter.GetBytes(6))
                .Concat(new byte[] { 0x19 }).Concat(BitConverter.GetBytes(1.5)).Concat(new byte[] { 0x19 }).Concat(BitConverter.GetBytes(2.5)).ToArray();
            //Top level: 1 = [1, 2], 2 = fixed64 [1.5, 2.5], 3 = nested
            byte[] bytes = new byte[] { 0x08, 0x01, 0x08, 0x02, 0x11 }.Concat(BitConverter.GetBytes(1.5)).Concat(new byte[] { 0x11 }).Concat(BitConverter.GetBytes(2.5))
                .Concat(new byte[] { 0x1a, (byte)nested.Length }).Concat(nested).ToArray();
            Dictionary<string, object> tree = Parse(bytes, true);

            Assert.Equal(new List<object> { 1UL, 2UL }, tree["1"]);
            // Even with alternates on, the top-level fixed64 field stays as its raw eight bytes.
            // The nested fixed64 field below gains a list of doubles under its alternate key, and
            // the nested fixed32 values come back as uint.
            Assert.Equal(BitConverter.GetBytes(2.5), ((List<object>)tree["2"])[1]);
            Dictionary<string, object> inner = Assert.IsType<Dictionary<string, object>>(tree["3"]);
            Assert.Equal(new List<object> { 3UL, 4UL }, inner["1"]);
            Assert.Equal(new List<object> { 5U, 6U }, inner["2"]);
            Assert.Equal(new List<object> { 1.5, 2.5 }, inner["3 (alternate)"]);
        }

        [Fact]
        public void DecodesFileByPath()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Message);
            ProtobufDecoder decoder = new ProtobufDecoder();
            decoder.ParseProtobuf(null, path, false);
            // The file is deleted before the assertion, so the decoded tree must already be held
            // in memory once ParseProtobuf returns.
            File.Delete(path);

            Assert.Equal(150UL, ((Dictionary<string, object>)decoder.ReturnEntireDictionary())["1"]);
        }

        [Fact]
        public void AlternatesGiveRawBytesAndDoubles()
        {
            //Field 3 = {1 = fixed64 holding the double 2.5}
            byte[] bytes = PrintableMessage.Concat(new byte[] { 0x1a, 0x09, 0x09 }).Concat(BitConverter.GetBytes(2.5)).ToArray();
            Dictionary<string, object> tree = Parse(bytes, true);

            // Field 1 is kept as the nested message it parses as, with its original bytes stored
            // beside it under the alternate key.
            Assert.IsType<Dictionary<string, object>>(tree["1"]);
            Assert.Equal(PrintableText, tree["1 (alternate)"]);
            Assert.Equal(2.5, ((Dictionary<string, object>)tree["3"])["1 (alternate)"]);
            Assert.False(Parse(bytes, false).ContainsKey("1 (alternate)"));
        }

        [Fact]
        public void FindKeyWalksMessagesAndLists()
        {
            ProtobufDecoder decoder = Decoder(Message, false);

            // A numeric path segment indexes into a repeated field's list, so 4\1 picks the second
            // occurrence of field 4.
            Assert.Equal(2UL, ((Dictionary<string, object>)decoder.FindKey("4\\1", false))["1"]);
            Assert.Equal(42UL, decoder.FindKey("2\\1", false));
            Assert.Null(decoder.FindKey("2\\9", false));
            Assert.Null(decoder.FindKey("7", false));
        }

        [Fact]
        public void FindKeyPrioritizeStringReturnsTheAlternate()
        {
            ProtobufDecoder decoder = Decoder(PrintableMessage, true);

            // Passing true returns the raw bytes from the alternate entry, while false returns the
            // nested-message reading of the same field.
            Assert.Equal(PrintableText, decoder.FindKey("1", true));
            Assert.IsType<Dictionary<string, object>>(decoder.FindKey("1", false));
        }

        [Fact]
        public void TopLevel32BitFieldKeepsTheFollowingFields()
        {
            //Field 1 = float 1.0, field 2 = 7, field 3 = "z"
            Dictionary<string, object> tree = Parse(new byte[] { 0x0d, 0x00, 0x00, 0x80, 0x3f, 0x10, 0x07, 0x1a, 0x01, 0x7a }, false);

            Assert.Equal(new[] { "1", "2", "3" }, tree.Keys);
            // The bytes 00 00 80 3F are 1.0f in little-endian order; at the top level the 32-bit
            // value is kept as those four bytes.
            Assert.Equal(BitConverter.GetBytes(1.0f), tree["1"]);
            Assert.Equal(7UL, tree["2"]);
        }

        [Fact]
        public void EmbeddedBinaryPlistIsDecodedByBPListParser()
        {
            NSDictionary plist = new NSDictionary { { "name", "sample" }, { "tags", new NSArray(new NSString("red"), new NSString("green")) } };
            MemoryStream stream = new MemoryStream();
            PropertyListParser.SaveAsBinary(plist, stream);
            byte[] plistBytes = stream.ToArray();
            // The single length byte is only a valid varint while the plist stays under 128 bytes.
            ProtobufDecoder decoder = Decoder(new byte[] { 0x0a, (byte)plistBytes.Length }.Concat(plistBytes).ToArray(), false);

            Dictionary<object, object> field = Assert.IsType<Dictionary<object, object>>(decoder.FindKey("1", false));
            // The plist's dictionary comes back with a BPList entry set to true, and FindKey paths
            // continue into the plist's own keys and array indices.
            Assert.Equal(true, field["BPList"]);
            Assert.Equal("sample", decoder.FindKey("1\\name", false));
            Assert.Equal("green", decoder.FindKey("1\\tags\\1", false));
        }

        [Fact]
        public void TruncatedLengthDelimitedFieldThrows()
        {
            // Tag 0x12 declares five bytes for field 2 but only 0x61 follows, so decoding must
            // throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Parse(new byte[] { 0x08, 0x01, 0x12, 0x05, 0x61 }, false));
        }

        [Fact]
        public void IsUnicodeTellsNonAsciiText()
        {
            Assert.True(ProtobufDecoder.IsUnicode("caf\u00e9"));
            Assert.False(ProtobufDecoder.IsUnicode("cafe"));
        }
    }
}
