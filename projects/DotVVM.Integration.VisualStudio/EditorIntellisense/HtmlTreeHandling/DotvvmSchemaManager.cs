/*
 * Wraps the editor's existing schema manager. It intercepts DotVVM schema URIs and two special
 * inputs, and forwards everything else unchanged. The async variants return already-completed
 * tasks that hold the synchronous results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public class DotvvmSchemaManager : IHtmlSchemaManager
    {
        IHtmlSchemaManager original;
        public DotvvmSchemaManager(IHtmlSchemaManager original)
        {
            this.original = original;
        }

        public IEnumerable<string> CustomAttributePrefixes => original.CustomAttributePrefixes;

        public IHtmlSchema GetSchema(string uri)
        {
            // The prefix check is ordinal, so case matters. Each matching call builds a new
            // DothtmlSchema, and nothing is cached.
            if (uri.StartsWith("http://dotvvm.com/dothtmlschema/", StringComparison.Ordinal))
            {
                return new DothtmlSchema(uri);
            }
            return original.GetSchema(uri);
        }

        public Task<IHtmlSchema> GetSchemaAsync(string uri)
        {
            return Task.FromResult(GetSchema(uri));
        }

        public IList<IHtmlSchemaFileInfo> GetSchemaList(Func<IHtmlSchema, bool> filter = null)
        {
            return original.GetSchemaList(filter);
        }

        public string GetSchemaUri(string friendlyName)
        {
            // Asking for the URI of "Dothtml Schema" throws instead of delegating to the wrapped
            // manager.
            if (friendlyName == "Dothtml Schema")
            {
                throw new NotImplementedDotvvmFunctionException();
            }
            return original.GetSchemaUri(friendlyName);
        }

        public IEnumerable<IHtmlSchema> GetSupplementalSchemas(string customPrefix)
        {
            return original.GetSupplementalSchemas(customPrefix);
        }

        public Task<IEnumerable<IHtmlSchema>> GetSupplementalSchemasAsync(string customPrefix)
        {
            return Task.FromResult(original.GetSupplementalSchemas(customPrefix));
        }

        public IHtmlSchema LoadSchemaFile(string file)
        {
            // A path of exactly "/NOFILE" raises an exception and never reaches the wrapped
            // manager.
            if (file == "/NOFILE")
            {
                throw new Exception("NOOOOOOOOOO!!");
            }

            return original.LoadSchemaFile(file);
        }

    }
}
