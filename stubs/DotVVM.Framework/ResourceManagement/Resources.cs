// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;

namespace DotVVM.Framework.ResourceManagement
{
    // Registered resources (scripts, stylesheets) and where they are served from. Rendering them into a page is a
    // job of the web framework at run time and is not part of this stand-in.

    public interface IResource
    {
    }

    public enum ResourceRenderPosition
    {
        Head,
        Body
    }

    public abstract class ResourceBase : IResource
    {
        protected ResourceBase(ResourceRenderPosition renderPosition)
        {
            RenderPosition = renderPosition;
        }

        public ResourceRenderPosition RenderPosition { get; }
        public string[] Dependencies { get; set; } = new string[0];

        public abstract void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName);
    }

    public interface ILinkResource : IResource
    {
        IEnumerable<IResourceLocation> GetLocations(string rendererName = null);
    }

    /// <summary>A resource served from a location, with optional fallback locations.</summary>
    public abstract class LinkResourceBase : ResourceBase, ILinkResource
    {
        protected LinkResourceBase(ResourceRenderPosition renderPosition, string mimeType, IResourceLocation location) : base(renderPosition)
        {
            MimeType = mimeType;
            Location = location;
        }

        protected LinkResourceBase(ResourceRenderPosition renderPosition, string mimeType) : this(renderPosition, mimeType, null)
        {
        }

        public string MimeType { get; }
        public IResourceLocation Location { get; set; }
        public ResourceLocationFallback LocationFallback { get; set; }
        public string IntegrityHash { get; set; }
        public bool VerifyResourceIntegrity { get; set; }

        /// <summary>The location, then the fallback locations.</summary>
        public IEnumerable<IResourceLocation> GetLocations(string rendererName = null)
            => new[] { Location }.Where(l => l != null).Concat(LocationFallback?.AlternativeLocations ?? Enumerable.Empty<IResourceLocation>());

        public override void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
        {
            foreach (var location in GetLocations())
                RenderLink(location, writer, context, resourceName);
        }

        public abstract void RenderLink(IResourceLocation location, IHtmlWriter writer, IDotvvmRequestContext context, string resourceName);
    }

    public class ScriptResource : LinkResourceBase
    {
        public ScriptResource(IResourceLocation location, bool defer = false) : base(ResourceRenderPosition.Body, "text/javascript", location)
        {
            Defer = defer;
        }

        public bool Defer { get; }

        /// <summary>
        /// Throws instead of writing the script element that DotVVM's ScriptResource renders for
        /// each location.
        /// </summary>
        public override void RenderLink(IResourceLocation location, IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
            => throw new NotSupportedException("Rendering is not part of this stand-in.");
    }

    public class StylesheetResource : LinkResourceBase
    {
        public StylesheetResource(IResourceLocation location) : base(ResourceRenderPosition.Head, "text/css", location)
        {
        }

        /// <summary>
        /// Throws instead of writing the stylesheet link element that DotVVM's StylesheetResource
        /// renders.
        /// </summary>
        public override void RenderLink(IResourceLocation location, IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
            => throw new NotSupportedException("Rendering is not part of this stand-in.");
    }

    public class InlineScriptResource : ResourceBase
    {
        public InlineScriptResource(string code, ResourceRenderPosition renderPosition = ResourceRenderPosition.Head, bool defer = false) : base(renderPosition)
        {
            Code = code;
            Defer = defer;
        }

        public string Code { get; }
        public bool Defer { get; }

        /// <summary>
        /// Throws instead of writing the code inside a script element, as DotVVM's
        /// InlineScriptResource does.
        /// </summary>
        public override void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
            => throw new NotSupportedException("Rendering is not part of this stand-in.");
    }

    public class InlineStylesheetResource : ResourceBase
    {
        public InlineStylesheetResource(string code) : base(ResourceRenderPosition.Head)
        {
            Code = code;
        }

        public string Code { get; }

        /// <summary>
        /// Throws instead of writing the code inside a style element, as DotVVM's
        /// InlineStylesheetResource does.
        /// </summary>
        public override void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
            => throw new NotSupportedException("Rendering is not part of this stand-in.");
    }

    public interface IResourceLocation
    {
        string GetUrl(IDotvvmRequestContext context, string name);
    }

    /// <summary>A file of the web application.</summary>
    public class FileResourceLocation : IResourceLocation
    {
        public FileResourceLocation(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        /// <summary>
        /// Throws, while DotVVM's FileResourceLocation gives a URL from which the application
        /// serves the file.
        /// </summary>
        public string GetUrl(IDotvvmRequestContext context, string name) => throw new NotSupportedException("Serving files is not part of this stand-in.");
    }

    public class UrlResourceLocation : IResourceLocation
    {
        public UrlResourceLocation(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public string GetUrl(IDotvvmRequestContext context, string name) => Url;
    }

    /// <summary>Code written into the page itself.</summary>
    public class InlineResourceLocation : IResourceLocation
    {
        public InlineResourceLocation(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public string GetUrl(IDotvvmRequestContext context, string name) => throw new NotSupportedException("An inline resource has no URL.");
    }

    /// <summary>Locations tried when the JavaScript condition says the first one failed.</summary>
    public class ResourceLocationFallback
    {
        public ResourceLocationFallback(string javascriptCondition, params IResourceLocation[] alternativeLocations)
        {
            JavascriptCondition = javascriptCondition;
            AlternativeLocations = alternativeLocations ?? new IResourceLocation[0];
        }

        public string JavascriptCondition { get; }
        public IResourceLocation[] AlternativeLocations { get; }
    }

    /// <summary>Resources by name, plus named parent repositories.</summary>
    public class DotvvmResourceRepository
    {
        private readonly Dictionary<string, IResource> resources = new Dictionary<string, IResource>(StringComparer.Ordinal);
        private readonly Dictionary<string, DotvvmResourceRepository> parents = new Dictionary<string, DotvvmResourceRepository>(StringComparer.Ordinal);

        public IReadOnlyDictionary<string, IResource> Resources => resources;

        public IReadOnlyDictionary<string, DotvvmResourceRepository> Parents => parents;

        public void Register(string name, IResource resource, bool replaceIfExists = true)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A resource needs a name.", nameof(name));
            if (resource == null) throw new ArgumentNullException(nameof(resource));
            if (!replaceIfExists && resources.ContainsKey(name))
                throw new InvalidOperationException($"The resource '{name}' is already registered.");
            resources[name] = resource;
        }

        public void RegisterNamedParent(string name, DotvvmResourceRepository parent)
        {
            parents[name] = parent;
        }

        /// <summary>The resource of this name, else from the parents; null when none.</summary>
        public IResource FindResource(string name)
        {
            if (name != null && resources.TryGetValue(name, out var resource)) return resource;
            return parents.Values.Select(p => p.FindResource(name)).FirstOrDefault(r => r != null);
        }
    }
}
