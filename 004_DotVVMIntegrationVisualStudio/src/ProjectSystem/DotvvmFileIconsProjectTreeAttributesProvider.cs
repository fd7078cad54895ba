/*
 * Gives .dothtml, .dotmaster and .dotcontrol files in C# projects their own icons in Solution
 * Explorer. The constructor loads three bitmaps into a WinForms ImageList, wraps it as a moniker
 * image list, registers that list with the Visual Studio image service, and keeps one moniker per
 * file kind. CalculatePropertyValues then matches each tree item's name against the extensions and
 * sets the icon, and Dispose releases the ImageList once.
 */
using System;
using System.Windows.Forms;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Resources;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IProjectTreePropertiesProvider))]
    [AppliesTo("CSharp")]
    [Order(1000)]
    public class DotvvmFileIconsProjectTreeAttributesProvider : IProjectTreePropertiesProvider, IDisposable
    {
        /// <summary>
        /// Read in the constructor, in the same order as the images were added: index 0 is dothtml,
        /// 1 is dotmaster and 2 is dotcontrol.
        /// </summary>
        public readonly ImageMoniker DotHtmlImageMoniker;
        public readonly ImageMoniker DotMasterImageMoniker;
        public readonly ImageMoniker DotControlImageMoniker;

        private readonly IVsImageMonikerImageList monikerImageList;
        private readonly ImageList imageList;

        private bool isDisposed;

        public DotvvmFileIconsProjectTreeAttributesProvider()
        {
            var imageService = Package.GetGlobalService(typeof(SVsImageService)) as IVsImageService2;

            // Prepare our own monikers for the specific icons that we want
            imageList = new ImageList();
            imageList.Images.Add(DotVVM.Integration.VisualStudio.Resources.Resources.dothtml);
            imageList.Images.Add(DotVVM.Integration.VisualStudio.Resources.Resources.dotmaster);
            imageList.Images.Add(DotVVM.Integration.VisualStudio.Resources.Resources.dotcontrol);

            // The moniker list is built from the handle of the ImageList, and the image service
            // must know about the list before its monikers can be resolved.
            monikerImageList = imageService.CreateMonikerImageListFromHIMAGELIST(imageList.Handle);
            imageService.AddCustomImageList(monikerImageList);

            var monikers = new ImageMoniker[3];
            // Requests three monikers starting at 0, which matches the three images added above;
            // adding or reordering images requires changing this count and the mapping below.
            monikerImageList.GetImageMonikers(0, 3, monikers);
            DotHtmlImageMoniker = monikers[0];
            DotMasterImageMoniker = monikers[1];
            DotControlImageMoniker = monikers[2];
        }

        public void CalculatePropertyValues(IProjectTreeCustomizablePropertyContext propertyContext, IProjectTreeCustomizablePropertyValues propertyValues)
        {
            if (!propertyValues.Flags.Contains(ProjectTreeFlags.Common.FileOnDisk))
            {
                // Only decorate files on disk
                return;
            }

            // The extensions are compared case-insensitively, so Index.DotHtml also matches. Items
            // with none of the three extensions keep their existing icon.
            if (propertyContext.ItemName.EndsWith(".dothtml", StringComparison.OrdinalIgnoreCase))
            {
                propertyValues.Icon = DotHtmlImageMoniker.ToProjectSystemType();
            }
            else if (propertyContext.ItemName.EndsWith(".dotmaster", StringComparison.OrdinalIgnoreCase))
            {
                propertyValues.Icon = DotMasterImageMoniker.ToProjectSystemType();
            }
            else if (propertyContext.ItemName.EndsWith(".dotcontrol", StringComparison.OrdinalIgnoreCase))
            {
                propertyValues.Icon = DotControlImageMoniker.ToProjectSystemType();
            }
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing after the first one has disposed
            // the ImageList.
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;

            imageList.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
