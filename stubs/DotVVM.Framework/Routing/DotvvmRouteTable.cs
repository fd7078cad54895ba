// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DotVVM.Framework.Routing
{
    /// <summary>A route: its name, URL pattern and page; the parameters are the {name} parts of the pattern.</summary>
    public class RouteBase
    {
        private static readonly Regex parameterRegex = new Regex(@"\{\s*([^{}:?=\s]+)", RegexOptions.Compiled);

        public RouteBase(string routeName, string url, string virtualPath)
        {
            RouteName = routeName;
            Url = url;
            VirtualPath = virtualPath;
        }

        public string RouteName { get; }
        public string Url { get; }
        public string VirtualPath { get; }

        public IEnumerable<string> ParameterNames
            => parameterRegex.Matches(Url ?? "").Cast<Match>().Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>The routes of an application, in registration order; names are unique.</summary>
    public sealed class DotvvmRouteTable : IEnumerable<RouteBase>
    {
        private readonly List<RouteBase> routes = new List<RouteBase>();

        public void Add(string routeName, string url, string virtualPath, object presenterFactory = null)
        {
            if (routes.Any(r => string.Equals(r.RouteName, routeName, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"The route '{routeName}' is already registered.");
            routes.Add(new RouteBase(routeName, url, virtualPath));
        }

        public IEnumerator<RouteBase> GetEnumerator() => routes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
