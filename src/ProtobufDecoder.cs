/*
 * Decodes protocol-buffer bytes, taken from an array or read from a file, into nested dictionaries
 * keyed by field number as a string. It also lets callers pull values out by a backslash-separated
 * path. ParseProtobuf resets the shared state and calls HandleBytes, which walks the top level
 * with the currentPosition field and hands each length-delimited payload to HandleBlock.
 * HandleBlock decodes a payload recursively with its own local cursor. It returns a dictionary
 * when the whole payload parses, a plist dictionary when a plist header is found, and the raw
 * bytes otherwise. Repeated field numbers collapse into lists, and FindKey later walks the
 * finished tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Linq;


namespace ProtobufParser
{
    /// <summary>
    /// Holds one parse result at a time; each ParseProtobuf call replaces the bytes, the cursor and
    /// the dictionary.
    /// </summary>
    public class ProtobufDecoder
    {
        public string IdentifyParser() { return "ProtobufParser"; }
        public string IdentifyParserClass() { return "HIDDEN"; }
        public string IdentifyParserVersion() { return "1.3.2"; }

        /// <summary>
        /// Bytes decoded at the top level, assigned by ParseProtobuf; nested payloads are copied
        /// out into their own arrays before HandleBlock sees them.
        /// </summary>
        private byte[] protoBufFile;
        /// <summary>
        /// Top-level read cursor into protoBufFile, advanced by HandleBytes; HandleBlock declares a
        /// local of the same name, so nested parsing never moves this one.
        /// </summary>
        private int currentPosition = 0;

        /// <summary>
        /// Result tree. Keys are field numbers as strings, optionally followed by " (alternate)".
        /// Values are ulong, uint, double, byte[], an empty string, nested Dictionary&lt;string,
        /// object&gt;, plist Dictionary&lt;object, object&gt;, or List&lt;object&gt; for repeated
        /// fields.
        /// </summary>
        private Dictionary<string, object> protoDictionary = new Dictionary<string, object>();

        /// <summary>
        /// When true, printable length-delimited payloads that decoded into something other than
        /// bytes keep their bytes under an "N (alternate)" key. Fixed64 values in nested messages
        /// also get a double reading, and the flag is passed on to the plist parser.
        /// </summary>
        private bool showAlternates = false;

        /// <summary>
        /// Resets all state before each parse, so one instance can be reused; filePath is read only
        /// when fileBytes is null. Empty input leaves an empty dictionary. Errors in the top-level
        /// walk propagate to the caller and leave protoDictionary partly filled and unsorted.
        /// </summary>
        public void ParseProtobuf(byte[] fileBytes, string filePath, bool alts)
        {
            showAlternates = alts;
            currentPosition = 0;
            protoDictionary = new Dictionary<string, object>();

            if (fileBytes == null)
            {
                protoBufFile = File.ReadAllBytes(filePath);
            }
            else
            {
                protoBufFile = fileBytes;
            }

            if (protoBufFile.Length != 0)
                HandleBytes();
        }

        /// <summary>
        /// Returns the live dictionary itself. A later ParseProtobuf assigns a new dictionary, so a
        /// reference taken earlier keeps the old result.
        /// </summary>
        public object ReturnEntireDictionary()
        {
            return protoDictionary;
        }

        /// <summary>
        /// Walks the tree one backslash-separated segment at a time. A list takes the segment as an
        /// index, a protobuf dictionary takes it as a field number, and a plist dictionary takes it
        /// as a string key. Example: "2\0\1" takes field 2, then the first of its repeated values,
        /// then field 1 inside that. A missing key yields null. Non-numeric segments, out-of-range
        /// indexes or a null path throw into the catch, which also returns null.
        /// </summary>
        public object FindKey(string targetKey, bool prioritizeString)
        {
            try
            {
                string[] splitTargetKey = targetKey.Split('\\');
                object currentNode = protoDictionary;
                int counter = 0;
                foreach (string key in splitTargetKey)
                {
                    counter++;
                    if (currentNode == null)
                        return null;
                    else if (currentNode.GetType() == typeof(List<object>))
                        currentNode = ((List<object>)currentNode)[int.Parse(key)];
                    else if (currentNode.GetType() == typeof(Dictionary<string, object>))
                    {
                        //A key naming an alternate is looked up only as the last key of the path
                        if (key.Contains("(alternate)"))
                        {
                            // An alternate segment anywhere but last, or one not present, falls
                            // through to int.Parse below, which throws on the text and so gives
                            // null.
                            if (counter == splitTargetKey.Count() && ((Dictionary<string, object>)currentNode).ContainsKey(key))
                            {
                                return ((Dictionary<string, object>)currentNode)[key]; 
                            }
                        }
                        //On the last key, when prioritizeString is set and the key has an alternate, return the alternate's raw bytes
                        else if (counter == splitTargetKey.Count() && ((Dictionary<string, object>)currentNode).ContainsKey(key + " (alternate)") && prioritizeString == true)
                        {
                            // For a fixed64 field inside a nested message, the alternate holds a
                            // double rather than bytes.
                            return ((Dictionary<string, object>)currentNode)[key + " (alternate)"];
                        }

                        // Parsing the segment and turning it back into text normalises it, so "05"
                        // finds field "5".
                        currentNode = SearchSubDictionary(int.Parse(key), (Dictionary<string, object>)currentNode);  
                    }
                    else if (currentNode.GetType() == typeof(Dictionary<object, object>))
                        currentNode = SearchPlistDictionary(key, (Dictionary<object, object>)currentNode);               
                }
                return currentNode;
            }
            catch
            {
                return null;
            }
        }

        private object SearchSubDictionary(int targetKey, Dictionary<string, object> parentNode)
        {
            if (parentNode.ContainsKey(targetKey.ToString()))
            {
                return parentNode[targetKey.ToString()];
            }
            return null;
        }

        /// <summary>
        /// Plist dictionaries are keyed by object, so only keys equal to the segment string match.
        /// </summary>
        private object SearchPlistDictionary(string targetKey, Dictionary<object, object> parentNode)
        {
            if (parentNode.ContainsKey(targetKey))
            {
                return parentNode[targetKey];
            }
            return null;
        }



        //MAIN CODE AREA

        private void HandleBytes()
        {
            // Reads one field per pass until the cursor reaches the end of the bytes. Unlike
            // HandleBlock, it has no bounds checks on varints or fixed fields and no catch, so
            // truncated input throws out of ParseProtobuf.
            while (true)
            {
                //Pass just the key for field id and type
                int remainingBytes = protoBufFile.Length - currentPosition;
                // A key is read from at most three bytes, so the copy is capped at three and
                // shrinks near the end. GetTagAndTypeFromBlock reports how many bytes it used.
                if (remainingBytes > 3)
                    remainingBytes = 3;
                byte[] tempArray = new byte[remainingBytes];
                for (int i = 0; i < remainingBytes; i++)
                {
                    tempArray[i] = protoBufFile[currentPosition + i];
                }

                List<int> tagAndType = GetTagAndTypeFromBlock(tempArray);
                currentPosition += tagAndType[2];

                int objectType = GetObjectSize(tagAndType[1]);

                switch (objectType)
                {
                    //Uint64
                    case -1:
                        List<int> valueBytes = new List<int>();

                        // A varint continues while the top bit of the byte just read is set; the
                        // padded binary string test checks exactly that bit.
                        do
                        {
                            valueBytes.Add(protoBufFile[currentPosition]);
                            currentPosition += 1;
                        } while (Convert.ToString(protoBufFile[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                        AddFieldValue(protoDictionary, tagAndType[0].ToString(), CalculateVarintValue(valueBytes));
                        break;

                    //Handle Data
                    case -2:
                        List<int> varintBytes = new List<int>();
                        do
                        {
                            varintBytes.Add(protoBufFile[currentPosition]);
                            currentPosition += 1;
                        } while (Convert.ToString(protoBufFile[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                        UInt64 dataLength = CalculateVarintValue(varintBytes);
                        // The length is checked against the bytes left before anything is
                        // allocated, so a corrupt length throws here rather than allocating or
                        // reading past the end.
                        if (dataLength > (UInt64)(protoBufFile.Length - currentPosition))
                            throw new InvalidDataException("Length-delimited field extends past the end of the data.");

                        byte[] nextData = new byte[dataLength];

                        for (int i = 0; i < nextData.Length; i++)
                        {
                            nextData[i] = protoBufFile[currentPosition];
                            currentPosition++;
                        }
                        // An empty payload makes HandleBlock fail while reading a key and hand
                        // back the same empty array. Empty top-level fields therefore hold a
                        // zero-length byte[], while empty nested ones hold "".
                        Object handledBlock = HandleBlock(nextData);
                        // The first value of a field is stored as is. A second value turns the
                        // entry into a list of both, and later values are appended. Alternates are
                        // only added alongside the first value.
                        if (protoDictionary.ContainsKey(tagAndType[0].ToString()))
                        {
                            if (protoDictionary[tagAndType[0].ToString()].GetType() == typeof(List<object>))
                            {
                                ((List<Object>)protoDictionary[tagAndType[0].ToString()]).Add(handledBlock);
                            }

                            else
                            {
                                protoDictionary[tagAndType[0].ToString()] = new List<object> { protoDictionary[tagAndType[0].ToString()], handledBlock };
                            }
                        }
                        else
                        {
                            protoDictionary.Add(tagAndType[0].ToString(), handledBlock);
                            // A payload that decoded into a dictionary but consists of printable
                            // bytes also keeps its bytes, so text that happens to parse as a
                            // message can still be read as text.
                            if (showAlternates == true)
                                if (handledBlock.GetType() != typeof(Byte[]) && AreAllCharactersViewable(nextData))
                                    protoDictionary.Add(tagAndType[0].ToString() + " (alternate)", nextData);
                        }

                        break;

                    //64-Bit and 32-Bit Types. FixedUint64 and FixedUint32, kept as raw bytes
                    case 8:
                    case 4:
                        // Top-level fixed fields are not bounds-checked; with fewer than
                        // objectType bytes left, the indexing throws.
                        byte[] fixedBytes = new byte[objectType];
                        for (int i = 0; i < objectType; i++)
                        {
                            fixedBytes[i] = protoBufFile[currentPosition];
                            currentPosition += 1;
                        }
                        AddFieldValue(protoDictionary, tagAndType[0].ToString(), fixedBytes);
                        break;

                    //Shouldn't be this type
                    default:
                        // Groups and unknown wire types read nothing after their key, so the next
                        // pass treats the following byte as a new key.
                        break;
                }

                // Rebuilds the dictionary ordered by the number before the first space, so "5
                // (alternate)" sorts next to "5". OrderBy is stable, so entries with the same
                // number keep their enumeration order.
                if (currentPosition >= protoBufFile.Length)
                {
                    Dictionary<string, int> fieldNumbers = new Dictionary<string, int>();
                    foreach (KeyValuePair<string, object> entry in protoDictionary)
                    {
                        fieldNumbers.Add(entry.Key, int.Parse(entry.Key.Split(' ').First()));
                    }

                    var sortedFields = from entry in fieldNumbers orderby entry.Value ascending select entry;

                    Dictionary<string, object> sortedDictionary = new Dictionary<string, object>();

                    foreach (KeyValuePair<string, int> entry in sortedFields)
                    {
                        sortedDictionary.Add(entry.Key, protoDictionary[entry.Key]);
                    }

                    protoDictionary = sortedDictionary;

                    break;
                }
            }
        }

        /// <summary>
        /// Decodes a key of up to three bytes into a list of [field number, wire type, bytes used].
        /// The first byte's low three bits give the wire type and its next four give the low bits
        /// of the field number; each further byte adds seven higher bits. Example: 0x92 0x01 is
        /// 10010010 00000001, giving wire type 010 = 2, field bits 0000001 + 0010 = 18, and 2 bytes
        /// used.
        /// </summary>
        private List<int> GetTagAndTypeFromBlock(byte[] passedBytes)
        {
            List<int> returnVals = new List<int>();
            int wireType = 0;

            string firstKeyByte = Convert.ToString(passedBytes[0], 2).PadLeft(8, '0');
            int tagInt = 0;
            int arrayMoveCount = 0;
            if (firstKeyByte.Substring(0, 1) == "1")
            {
                string tagBitsString = firstKeyByte.Substring(1,4);
                //Need to add second byte, and a third when the second has its continuation bit set
                string secondByte = Convert.ToString(passedBytes[1], 2).PadLeft(8, '0');
                string tempBitsString = secondByte.Substring(1) + tagBitsString;
                arrayMoveCount = 2;
                // Only three key bytes are ever read: a set top bit on the third is not followed,
                // and the cursor moves by three. If the array is too short for a byte the top bit
                // asks for, the indexing throws.
                if (secondByte.Substring(0, 1) == "1")
                {
                    tempBitsString = Convert.ToString(passedBytes[2], 2).PadLeft(8, '0').Substring(1) + tempBitsString;
                    arrayMoveCount = 3;
                }
                tagInt = Convert.ToInt32(tempBitsString, 2);
            }
            else
            {
                tagInt = Convert.ToInt32(firstKeyByte.Substring(1, 4), 2);
                arrayMoveCount = 1;
            }
            wireType = Convert.ToInt32(firstKeyByte.Substring(5), 2);

            returnVals.Add(tagInt);
            returnVals.Add(wireType);
            returnVals.Add(arrayMoveCount);

            return returnVals;
        }

        private List<int> GetVarintBytes()
        {
            List<int> returnValue = new List<int>();
            do
            {
                returnValue.Add(protoBufFile[currentPosition]);
            } while (Convert.ToString(protoBufFile[currentPosition], 2).PadLeft(8, '0').Substring(0, 1) == "1");
            return returnValue;
        }

        /// <summary>
        /// Returns a dictionary only when the whole payload decodes as fields. A read past the end,
        /// an unsupported wire type or any exception abandons the partial dictionary and returns
        /// the same byte array, so a field's stored type depends on whether all of its payload
        /// parses.
        /// </summary>
        private Object HandleBlock(byte[] passedBytes)
        {
            try
            {
                // Payloads longer than eight bytes that start with a binary or XML plist header go
                // to an external parser, loaded by reflection from the named assembly file. A
                // missing assembly or a failed call is caught below and yields the raw bytes. The
                // added "BPList" entry marks results from this path.
                if (passedBytes.Length > 8 && (Encoding.ASCII.GetString(passedBytes, 0, 8) == "bplist00"||Encoding.ASCII.GetString(passedBytes, 0, 8) == "<?xml ve"))
                {
                    Assembly assembly = Assembly.LoadFrom("BPListParser.dll");
                    Type type = assembly.GetType("BPListParser.Class1");
                    object instance = Activator.CreateInstance(type);
                    type.GetMethod("ParseBPList").Invoke(instance, new object[] { passedBytes, null, true, showAlternates });

                    Dictionary<object, object> temp = (Dictionary<object, object>)type.GetMethod("ReturnEntireDictionary").Invoke(instance, new object[] { });

                    temp.Add("BPList", true);

                    return temp;
                }

                Dictionary<string, object> fieldDictionary = new Dictionary<string, object>();

                // Local cursor that hides the field of the same name, so each recursion level and
                // the top-level walk keep separate positions.
                int currentPosition = 0;
                while (true)
                {
                    int remainingBytes = passedBytes.Length - currentPosition;
                    if (remainingBytes > 3)
                        remainingBytes = 3;
                    byte[] tempArray = new byte[remainingBytes];
                    for (int i = 0; i < remainingBytes; i++)
                    {
                        tempArray[i] = passedBytes[currentPosition + i];
                    }

                    List<int> tagAndType = GetTagAndTypeFromBlock(tempArray);
                    currentPosition += tagAndType[2];

                    int objectType = GetObjectSize(tagAndType[1]);
                    // Wire type 7 read as the very last key ends the block and returns the fields
                    // gathered so far, without the sorting done at a normal end.
                    if (objectType == -98 && currentPosition == passedBytes.Length)
                    {
                        return fieldDictionary;
                    }

                    // If the whole payload is printable, every wire type except varint is read as
                    // length-delimited. Example: "ab" starts with 0x61, which is field 12 with
                    // wire type 1. It is read as length-delimited with length 'b' = 98, which
                    // exceeds the bytes left, so the raw bytes come back.
                    if (AreAllCharactersViewable(passedBytes))
                    {
                        if (tagAndType[1] > 5)
                            objectType = -2;
                        else
                            switch (objectType)
                            {
                                case -1:
                                    break;
                                default:
                                    objectType = -2;
                                    break;
                            }
                    }

                    switch (objectType)
                    {
                        //Uint64
                        case -1:
                            List<int> valueBytes = new List<int>();

                            do
                            {
                                // Running out of bytes in the middle of a varint means the payload
                                // is not a message, so the raw bytes are returned.
                                if (currentPosition > passedBytes.Length - 1)
                                {
                                    return passedBytes;
                                }

                                valueBytes.Add(passedBytes[currentPosition]);
                                currentPosition += 1;
                            } while (Convert.ToString(passedBytes[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                            AddFieldValue(fieldDictionary, tagAndType[0].ToString(), CalculateVarintValue(valueBytes));
                            break;

                        //Handle Data
                        case -2:
                            List<int> varintBytes = new List<int>();
                            if (currentPosition > passedBytes.Length - 1)
                            {
                                return passedBytes;
                            }

                            do
                            {
                                if (currentPosition > passedBytes.Length - 1)
                                {
                                    return passedBytes;
                                }

                                varintBytes.Add(passedBytes[currentPosition]);
                                currentPosition += 1;
                            } while (Convert.ToString(passedBytes[currentPosition - 1], 2).PadLeft(8, '0').Substring(0, 1) == "1");

                            UInt64 dataLength = CalculateVarintValue(varintBytes);

                            // A declared length past the end of this payload is rejected the same
                            // way, returning the raw bytes.
                            if (dataLength > (UInt64)(passedBytes.Length - currentPosition))
                            {
                                return passedBytes;
                            }

                            byte[] nextData = new byte[dataLength];

                            for (int i = 0; i < nextData.Length; i++)
                            {
                                nextData[i] = passedBytes[currentPosition];
                                currentPosition += 1;
                            }

                            Object handledBlock;
                            // An empty payload is stored as an empty string instead of recursing,
                            // and it gets no alternate entry.
                            if (nextData.Length != 0)
                                handledBlock = HandleBlock(nextData);
                            else
                                handledBlock = "";

                            if (fieldDictionary.ContainsKey(tagAndType[0].ToString()))
                            {
                                if (fieldDictionary[tagAndType[0].ToString()].GetType() == typeof(List<object>))
                                {
                                    ((List<Object>)fieldDictionary[tagAndType[0].ToString()]).Add(handledBlock);
                                }

                                else
                                {
                                    fieldDictionary[tagAndType[0].ToString()] = new List<object> { fieldDictionary[tagAndType[0].ToString()], handledBlock };
                                }
                            }
                            else
                            {
                                fieldDictionary.Add(tagAndType[0].ToString(), handledBlock);

                                if (showAlternates == true)
                                    if (handledBlock.GetType() != typeof(Byte[]) && nextData.Length != 0 && AreAllCharactersViewable(nextData))
                                        fieldDictionary.Add(tagAndType[0].ToString() + " (alternate)", nextData);
                            }

                            break;

                        //64-Bit Type. 
                        case 8:
                            if (currentPosition + 8 > passedBytes.Length)
                            {
                                return passedBytes;
                            }
                            byte[] eightBytes = new byte[8];
                            for (int i = 0; i < 8; i++)
                            {
                                eightBytes[i] = passedBytes[currentPosition];
                                currentPosition += 1;
                            }
                            // BitConverter reads in the host's byte order, which is little-endian
                            // on common hardware and matches how fixed fields are stored.
                            var uint64Value = BitConverter.ToUInt64(eightBytes, 0);
                            var doubleValue = BitConverter.ToDouble(eightBytes, 0);

                            AddFieldValue(fieldDictionary, tagAndType[0].ToString(), uint64Value);
                            // The same eight bytes, read as a double, go under the alternate key
                            // through AddFieldValue, so repeated fields build a list there too.
                            if (showAlternates)
                                AddFieldValue(fieldDictionary, tagAndType[0].ToString() + " (alternate)", doubleValue);

                        break;

                        //32-bit type. 
                        case 4:
                            if (currentPosition + 4 > passedBytes.Length)
                            {
                                return passedBytes;
                            }
                            byte[] fourBytes = new byte[4];
                            for (int i = 0; i < 4; i++)
                            {
                                fourBytes[i] = passedBytes[currentPosition];
                                currentPosition += 1;
                            }

                            // Thirty-two-bit values are stored as uint and get no alternate
                            // reading.
                            var uint32Value = BitConverter.ToUInt32(fourBytes, 0);

                            AddFieldValue(fieldDictionary, tagAndType[0].ToString(), uint32Value);                                           

                            break;

                        // Outside printable payloads, group wire types, wire type 6, and wire type
                        // 7 before the last byte all end the attempt with the raw bytes.
                        case -3:
                        case -90:
                        default:
                            return passedBytes;
                    }

                    // Same reordering by field number as HandleBytes, returned as this level's
                    // result.
                    if (currentPosition >= passedBytes.Length)
                    {
                        Dictionary<string, int> fieldNumbers = new Dictionary<string, int>();
                        foreach (KeyValuePair<string, object> entry in fieldDictionary)
                        {
                            fieldNumbers.Add(entry.Key, int.Parse(entry.Key.Split(' ').First()));
                        }

                        var sortedFields = from entry in fieldNumbers orderby entry.Value ascending select entry;

                        Dictionary<string, object> sortedDictionary = new Dictionary<string, object>();

                        foreach (KeyValuePair<string, int> entry in sortedFields)
                        {
                            sortedDictionary.Add(entry.Key, fieldDictionary[entry.Key]);
                        }

                        return sortedDictionary;
                    }
                }
            }

            catch
            {
            }
            // Exceptions from indexing, varint overflow or the plist call land in the empty catch
            // and fall back to the raw bytes.
            return passedBytes;
        }

        //A field number seen again becomes a List<object> of its values, as repeated length-delimited fields do
        private void AddFieldValue(Dictionary<string, object> dictionary, string key, object value)
        {
            // A key that already holds a list is appended to; any other existing value is wrapped
            // in a list with the new one. Example: 7 then 9 gives [7, 9], and a third value 4
            // gives [7, 9, 4].
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, value);
            else if (dictionary[key].GetType() == typeof(List<object>))
                ((List<object>)dictionary[key]).Add(value);
            else
                dictionary[key] = new List<object> { dictionary[key], value };
        }

        /// <summary>
        /// Returns true when every byte is from 32 to 127 or is one of the listed high bytes, which
        /// skip the bytes after them as part of one character. Byte 194 skips one, 224, 226 and 237
        /// skip two, and 240 skips three, without checking what the skipped bytes hold. Byte 195
        /// skips one only when at least two bytes follow it. Any other byte, such as zero, tab or
        /// newline, gives false; an empty array gives true.
        /// </summary>
        private bool AreAllCharactersViewable(byte[] passedBytes)
        {
            for (int count = 0; count < passedBytes.Length; count++)
            {
                if (passedBytes[count] < 32 || passedBytes[count] > 127)
                {
                    switch (passedBytes[count])
                    {
                        case 194:
                            if (passedBytes.Length >= count + 1)
                                count += 1;
                            else
                                return false;
                            break;
                        case 224:
                            if (passedBytes.Length >= count + 2)
                                count += 2;
                            else
                                return false;
                            break;
                        case 226:
                            if (passedBytes.Length >= count + 2)
                                count += 2;
                            else
                                return false;
                            break;
                        case 237:
                            if (passedBytes.Length >= count + 2)
                                count += 2;
                            else
                                return false;
                            break;
                        case 240:
                            if (passedBytes.Length >= count + 3)
                                count += 3;
                            else
                                return false;
                            break;
                        default:
                            if (passedBytes[count] == 240 && (count < passedBytes.Length - 4))
                            {
                                count += 3;
                            }
                            else if (passedBytes[count] == 226 && (count < passedBytes.Length - 3))
                                count += 2;
                            else
                            {
                                if (new List<int> { 194, 195 }.Contains(passedBytes[count]) && count < passedBytes.Length - 2)
                                    count += 1;
                                else return false;
                            }
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Example: "é" counts 1 byte as ASCII and 2 as UTF-8, so the result is true, while "abc"
        /// gives 3 and 3, so it is false.
        /// </summary>
        public static bool IsUnicode(string input)
        {
            var asciiBytesCount = Encoding.ASCII.GetByteCount(input);
            var unicodeBytesCount = Encoding.UTF8.GetByteCount(input);
            return asciiBytesCount != unicodeBytesCount; //Once ascii byte count != unicode byte count. I can say its a unicode
        }

        /// <summary>
        /// Maps a wire type to the byte count of fixed fields (8 or 4) or to a negative marker: -1
        /// for varint, -2 for length-delimited, -3 for wire type 3, -98 for wire type 7, and -99
        /// for 4, 6 and anything else. Both parsers switch on these values, so changing a code
        /// means changing those switches.
        /// </summary>
        private int GetObjectSize(int wireType)
        {
            switch (wireType)
            {
                //Varint
                case 0:
                    return -1;
                //64-bit
                case 1:
                    return 8;
                //Length delimited
                case 2:
                    return -2;
                //Group - NOT USED! DEFAULT
                case 3:
                    return -3;
                //Group - NOT USED! DEFAULT
                case 4:
                    return -99;
                //32-bit
                case 5:
                    return 4;
                //Group - NOT USED! DEFAULT
                case 7:
                    return -98;
                default:
                    return -99;
            }
        }

        /// <summary>
        /// Drops each byte's top bit and reverses the seven-bit groups, since varints store the
        /// lowest group first. It then joins the groups and parses them as binary. Example: 0xAC
        /// 0x02 gives 0101100 and 0000010, joined as 00000100101100 = 300. A value that does not
        /// fit in 64 bits makes Convert.ToUInt64 throw, which HandleBlock catches and the top level
        /// does not.
        /// </summary>
        private UInt64 CalculateVarintValue(List<int> varint)
        {
            List<string> bitGroups = new List<string>();
            foreach (int varintByte in varint)
            {
                string tempBitsString = Convert.ToString(varintByte, 2).PadLeft(8, '0').Substring(1);
                bitGroups.Add(tempBitsString);
            }

            bitGroups.Reverse();

            string bitStringToConvert = "";

            foreach (string bitGroup in bitGroups)
            {
                bitStringToConvert += bitGroup;
            }

            UInt64 returnValue = Convert.ToUInt64(bitStringToConvert, 2);
            return returnValue;
        }
    }
}
