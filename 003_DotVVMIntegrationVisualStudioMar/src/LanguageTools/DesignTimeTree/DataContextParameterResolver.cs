/*
 * Lists the local parameters that a binding expression can refer to at design time. First come the
 * data-context variables derived from a DesignTimeDataContextStack, then the default extension
 * parameters from the DotVVM configuration, then those of the current data context. Extension
 * parameter types are converted to Roslyn symbols through the shared CompilationTypeFinder.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextParameterResolver
    {
        private readonly DotvvmConfiguration dotvvmConfiguration;
        private readonly CompilationTypeFinder compilationTypeFinder;

        public DataContextParameterResolver(
            DotvvmConfiguration dotvvmConfiguration,
            CompilationTypeFinder compilationTypeFinder)
        {
            this.dotvvmConfiguration = dotvvmConfiguration;
            this.compilationTypeFinder = compilationTypeFinder;
        }

        public IEnumerable<BindingLocalParameter> GetBindingLocalParameters(
            DesignTimeDataContextStack dataContextStack)
        {
            return GetDataContextBindingParameters(dataContextStack)
                .Concat(GetExtensionParameters(dataContextStack));
        }

        /// <summary>
        /// Walks from the current data context up to the root. For a stack child, parent, root with
        /// completionFilter false, it yields _this=child, _parent0=child, _parent=parent,
        /// _parent1=parent, _parent2=root and _root=root, in that order. With completionFilter
        /// true, _parent0 and _parent1 are left out. A null stack yields only _this, with a null
        /// type.
        /// </summary>
        private static IEnumerable<BindingLocalParameter> GetDataContextBindingParameters(DesignTimeDataContextStack dataContext, bool completionFilter = false)
        {
            yield return new BindingLocalParameter("_this", dataContext?.DataContextType);

            int index = 0;
            while (dataContext != null)
            {
                if (index == 1)
                {
                    yield return new BindingLocalParameter("_parent", dataContext.DataContextType);
                }
                if (index > 1 || !completionFilter)
                {
                    yield return new BindingLocalParameter("_parent" + index, dataContext.DataContextType);
                }

                if (dataContext.Parent == null)
                {
                    yield return new BindingLocalParameter("_root", dataContext?.DataContextType);
                }
                dataContext = dataContext.Parent;
                index++;
            }
        }

        private IEnumerable<BindingLocalParameter> GetExtensionParameters(DesignTimeDataContextStack dataContext)
        {
            return GetDefaultExtensionParamaters()
                .Concat(GetExtensionParametersForDataContext(dataContext));
        }

        private IEnumerable<BindingLocalParameter> GetDefaultExtensionParamaters()
        {
            // A null DefaultExtensionParameters collection yields no parameters. A parameter whose
            // type cannot be converted gets a null type symbol.
            return dotvvmConfiguration.Markup.DefaultExtensionParameters
                ?.Select(s => new BindingLocalParameter(s.Identifier,
                    this.compilationTypeFinder.EnsureDesignTime(s.ParameterType)?.Symbol)) ??
                Enumerable.Empty<BindingLocalParameter>();
        }

        private IEnumerable<BindingLocalParameter> GetExtensionParametersForDataContext(DesignTimeDataContextStack dataContext)
        {
            // Each entry from GetCurrentExtensionParameters is a pair whose second item is the
            // parameter. A null stack or a null result yields nothing.
            return dataContext != null ?
                dataContext.GetCurrentExtensionParameters()
                ?.Select(s => s.Item2)
                .Select(s => new BindingLocalParameter(s.Identifier,
                    this.compilationTypeFinder.EnsureDesignTime(s.ParameterType)?.Symbol))
                ?? Enumerable.Empty<BindingLocalParameter>()
                :
                Enumerable.Empty<BindingLocalParameter>();
        }
    }
}
