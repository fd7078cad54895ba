/*
 * Presents dothtml to the web editor's IHtmlSchema interface as a non-HTML schema with a fixed
 * URI, a friendly name, no backing file and an empty element table.
 */
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DothtmlSchema : IHtmlSchema
    {
        /// <summary>
        /// Public so other code can match this schema by URI; Uri below returns this same constant.
        /// </summary>
        public const string DothtmlSchemaUri = "http://dotvvm.com/dothtmlschema/";
        public DothtmlSchema(string url)
        {
        }

        /// <summary>
        /// Every read builds a new empty dictionary, so the schema lists no elements and anything a
        /// caller adds to the returned dictionary is not kept.
        /// </summary>
        public IDictionary<string, IHtmlElementInfo> AllElements => new Dictionary<string, IHtmlElementInfo>();

        public string File => "/NOFILE";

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
