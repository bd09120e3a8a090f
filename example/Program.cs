/*
 * Reads a protobuf file named on the command line, decodes it with ProtobufDecoder, and prints
 * either the whole field tree or the value at one key path, indented two spaces per level. Main
 * removes the --alternates flag from the arguments and makes the file path absolute before
 * changing the working directory. It then parses the file and passes the results to PrintEntry,
 * which recurses through dictionaries and lists.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using ProtobufParser;

namespace ProtobufParser.Example
{
    // Does the host program's part: decodes a protobuf file and prints the tree or one key's value.
    // Usage: <file> [key path] [--alternates]
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool alternates = args.Contains("--alternates");
            string[] positional = args.Where(arg => arg != "--alternates").ToArray();
            if (positional.Length == 0)
            {
                Console.Error.WriteLine("Usage: <protobuf file> [key path] [--alternates]");
                return 2;
            }

            // The path is made absolute before the directory change below, so a relative argument
            // still resolves against the caller's working directory.
            string filePath = Path.GetFullPath(positional[0]);
            //The decoder loads other parsers' DLLs from the current directory, as its host runs beside its plug-ins
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            ProtobufDecoder decoder = new ProtobufDecoder();
            Console.WriteLine(decoder.IdentifyParser() + " " + decoder.IdentifyParserVersion());
            try
            {
                decoder.ParseProtobuf(null, filePath, alternates);
            }
            catch (InvalidDataException e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                return 1;
            }

            if (positional.Length > 1)
            {
                // A missing key makes FindKey return null, which PrintEntry prints as "name = "
                // with nothing after it.
                PrintEntry(positional[1], decoder.FindKey(positional[1], true), 0);
            }
            else
            {
                foreach (DictionaryEntry entry in (IDictionary)decoder.ReturnEntireDictionary())
                    PrintEntry(entry.Key.ToString(), entry.Value, 0);
            }
            return 0;
        }

        private static void PrintEntry(string name, object value, int depth)
        {
            string indent = new string(' ', depth * 2);
            if (value is byte[] bytes)
            {
                // Any byte below 32 or equal to 127 switches the output to hex, so text ending in
                // a newline, such as {0x61, 0x0A}, prints as 610A rather than as text.
                bool hasControl = bytes.Any(b => b < 32 || b == 127);
                Console.WriteLine(indent + name + " = " + (hasControl ? Convert.ToHexString(bytes) : Encoding.UTF8.GetString(bytes)));
            }
            else if (value is IDictionary dictionary)
            {
                Console.WriteLine(indent + name);
                foreach (DictionaryEntry entry in dictionary)
                    PrintEntry(entry.Key.ToString(), entry.Value, depth + 1);
            }
            else if (value is IList list)
            {
                Console.WriteLine(indent + name);
                for (int i = 0; i < list.Count; i++)
                    PrintEntry(i.ToString(), list[i], depth + 1);
            }
            else
            {
                Console.WriteLine(indent + name + " = " + value);
            }
        }
    }
}
