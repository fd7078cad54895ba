/*
 * Describes the HTML schema object that DotvvmSchemaManager.GetSchema creates for URIs starting
 * with DothtmlSchemaUri. It reports a fixed URI, friendly name and file value, marks itself as not
 * HTML and exposes an empty element table. The wrapping manager checks its File and FriendlyName
 * values in LoadSchemaFile and GetSchemaUri.
 */
using System;
using System.Collections.Generic;
using Microsoft.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DothtmlSchema : IHtmlSchema
    {
        /// <summary>
        /// Shared base of the per-project URIs built in DothtmlPrefixResolutionService and matched
        /// by prefix in DotvvmSchemaManager.GetSchema; those two places repeat this string
        /// literally, so all three copies must stay equal.
        /// </summary>
        public const string DothtmlSchemaUri = "http://dotvvm.com/dothtmlschema/";

        public DothtmlSchema(string url)
        {

        }

        /// <summary>
        /// Builds a new empty dictionary on every read, so callers see no elements and anything
        /// they add is not kept.
        /// </summary>
        public IDictionary<string, IHtmlElementInfo> AllElements
        {
            get
            {
                return new Dictionary<string, IHtmlElementInfo>();
            }
        }

        /// <summary>
        /// DotvvmSchemaManager.LoadSchemaFile compares its file argument with this exact value, so
        /// the two strings must match.
        /// </summary>
        public string File => "/NOFILE";

        /// <summary>
        /// DotvvmSchemaManager.GetSchemaUri compares friendly names with this same text.
        /// </summary>
        public string FriendlyName => "Dothtml Schema";

        public bool IsHtml => false;

        public bool IsSupplemental => throw new NotImplementedException();

        public string Uri => DothtmlSchemaUri;

        public ICollection<IHtmlElementInfo> GetDerivedTypes(string typeName)
        {
            throw new NotImplementedException();
        }

        public IHtmlItemDescription GetDescriptionById(int id)
        {
            throw new NotImplementedException();
        }

        public IHtmlElementInfo GetElementInfo(string name)
        {
            throw new NotImplementedException();
        }

        public string GetPropertyValue(SchemaItemProperty propertyType)
        {
            throw new NotImplementedException();
        }

        public ICollection<IHtmlElementInfo> GetTopLevelElements()
        {
            throw new NotImplementedException();
        }

        public bool IsDerivedFrom(string qualifiedTypeName, string qualifiedBaseTypeName)
        {
            throw new NotImplementedException();
        }

        public bool IsPropertyValueEqual(SchemaItemProperty propertyType, string value, bool caseSensitive)
        {
            throw new NotImplementedException();
        }
    }
}
