/*
 * Searches JSON trees for properties by name and turns Json.NET Schema validation results into
 * flat, readable messages. IsValidEx runs schema validation and passes any failures to
 * FormatErrors. FormatErrors walks each error and its child errors recursively and writes one
 * "line N, ..." string per error, using that prefix to skip a second message for a line already
 * reported. For AnyOf failures it calls GetValueEx to fetch the object at the error's path and
 * labels the messages with its "@type" value. The remaining helpers strip layout characters from a
 * string and convert a string to a T through a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Brimerel.Adapt.Util
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Collects, depth first, the value of every property with this name at any depth, parent
        /// before descendants: for {"a":{"a":1}} and "a" the result is the object {"a":1} followed
        /// by 1.
        /// </summary>
        public static List<JToken> FindTokens(this JToken containerToken, string name)
        {
            List<JToken> matches = new List<JToken>();
            FindTokens(containerToken, name, matches);
            return matches;
        }

        private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                    }
                    // Recursion continues into a matched value too, so a property nested under a
                    // same-named property is also returned.
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    // Only array elements are searched; primitive tokens end the recursion.
                    FindTokens(child, name, matches);
                }
            }
        }

        /// <summary>
        /// Removes tabs, line breaks and curly braces from the input string
        /// </summary>
        public static string ReplaceSpecialCharacters(string inputstring)
        {
            // Spaces and all other characters stay: "{\ta }\r\n" becomes "a ".
            return Regex.Replace(inputstring, @"\t|\n|\r|\{|\}", "");
        }

        #region validate JSON
        public static bool IsValidEx(this JObject jObject, JSchema schema, out IList<string> errors)
        {
            bool result = false;

            IList<ValidationError> validationErros;

            if (!jObject.IsValid(schema, out validationErros))
            {
                errors = FormatErrors(jObject, validationErros);
            }
            else
            {
                // errors is set on both branches and is empty on success, so callers never get
                // null from it.
                errors = new List<string>();
                result = true;
            }

            return result;
        }

        public static IList<string> FormatErrors(this JObject jObject, IList<ValidationError> errors)
        {
            List<string> result = new List<string>();

            // A null or empty error list, including a child list at the bottom of the recursion,
            // yields an empty result.
            if (errors is null || errors.Count == 0)
            {
                return result;
            }

            foreach (ValidationError error in errors)
            {
                switch (error.ErrorType)
                {
                    case ErrorType.AllOf:
                        {
                            // AllOf children are all reported with no same-line check, each
                            // followed by its own child errors.
                            foreach (ValidationError childError in error.ChildErrors)
                            {
                                string schemaId = childError.SchemaId.OriginalString.Replace("#", string.Empty);
                                string message = string.Format("line {0}, schemaId: {1}, path: {2}, {3}",
                                                                                   childError.LineNumber,
                                                                                   schemaId,
                                                                                   childError.Path,
                                                                                   childError.Message);

                                result.Add(message);
                                // Each recursive call builds its own list, so the line check
                                // inside it sees only messages from that subtree; after AddRange,
                                // later checks in this call see them too.
                                result.AddRange(jObject.FormatErrors(childError.ChildErrors));
                            }

                            break;
                        }
                    case ErrorType.AnyOf:
                        {
                            // The error path locates the object that failed AnyOf, and its "@type"
                            // value labels the messages; when that object or property is missing,
                            // the AnyOf error adds nothing.
                            dynamic typeValue = ((dynamic)jObject.GetValueEx(error.Path))?["@type"];

                            if (typeValue != null)
                            {
                                foreach (var childError in error.ChildErrors)
                                {
                                    if (!result.Any(x => x.StartsWith("line " + childError.LineNumber + ",")))
                                    {
                                        string message = string.Format("line {0}, type: {1}, path: {2}, error: {3}",
                                                                                        childError.LineNumber,
                                                                                        typeValue,
                                                                                        childError.Path,
                                                                                        childError.Message);

                                        result.Add(message);
                                        result.AddRange(jObject.FormatErrors(childError.ChildErrors));
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        {
                            string schemaId = error.SchemaId.OriginalString.Replace("#", string.Empty);

                            // The same line check applies here. A message counts as the same line
                            // only when it starts with exactly that line number.
                            if (!result.Any(x => x.StartsWith("line " + error.LineNumber + ",")))
                            {
                                string message = string.Format("line {0}, schemaId: {1}, path: {2}, error: {3}",
                                                                                error.LineNumber,
                                                                                schemaId,
                                                                                error.Path,
                                                                                error.Message);
                                result.Add(message);
                                result.AddRange(jObject.FormatErrors(error.ChildErrors));
                            }
                        }
                        break;
                }
            }

            return result;
        }

        public static object GetValueEx(this JObject jObject, string path)
        {
            object result;

            string pattern = @"^@[a-z]+\[\d+\]$";

            if (Regex.Match(path, pattern, RegexOptions.IgnoreCase).Success)
            {
                string pathName = path.Substring(0, path.IndexOf('['));
                int startPos = path.IndexOf('[') + 1;
                int endPos = path.IndexOf(']');
                // For "@items[2]", the name is "@items" and the digits between the brackets give
                // 2, so the result is the element at index 2 of that property's value. Digits
                // beyond the int range make int.Parse throw.
                int id = int.Parse(path.Substring(startPos, endPos - startPos));

                result = jObject?[pathName]?[id];
            }
            else
            {
                result = jObject?[path];
            }

            return result;
        }
        #endregion

        public static T ToEnum<T>(this string value)
        {
            // Wrapping the text in quotes makes Json.NET read it as a JSON string value and apply
            // its own string conversion to T.
            return JsonConvert.DeserializeObject<T>("\"" + value + "\"");
        }
    }
}
