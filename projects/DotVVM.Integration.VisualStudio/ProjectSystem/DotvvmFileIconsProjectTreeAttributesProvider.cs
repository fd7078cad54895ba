/*
 * Project-tree properties provider for C# projects that gives project items with DotVVM markup
 * extensions their own icons from an image manifest. The item name's extension, compared
 * case-insensitively, selects the image ID: .dothtml uses 0, .dotmaster uses 1 and .dotcontrol
 * uses 2. Other items, and nodes not flagged as project items, are left unchanged here.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio;
using Microsoft.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IProjectTreePropertiesProvider))]
    [AppliesTo("CSharp")]
    [Order(1000)]
    public class DotvvmFileIconsProjectTreeAttributesProvider : IProjectTreePropertiesProvider
    {
        /// <summary>
        /// Identifies the image manifest whose image IDs 0, 1 and 2 are used below.
        /// </summary>
        public static readonly Guid ImageManifestGuid = new Guid("b4f22dc7-0395-4c14-9eba-f4050436f0cb");

        public void CalculatePropertyValues(IProjectTreeCustomizablePropertyContext propertyContext, IProjectTreeCustomizablePropertyValues propertyValues)
        {
            // Nodes without the ProjectItem flag are skipped, even if their name carries one of
            // the extensions.
            if (propertyValues.Flags.Contains(ProjectTreeFlags.Common.ProjectItem))
            {
                if (propertyContext.ItemName.EndsWith(".dothtml", StringComparison.OrdinalIgnoreCase))
                {
                    propertyValues.Icon = new Microsoft.VisualStudio.ProjectSystem.ProjectImageMoniker(ImageManifestGuid, 0);
                }
                else if (propertyContext.ItemName.EndsWith(".dotmaster", StringComparison.OrdinalIgnoreCase))
                {
                    propertyValues.Icon = new Microsoft.VisualStudio.ProjectSystem.ProjectImageMoniker(ImageManifestGuid, 1);
                }
                else if (propertyContext.ItemName.EndsWith(".dotcontrol", StringComparison.OrdinalIgnoreCase))
                {
                    propertyValues.Icon = new Microsoft.VisualStudio.ProjectSystem.ProjectImageMoniker(ImageManifestGuid, 2);
                }
            }
        }
    }
}
