/*
 * Caches resolved design-time bindings so that equal bindings are resolved once and later copies
 * reuse the result. Bindings are keyed by a DesignTimeBindingDescriptor in one SwapingMap, and a
 * second SwapingMap maps binding syntax nodes to their bindings. Bindings are resolved either one
 * at a time through ResolveBinding, or queued with AddToBulk and resolved together by
 * ResolveBulkOperation, which sends all cache misses to the resolver in a single call.
 * MarkNewVersion calls Swap on both maps at once, and both maps take their swapping period from
 * the persistent environment configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public class BindingRegistry
    {
        /// <summary>
        /// New Guid per registry instance, so two registries can be told apart.
        /// </summary>
        public Guid BindingRegistryId { get; } = Guid.NewGuid();

        public DesignTimeBindingTypeResolver BindingTypeResolver { get; }

        
        private readonly IEnvironmentConfiguration environmentConfiguration;
        
        /// <summary>
        /// Cache of bindings keyed by the descriptor of the binding, written by ResolveBinding and
        /// ResolveBulkOperation.
        /// </summary>
        private SwapingMap<DesignTimeBindingDescriptor, DesignTimeBinding> _designTimeBindingMap;
        /// <summary>
        /// Lookup from a binding syntax node's descriptor to its binding, written by
        /// SetSyntaxToBindingReference and read by GetBindingByNode.
        /// </summary>
        private SwapingMap<DothtmlBindingNodeDescriptor, DesignTimeBinding> _dothtmlNodeToDescriptorMap;
        
        /// <summary>
        /// Lock taken by ResolveBinding and SetSyntaxToBindingReference around their map access.
        /// </summary>
        private object _mapLocker = new object();

        /// <summary>
        /// Bindings queued by AddToBulk; ResolveBulkOperation replaces it with a new empty bag once
        /// it has taken the queued items.
        /// </summary>
        private ConcurrentBag<DesignTimeBinding> bulkOperation = new ConcurrentBag<DesignTimeBinding>();

        public BindingRegistry(
            DesignTimeBindingTypeResolver bindingTypeResolver,
            IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            this.environmentConfiguration = environmentConfigurationProvider.GetConfiguration();
            
            BindingTypeResolver = bindingTypeResolver;
            // The swapping period is handed to the map as a delegate over the persistent
            // configuration rather than as a fixed value.
            _designTimeBindingMap =
                new SwapingMap<DesignTimeBindingDescriptor, DesignTimeBinding>(
                    () => environmentConfiguration.GetPersistent().SwappingPeriod);
            _dothtmlNodeToDescriptorMap =
                new SwapingMap<DothtmlBindingNodeDescriptor, DesignTimeBinding>(
                    () => environmentConfiguration.GetPersistent().SwappingPeriod);
        }
        
        public DesignTimeBinding GetBindingByNode(DothtmlBindingNode node)
        {
            var descriptor = DothtmlBindingNodeDescriptor.Create(node);
            // When no binding was registered for this node, result stays at its default value and
            // that is what the method returns.
            _dothtmlNodeToDescriptorMap.TryGetValue(descriptor, out var result);
            
            return result;
        }

        public void AddToBulk(DesignTimeBinding binding)
        {
            bulkOperation.Add(binding);
        }

        /// <summary>
        /// Bulk operation intended to be used during control tree resolver or similar. Calling this method is equivalent to calling <see cref="ResolveBinding"/> on all added bindings
        /// Bindings that need resolving are added via <see cref="AddToBulk"/> method.
        /// </summary>
        public void ResolveBulkOperation()
        {
            // With nothing queued the method returns without calling the resolver or touching the
            // cache.
            if (bulkOperation.Count == 0)
            {
                return;
            }

            // On an empty cache the queued bag itself is populated, with no lookups; otherwise a
            // fresh bag collects only the misses, e.g. 3 queued bindings with 1 cache hit leave 2
            // to populate.
            var bindingsToPopulate = _designTimeBindingMap.Count == 0 ? bulkOperation : new ConcurrentBag<DesignTimeBinding>();

            if (_designTimeBindingMap.Count > 0)
            {
                foreach (var designTimeBinding in bulkOperation)
                {
                    var descriptor = DesignTimeBindingDescriptor.Create(designTimeBinding);
                    if (!_designTimeBindingMap.TryGetValue(descriptor, out var binding))
                    {
                        bindingsToPopulate.Add(designTimeBinding);
                        continue;
                    }
                
                    // A cache hit copies the resolved state from the cached binding instead of
                    // resolving it again.
                    designTimeBinding.CopyFrom(binding);
                }
            }

            // The queue is replaced before population, so bindings added from here on wait for the
            // next bulk call.
            bulkOperation = new ConcurrentBag<DesignTimeBinding>();
            BindingTypeResolver.PopulateAllBindings(bindingsToPopulate.ToList());
            
            foreach (var designTimeBinding in bindingsToPopulate)
            {
                var descriptor = DesignTimeBindingDescriptor.Create(designTimeBinding);
                // Each newly populated binding is cached under its descriptor, so later single or
                // bulk calls get hits for it.
                _designTimeBindingMap.Set(descriptor, designTimeBinding);

            }
        }
        
        public void SetSyntaxToBindingReference(DesignTimeBinding binding)
        {
            lock (_mapLocker)
            {
                // The key comes from the binding's own syntax node, which is what GetBindingByNode
                // looks up later.
                var descriptor = DothtmlBindingNodeDescriptor.Create(binding.BindingNode);
                _dothtmlNodeToDescriptorMap.Set(descriptor, binding);                
            }
        }
        
        public DesignTimeBinding ResolveBinding(DesignTimeBinding binding)
        {
            var bindingDescriptor = DesignTimeBindingDescriptor.Create(binding);

            lock (_mapLocker)
            {
	            // The lookup and the store below run inside one lock, so the check and the write
	            // happen together.
	            if (!_designTimeBindingMap.TryGetValue(bindingDescriptor, out var parentBinding)) 
	            {                
	                BindingTypeResolver.PopulateBinding(binding);
	            }
	            else
	            {
	                binding.CopyFrom(parentBinding);
	            }

	            // Whether populated or copied, the binding must end up resolved; otherwise an
	            // exception is thrown and nothing is cached.
	            if (!binding.IsResolved)
	            {
	                throw new Exception("NOOOOOO!!");
	            }

	            // The caller's instance is stored under the descriptor even on a cache hit.
	            _designTimeBindingMap.Set(bindingDescriptor, binding);
            }
            
            // Returns the same instance that was passed in, now filled.
            return binding;
        }

        public void MarkNewVersion()
        {
            // Both maps are swapped together, so the binding cache and the node lookup stay on the
            // same version.
            this._designTimeBindingMap.Swap();
            this._dothtmlNodeToDescriptorMap.Swap();
        }
    }
}
