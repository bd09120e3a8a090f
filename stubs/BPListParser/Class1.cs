// Stand-in for the outside BPListParser.dll that ProtobufDecoder loads by reflection.
// It hands the parsing of binary and XML property lists to plist-cil and returns
// dictionaries as Dictionary<object, object>, arrays as List<object> and other values as plain .NET values.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace BPListParser
{
    public class Class1
    {
        private object plistRoot;

        public void ParseBPList(byte[] data, string path, bool ignored, bool showAlternates)
        {
            plistRoot = ToPlainValue(PropertyListParser.Parse(data ?? File.ReadAllBytes(path)));
        }

        public object ReturnEntireDictionary()
        {
            return plistRoot;
        }

        private static object ToPlainValue(NSObject node)
        {
            if (node is NSDictionary dictionary)
                return dictionary.ToDictionary(entry => (object)entry.Key, entry => ToPlainValue(entry.Value));
            if (node is NSArray array)
                return array.Select(ToPlainValue).ToList();
            return node.ToObject();
        }
    }
}
