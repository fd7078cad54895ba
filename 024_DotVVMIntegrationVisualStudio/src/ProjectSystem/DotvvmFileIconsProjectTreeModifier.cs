/*
 * Replaces the project-tree icon of DotVVM markup files in C# projects with images from one image
 * manifest, leaving folders and all other nodes unchanged. The project system calls
 * ApplyModifications for each node and uses the returned tree. Extensions are matched
 * case-insensitively, so "Home.DotHTML" gets image index 0.
 */
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ProjectSystem.Designers;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IProjectTreeModifier))]
    [Microsoft.VisualStudio.ProjectSystem.Utilities.AppliesTo("CSharp")]
    [Microsoft.VisualStudio.ProjectSystem.Utilities.OrderPrecedence(1000)]
    public class DotvvmFileIconsProjectTreeModifier : IProjectTreeModifier
    {
        /// <summary>
        /// The indexes 0, 1 and 2 used below pick images within the manifest identified by this
        /// GUID.
        /// </summary>
        public static readonly Guid ImageManifestGuid = new Guid("b4f22dc7-0395-4c14-9eba-f4050436f0cb");

        public IProjectTree ApplyModifications(IProjectTree tree, IProjectTreeProvider projectTreeProvider)
        {
            // Folders return before the caption check, so a folder named like "x.dotmaster" keeps
            // its normal icon.
            if (tree.IsFolder)
            {
                return tree;
            }

            if (tree.Caption.EndsWith(".dothtml", StringComparison.OrdinalIgnoreCase))
            {
                return tree.SetIcon(new ProjectImageMoniker(ImageManifestGuid, 0));
            }
            if (tree.Caption.EndsWith(".dotmaster", StringComparison.OrdinalIgnoreCase))
            {
                return tree.SetIcon(new ProjectImageMoniker(ImageManifestGuid, 1));
            }
            if (tree.Caption.EndsWith(".dotcontrol", StringComparison.OrdinalIgnoreCase))
            {
                return tree.SetIcon(new ProjectImageMoniker(ImageManifestGuid, 2));
            }
            return tree;
        }
    }
}
