// Stand-in for the Revit API (Autodesk.Revit.UI), written for this project's build and tests; it is
// not Autodesk's library. See stubs/README.md.
// The ribbon keeps what the add-in puts on it, and PostCommand keeps what it posts, for the host
// (stubs/RevitHost) to list.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Cancelled
    }

    /// <summary>The three settings spellings name the same command, Revit's DWG export setup dialog.</summary>
    public enum PostableCommand
    {
        ExportDWG,
        ExportDWGSettings,
        ExportSettingsDWG = ExportDWGSettings,
        DWGExportSettings = ExportDWGSettings
    }

    public enum ContextualHelpType
    {
        Url,
        ChmFile
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        internal UIApplication(ApplicationServices.Application application)
        {
            Application = application;
        }

        public ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument { get; internal set; }

        /// <summary>There is no main window here; WPF owners accept the zero handle.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>The commands posted to run after the current one, in order.</summary>
        internal List<RevitCommandId> Posted { get; } = new List<RevitCommandId>();

        public void PostCommand(RevitCommandId commandId) => Posted.Add(commandId);

        /// <summary>Opens another project file and makes it the active document.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) =>
            ActiveUIDocument = new UIDocument(this, Application.OpenDocumentFile(fileName));

        /// <summary>Raised when Revit has nothing to do: after a command, and after each posted one, ends.</summary>
        public event EventHandler<Events.IdlingEventArgs> Idling;

        /// <summary>The host's part: Revit has become idle.</summary>
        internal void RaiseIdling() => Idling?.Invoke(this, new Events.IdlingEventArgs());
    }

    public class UIDocument
    {
        internal UIDocument(UIApplication application, Document document)
        {
            Application = application;
            Document = document;
        }

        public UIApplication Application { get; }

        public Document Document { get; }
    }

    /// <summary>Names a host command, or an add-in's ribbon button by its "CustomCtrl_%..." id.</summary>
    public class RevitCommandId
    {
        private RevitCommandId(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand.ToString());

        public static RevitCommandId LookupCommandId(string name) => new RevitCommandId(name);
    }

    /// <summary>The ribbon: tabs by name and the panels created on them.</summary>
    public class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();

        internal UIControlledApplication()
        {
        }

        internal List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName))
            {
                throw new Exceptions.ArgumentException($"Tab '{tabName}' already exists.");
            }

            _tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.Contains(tabName))
            {
                throw new Exceptions.ArgumentException($"Tab '{tabName}' does not exist.");
            }

            var panel = new RibbonPanel(panelName);
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData switch
            {
                SplitButtonData => new SplitButton(),
                PulldownButtonData => new PulldownButton(),
                _ => new PushButton()
            };
            item.Data = itemData;
            Items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItem
    {
        internal RibbonItemData Data { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton()
        {
        }
    }

    public class PulldownButton : RibbonItem
    {
        internal PulldownButton()
        {
        }
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton()
        {
        }
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        internal ContextualHelpType HelpType { get; }

        internal string HelpPath { get; }
    }

    /// <summary>
    /// What a ribbon item is made from. Images are kept as plain objects so that the type loads
    /// where WPF is missing.
    /// </summary>
    public abstract class RibbonItemData
    {
        private object _toolTipImage;

        internal RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        internal string Name { get; }

        internal string Text { get; }

        internal ContextualHelp Help { get; private set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public ImageSource ToolTipImage
        {
            get => (ImageSource)_toolTipImage;
            set => _toolTipImage = value;
        }

        public void SetContextualHelp(ContextualHelp contextualHelp) => Help = contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        private object _image;
        private object _largeImage;

        internal ButtonData(string name, string text) : base(name, text)
        {
        }

        public ImageSource Image
        {
            get => (ImageSource)_image;
            set => _image = value;
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)_largeImage;
            set => _largeImage = value;
        }
    }

    /// <summary>A button that runs the IExternalCommand class className of the assembly file assemblyName.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        internal string AssemblyName { get; }

        internal string ClassName { get; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        internal IdlingEventArgs()
        {
        }
    }
}
