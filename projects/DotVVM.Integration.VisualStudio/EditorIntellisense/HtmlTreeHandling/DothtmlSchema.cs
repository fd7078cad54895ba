/*
 * Defines an IHtmlSchema whose identity is the fixed Dothtml schema URI and that reports itself as
 * not HTML. Its element dictionary is empty, its file is the placeholder "/NOFILE", and its lookup
 * and type members raise NotImplementedDotvvmFunctionException instead of returning data.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DothtmlSchema : IHtmlSchema
    {
        /// <summary>
        /// Uri returns this constant, so any comparison against the schema's Uri matches this exact
        /// string, trailing slash included.
        /// </summary>
        public const string DothtmlSchemaUri = "http://dotvvm.com/dothtmlschema/";
        public DothtmlSchema(string url)   
        {            
         
        }   
       
        
        /// <summary>
        /// Each read builds a new empty dictionary, so entries added through this property are not
        /// kept for later reads.
        /// </summary>
        public IDictionary<string, IHtmlElementInfo> AllElements => new Dictionary<string, IHtmlElementInfo>();
        public string File => "/NOFILE";

        public string FriendlyName => "Dothtml Schema";

        /// <summary>
        /// Reported as not HTML so that callers checking this flag do not treat Dothtml as a plain
        /// HTML schema.
        /// </summary>
        public bool IsHtml => false;

        public bool IsSupplemental => throw new NotImplementedDotvvmFunctionException();

        public string Uri => DothtmlSchemaUri;

        public ICollection<IHtmlElementInfo> GetDerivedTypes(string typeName)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public IHtmlItemDescription GetDescriptionById(int id)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public IHtmlElementInfo GetElementInfo(string name)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public string GetPropertyValue(SchemaItemProperty propertyType)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public ICollection<IHtmlElementInfo> GetTopLevelElements()
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public bool IsDerivedFrom(string qualifiedTypeName, string qualifiedBaseTypeName)
        {
            throw new NotImplementedDotvvmFunctionException();
        }

        public bool IsPropertyValueEqual(SchemaItemProperty propertyType, string value, bool caseSensitive)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
