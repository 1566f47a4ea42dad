using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;

namespace Brimerel.Adapt.Util
{
    public class JsonHelperBase
    {
        /// <summary>
        /// Filled by the deserializer's Error handler. Nothing shown ever clears it, so messages
        /// pile up across calls on one instance.
        /// </summary>
        protected List<string> _errors = new List<string>();

        /// <summary>
        /// Encrypted license key.
        /// </summary>
        private static readonly string _encryptedLicenseKey = @"<encrypted-license-key>";

        protected readonly JsonSerializerSettings _jsonDeSerializerSettings;
        /// <summary>
        /// Runs once, before first use of the type. If the license cannot be decrypted or
        /// registered, the type fails to initialize and every later use throws.
        /// </summary>
        static JsonHelperBase()
        {
            // Register the Json.NET Schema license.
            License.RegisterLicense(Cryptor.Decrypt(_encryptedLicenseKey, "<license-password>"));
        }          

        protected JsonHelperBase(IList<JsonConverter> converters)
        {
            // Attach a Json deserializer to the current class.
            _jsonDeSerializerSettings = new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    // Marking the error handled lets deserialization carry on past the bad member,
                    // so callers may get a partly filled object with the reason left in _errors.
                    _errors.Add(args.ErrorContext.Error.Message);
                    args.ErrorContext.Handled = true;
                },
                Converters = converters,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }

        #region Serialize and Deserialize JSON
        /// <summary>
        /// Helper method for json deserialization.
        /// </summary>
        public T Deserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString, _jsonDeSerializerSettings);
        }

        /// <summary>
        /// Converts obj into a json formatted string
        /// </summary>
        /// <param name="obj">item to convert</param>
        /// <param name="jsonFormating">if true - json which is easier to read, but larger</param>
        public string SearializeJson<T>(T obj, Formatting jsonFormating = Formatting.None)
        {

            // Separate settings: enums are written as their names, null members are left out, and
            // no type names are emitted.
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Converters = new List<JsonConverter>
                {
                  new StringEnumConverter()
                }
            };

            return JsonConvert.SerializeObject(obj, jsonFormating, serializerSettings);
        }

        #endregion

        #region validate JSON
        /// <summary>
        /// validates json string
        /// </summary>
        /// <param name="jsonString">string to validate</param>
        /// <param name="validationErros">error of parsing and json validation action. If there are no errors - then null</param>
        /// <returns>true if string is valid otherewise - false</returns>
        public virtual bool ValidateJsonString(string jsonString, out IList<string> validationErros)
        {
            // The base implementation always reports invalid, with no error list.
            validationErros = null;
            return false;
        }

        public bool ValidateJsonStringWithSchema(string schemaPath, string jsonString, out IList<string> validationErros)
        {
            var result = false;

            // A missing schema file is rejected before any parsing happens.
            if (!File.Exists(schemaPath))
            {
                throw new ArgumentNullException("File directory path or file does not exists:'" + schemaPath + "'");
            }

            JSchema schema = null;
            using (StreamReader file = File.OpenText(schemaPath))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                schema = JSchema.Load(reader);
            }

            // Throws on malformed JSON or when the root is not an object. Those failures are not
            // turned into validation messages.
            JObject jObject = JObject.Parse(jsonString);

            // validationErros holds an empty list on success and formatted messages on failure.
            if (jObject.IsValidEx(schema, out validationErros))
            {
                result = true;
            }

            return result;
        }
        #endregion
    }
}
