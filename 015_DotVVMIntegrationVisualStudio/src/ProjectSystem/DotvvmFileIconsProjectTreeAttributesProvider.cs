/*
 * Gives DotVVM markup files (.dothtml, .dotmaster, .dotcontrol) their own icons in C# project
 * trees. The constructor loads three resource bitmaps into a WinForms ImageList, registers that
 * list with the Visual Studio image service and reads back one image moniker per bitmap.
 * CalculatePropertyValues runs for each tree item and sets the item's icon to one of those
 * monikers by file extension. Dispose releases the ImageList once.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Forms;
using DotVVM.Integration.VisualStudio.Resources;
using Microsoft.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using ImageMoniker = Microsoft.VisualStudio.Imaging.Interop.ImageMoniker;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IProjectTreePropertiesProvider))]
    [AppliesTo(ProjectCapabilities.CSharp)]
    [Order(1000)]
    public class DotvvmFileIconsProjectTreeAttributesProvider : IProjectTreePropertiesProvider, IDisposable
    {
        /// <summary>
        /// Set once in the constructor, by position in the image list: index 0, 1 and 2 in this
        /// field order.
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

            // The order of the Add calls fixes the indexes read back below: 0 is dothtml, 1 is
            // dotmaster and 2 is dotcontrol.
            imageList = new ImageList();
            imageList.Images.Add(Resources.Resources.dothtml);
            imageList.Images.Add(Resources.Resources.dotmaster);
            imageList.Images.Add(Resources.Resources.dotcontrol);

            // The moniker list is built from the native handle of the ImageList, so the ImageList
            // is kept in a field and disposed only in Dispose.
            monikerImageList = imageService.CreateMonikerImageListFromHIMAGELIST(imageList.Handle);
            imageService.AddCustomImageList(monikerImageList);

            ImageMoniker[] monikers = new ImageMoniker[3];
            // Fills the array with the monikers for the first three images, starting at index 0.
            monikerImageList.GetImageMonikers(0, 3, monikers);
            DotHtmlImageMoniker = monikers[0];
            DotMasterImageMoniker = monikers[1];
            DotControlImageMoniker = monikers[2];
        }

        public void CalculatePropertyValues(IProjectTreeCustomizablePropertyContext propertyContext, IProjectTreeCustomizablePropertyValues propertyValues)
        {
            // Only items that are files on disk are changed; folders and other nodes keep their
            // icons.
            if (!propertyValues.Flags.Contains(ProjectTreeFlags.Common.FileOnDisk))
                return;
            // The match is case-insensitive, so "Page.DotHtml" also gets the dothtml icon; any
            // other extension leaves the icon untouched.
            if (propertyContext.ItemName.EndsWith(".dothtml", StringComparison.OrdinalIgnoreCase))
                propertyValues.Icon = DotHtmlImageMoniker.ToProjectSystemType();
            else if (propertyContext.ItemName.EndsWith(".dotmaster", StringComparison.OrdinalIgnoreCase))
                propertyValues.Icon = DotMasterImageMoniker.ToProjectSystemType();
            else if (propertyContext.ItemName.EndsWith(".dotcontrol", StringComparison.OrdinalIgnoreCase))
                propertyValues.Icon = DotControlImageMoniker.ToProjectSystemType();
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!isDisposed)
            {
                isDisposed = true;
                imageList.Dispose();
                GC.SuppressFinalize(this);
            }
        }
    }
}
