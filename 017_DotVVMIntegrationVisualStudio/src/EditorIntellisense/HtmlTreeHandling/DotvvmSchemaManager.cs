/*
 * Wraps another HTML schema manager and forwards each call to it. The exceptions are schema URIs
 * with a fixed Dothtml prefix, which get a fresh DothtmlSchema, and one friendly name and one file
 * path, which throw instead of being forwarded.
 */
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmSchemaManager : IHtmlSchemaManager
    {
        private IHtmlSchemaManager original;

        public DotvvmSchemaManager(IHtmlSchemaManager original)
        {
            this.original = original;
        }

        public IEnumerable<string> CustomAttributePrefixes => original.CustomAttributePrefixes;

        public IHtmlSchema GetSchema(string uri)
        {
            // The match is ordinal and case-sensitive. A new schema is built on every call, with
            // nothing cached, and a null uri throws here before the wrapped manager is reached.
            if (uri.StartsWith("http://dotvvm.com/dothtmlschema/", StringComparison.Ordinal))
                return new DothtmlSchema(uri);
            return original.GetSchema(uri);
        }

        public IList<IHtmlSchemaFileInfo> GetSchemaList(Func<IHtmlSchema, bool> filter = null)
        {
            return original.GetSchemaList(filter);
        }

        public string GetSchemaUri(string friendlyName)
        {
            if (friendlyName == "Dothtml Schema")
                throw new NotImplementedException();
            return original.GetSchemaUri(friendlyName);
        }

        public IEnumerable<IHtmlSchema> GetSupplementalSchemas(string customPrefix)
        {
            return original.GetSupplementalSchemas(customPrefix);
        }
        /// <summary>
        /// The lookup runs synchronously on the caller's thread, and its result is wrapped in an
        /// already completed task.
        /// </summary>
        public Task<IEnumerable<IHtmlSchema>> GetSupplementalSchemasAsync(string customPrefix)
        {
            return Task.FromResult(original.GetSupplementalSchemas(customPrefix));
        }
        public IHtmlSchema LoadSchemaFile(string file)
        {
            if (file == "/NOFILE")
                throw new Exception("NOOOOOOOOOO!!");
            return original.LoadSchemaFile(file);
        }
    }
}
