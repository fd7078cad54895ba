/*
 * Builds the local names a design-time binding can use. It starts with _this, _parent, _parentN
 * and _root from the frames of a design-time data context stack. Then come the extension
 * parameters from the configuration's Markup.DefaultExtensionParameters, followed by those of the
 * current stack frame. Each extension parameter type passes through
 * CompilationTypeFinder.EnsureDesignTime, so a type it cannot map arrives as null.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextParameterResolver
    {
        private readonly DotvvmConfiguration dotvvmConfiguration;
        private readonly CompilationTypeFinder compilationTypeFinder;

        public DataContextParameterResolver(DotvvmConfiguration dotvvmConfiguration, CompilationTypeFinder compilationTypeFinder)
        {
            this.dotvvmConfiguration = dotvvmConfiguration;
            this.compilationTypeFinder = compilationTypeFinder;
        }

        /// <summary>
        /// Context names come first, then default extension parameters, then frame-specific ones;
        /// identifiers are not de-duplicated, and nothing is evaluated until the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<BindingLocalParameter> GetBindingLocalParameters(DesignTimeDataContextStack dataContextStack)
        {
            return GetDataContextBindingParameters(dataContextStack)
                .Concat(GetExtensionParameters(dataContextStack));
        }

        private IEnumerable<BindingLocalParameter> GetExtensionParameters(DesignTimeDataContextStack dataContext)
        {
            return GetDefaultExtensionParamaters().Concat(GetExtensionParametersForDataContext(dataContext));
        }


        private IEnumerable<BindingLocalParameter> GetExtensionParametersForDataContext(DesignTimeDataContextStack dataContext)
        {
            // A null stack or a null parameter list gives an empty sequence; Item2 of each
            // returned tuple holds the parameter's identifier and type.
            return dataContext?.GetCurrentExtensionParameters()?.Select(s => s.Item2)?.Select(s => new BindingLocalParameter(s.Identifier, compilationTypeFinder.EnsureDesignTime(s.ParameterType))) ?? Enumerable.Empty<BindingLocalParameter>();
        }

        private IEnumerable<BindingLocalParameter> GetDefaultExtensionParamaters()
        {
            return dotvvmConfiguration.Markup.DefaultExtensionParameters?.Select(s => new BindingLocalParameter(s.Identifier, compilationTypeFinder.EnsureDesignTime(s.ParameterType))) ?? Enumerable.Empty<BindingLocalParameter>();
        }

        /// <summary>
        /// This returns the local binding context parameters - the _parent stuff. For IntelliSense purposes, we only want the very first _parent, hence the filter.
        /// </summary>
        private static IEnumerable<BindingLocalParameter> GetDataContextBindingParameters(DesignTimeDataContextStack dataContext, bool completionFilter = false)
        {
            // _this is yielded even when the stack is null, and then its type is null.
            yield return new BindingLocalParameter("_this", dataContext?.DataContextType);
            var index = 0;
            // For frames A (current), B and C with completionFilter false, the output is _this=A,
            // _parent0=A, _parent=B, _parent1=B, _parent2=C, _root=C; with the filter on, _parent0
            // and _parent1 are skipped.
            while (dataContext != null)
            {
                if (index == 1)
                {
                    yield return new BindingLocalParameter("_parent", dataContext.DataContextType);
                }
                if (index > 1 || !completionFilter)
                {
                    yield return new BindingLocalParameter($"_parent{index}", dataContext.DataContextType);
                }
                if (dataContext.Parent == null)
                {
                    // Only the outermost frame, whose Parent is null, becomes _root; with a single
                    // frame, _root has the same type as _this.
                    yield return new BindingLocalParameter("_root", dataContext?.DataContextType);
                }
                dataContext = dataContext.Parent;
                index++;
            }
        }
    }
}
