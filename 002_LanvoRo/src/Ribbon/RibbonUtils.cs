/*
 * Builds Revit ribbon button data with icons from the configured image folder and optional
 * contextual help. Push buttons take a DLL name and a command class, while pulldown and split
 * buttons are created directly on a panel. Every builder loads images through one loader that
 * returns null for a missing or unreadable file, so a bad icon leaves the button without an image
 * instead of failing startup.
 */
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace LanvoRo.Ribbon
{
    public class RibbonUtils
    {
        /// <summary>
        /// Both folders are read once from AppConfig when the helper is constructed.
        /// </summary>
        private readonly string _dllFolder;
        private readonly string _imageFolder;

        public RibbonUtils()
        {
            // Get directories from AppConfig
            _imageFolder = AppConfig.Instance.ImageFolder;
            _dllFolder = AppConfig.Instance.DllFolder;
        }

        /// <summary>
        /// Creates a standard PushButtonData.
        /// </summary>
        public PushButtonData CreatePushButtonData(
            string name,
            string displayName,
            string dllName,
            string fullClassName,
            string imageName,
            string tooltip,
            string helperPath = null,
            string longDescription = null,
            string tooltipImageName = null,
            string linkYoutube = null)
        {
            // Build full path to DLL
            string assemblyPath = Path.Combine(_dllFolder, dllName);

            // Create PushButtonData
            var data = new PushButtonData(name, displayName, assemblyPath, fullClassName)
            {
                ToolTip = tooltip,
                LargeImage = CreateBitmapImage(imageName),
                Image = CreateBitmapImage(imageName)
            };

            // Optional properties
            if (!string.IsNullOrEmpty(longDescription))
            {
                // The long description and tooltip image are set only when given; otherwise they
                // stay unset.
                data.LongDescription = longDescription;
            }
            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                data.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            // Set contextual help
            SetContextualHelp(data, helperPath, linkYoutube);

            // The returned data still has to be added to a panel. Its assembly path is dllName
            // combined with the DLL folder, and Path.Combine leaves a rooted dllName, such as the
            // full path RibbonHelpers passes, unchanged.
            return data;
        }

        /// <summary>
        /// Creates a PulldownButtonData for a drop-down list.
        /// </summary>
        public PulldownButtonData CreatePulldownButtonData(
            string name,
            string displayName,
            string tooltip,
            string imageName,
            string helperPath = null,
            string linkYoutube = null,
            string tooltipImageName = null)
        {
            // Create PulldownButtonData
            var data = new PulldownButtonData(name, displayName)
            {
                ToolTip = tooltip
            };

            // The same image serves both the small and large icon; with no name the pulldown has
            // no icon.
            if (!string.IsNullOrEmpty(imageName))
            {
                data.Image = CreateBitmapImage(imageName);
                data.LargeImage = CreateBitmapImage(imageName);
            }
            if (!string.IsNullOrEmpty(tooltipImageName))
            {
                data.ToolTipImage = CreateBitmapImage(tooltipImageName);
            }

            // Set contextual help
            SetContextualHelp(data, helperPath, linkYoutube);

            return data;
        }

        /// <summary>
        /// Creates a PulldownButton.
        /// </summary>
        public PulldownButton CreatePulldownButton(
            RibbonPanel ribbonPanel,
            string name,
            string displayName,
            string tooltip,
            string imageName,
            string tooltipImageName = null,
            string helperPath = null,
            string linkYoutube = null)
        {
            var data = CreatePulldownButtonData(name, displayName, tooltip, imageName, helperPath, linkYoutube, tooltipImageName);
            // The cast yields null if the panel returns an item of another type.
            return ribbonPanel.AddItem(data) as PulldownButton;
        }

        /// <summary>
        /// Creates a SplitButton (without images).
        /// </summary>
        public SplitButton CreateSplitButton(
            RibbonPanel ribbonPanel,
            string name,
            string displayName,
            string tooltip,
            string helperPath = null,
            string linkYoutube = null)
        {
            // Create SplitButtonData
            var data = new SplitButtonData(name, displayName)
            {
                ToolTip = tooltip
            };

            // Set contextual help
            SetContextualHelp(data, helperPath, linkYoutube);

            // No items are added to the split button here; the caller adds them to the returned
            // control.
            return ribbonPanel.AddItem(data) as SplitButton;
        }

        /// <summary>
        /// Sets contextual help for a RibbonItemData.
        /// </summary>
        private void SetContextualHelp(RibbonItemData itemData, string helperPath, string linkYoutube)
        {
            // A video link takes precedence over a help file when both are given; with neither, no
            // contextual help is set.
            if (!string.IsNullOrEmpty(linkYoutube))
            {
                itemData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, linkYoutube));
            }
            else if (!string.IsNullOrEmpty(helperPath))
            {
                itemData.SetContextualHelp(new ContextualHelp(ContextualHelpType.ChmFile, helperPath));
            }
        }

        /// <summary>
        /// Creates a BitmapImage from an image name.
        /// </summary>
        private BitmapImage CreateBitmapImage(string imageName)
        {
            // A null or empty name, a missing file or any load error all give null, which callers
            // assign directly, so the item simply has no image.
            if (string.IsNullOrEmpty(imageName)) return null;

            try
            {
                string imagePath = Path.Combine(_imageFolder, imageName);
                if (!File.Exists(imagePath)) return null;

                Uri uri = new Uri(imagePath, UriKind.Absolute);
                return new BitmapImage(uri);
            }
            catch
            {
                return null;
            }
        }
    }
}
