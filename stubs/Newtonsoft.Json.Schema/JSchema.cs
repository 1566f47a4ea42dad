// Stand-in for Json.NET Schema (Newtonsoft.Json.Schema), which is not used here (AGPL or paid).
// It holds only the members that src/ calls and hands the real validation on to NJsonSchema.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Validation;

namespace Newtonsoft.Json.Schema
{
    public class JSchema
    {
        internal NJsonSchema.JsonSchema Schema { get; private set; }

        /// <summary>
        /// Reads the whole schema from the reader; $refs inside the document are resolved.
        /// </summary>
        public static JSchema Load(JsonReader reader)
        {
            string json = JToken.ReadFrom(reader).ToString();
            return new JSchema { Schema = NJsonSchema.JsonSchema.FromJsonAsync(json).GetAwaiter().GetResult() };
        }
    }

    public enum ErrorType
    {
        Other,
        AllOf,
        AnyOf
    }

    public class ValidationError
    {
        public ErrorType ErrorType { get; private set; }
        public IList<ValidationError> ChildErrors { get; private set; }
        public Uri SchemaId { get; private set; }
        public int LineNumber { get; private set; }
        public string Path { get; private set; }
        public string Message { get; private set; }

        internal static ValidationError From(NJsonSchema.Validation.ValidationError error, NJsonSchema.JsonSchema root)
        {
            var childErrors = (error as ChildSchemaValidationError)?.Errors.SelectMany(e => e.Value) ?? Enumerable.Empty<NJsonSchema.Validation.ValidationError>();
            // Each message here is the NJsonSchema error kind split into words, plus the property
            // name. For example, kind IntegerExpected on count gives "Integer expected for
            // property 'count'.". Json.NET Schema words its messages differently.
            string kind = Regex.Replace(error.Kind.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
            object id = null;
            error.Schema.ExtensionData?.TryGetValue("$id", out id);
            return new ValidationError
            {
                ErrorType = error.Kind == ValidationErrorKind.NotAllOf ? ErrorType.AllOf
                          : error.Kind == ValidationErrorKind.NotAnyOf ? ErrorType.AnyOf
                          : ErrorType.Other,
                ChildErrors = childErrors.Select(e => From(e, root)).ToList(),
                SchemaId = new Uri(error.Schema.Id ?? id as string ?? JsonPathUtilities.GetJsonPath(root, error.Schema), UriKind.RelativeOrAbsolute),
                LineNumber = error.LineNumber,
                Path = error.Token?.Path ?? string.Empty,
                Message = string.Format("{0}{1} for property '{2}'.", char.ToUpperInvariant(kind[0]), kind.Substring(1), error.Property)
            };
        }
    }

    public static class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema, out IList<ValidationError> errors)
        {
            errors = new JsonSchemaValidator().Validate(source, schema.Schema)
                .Select(e => ValidationError.From(e, schema.Schema)).ToList();
            return errors.Count == 0;
        }
    }

    public static class License
    {
        /// <summary>
        /// The licence check stays in force: this stand-in accepts no licence.
        /// </summary>
        public static void RegisterLicense(string license)
        {
            // This stub throws for every licence string, valid or not, unlike Json.NET Schema,
            // which registers a valid licence key.
            throw new InvalidOperationException("No Json.NET Schema licence can be registered with this stand-in.");
        }
    }
}
