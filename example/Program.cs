/*
 * Console example that loads the schema file named first and checks the document file named second
 * with IsValidEx, printing "valid" and every error line. It then encrypts the document text with a
 * fixed password, decrypts it again and reports whether the text came back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Brimerel.Adapt.Util.Example
{
    /// <summary>
    /// Usage: dotnet run --project example -- SCHEMA.json DOCUMENT.json
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            JSchema schema;
            // Both paths must be given: with fewer than two arguments an IndexOutOfRangeException
            // ends the run before anything is printed.
            using (JsonTextReader reader = new JsonTextReader(File.OpenText(args[0])))
            {
                schema = JSchema.Load(reader);
            }

            string text = File.ReadAllText(args[1]);
            IList<string> errors;

            if (JObject.Parse(text).IsValidEx(schema, out errors))
            {
                Console.WriteLine("valid");
            }
            foreach (string error in errors)
            {
                Console.WriteLine(error);
            }

            string encrypted = Cryptor.Encrypt(text, "example password");
            bool cameBack = Cryptor.Decrypt(encrypted, "example password") == text;
            Console.WriteLine(cameBack ? "round trip: text came back" : "round trip: text did not come back");
        }
    }
}
