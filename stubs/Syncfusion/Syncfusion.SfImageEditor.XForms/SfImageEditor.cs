// Stand-in for Syncfusion's SfImageEditor, ToolbarSettings, HeaderToolbarItem, PanningMode and
// ToolbarItemSelectedEventArgs (Syncfusion.SfImageEditor.XForms): written from the app's callers
// (ShowImage.xaml sets EnableZooming, PanningMode, MaximumZoomLevel and a ToolbarSettings with the
// ToolbarItemSelected handler and FooterToolbarHeight; ShowImage.xaml.cs hides items by name with
// SetToolbarItemVisibility, adds HeaderToolbarItems, sets Source, calls Rotate and reads the selected
// item's Name/Text and sets Cancel). It shows the Source in an Image, which Rotate turns by 90 degrees,
// with a header toolbar of buttons for the visible items (Reset, Undo, Redo, Save and those added); the
// footer toolbar is the app's to hide (FooterToolbarHeight 0), so it has none. Tapping an item raises
// ToolbarItemSelected.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum PanningMode
    {
        SingleFinger
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (b, o, n) => ((SfImageEditor)b).image.Source = (ImageSource)n);

        readonly Image image;
        readonly StackLayout headerBar;
        readonly ObservableCollection<ImageEditorToolbarItem> builtInItems = new ObservableCollection<ImageEditorToolbarItem>();
        ToolbarSettings toolbarSettings;

        public SfImageEditor()
        {
            foreach (var name in new[] { "Reset", "Undo", "Redo", "Save" })
            {
                builtInItems.Add(new HeaderToolbarItem { Name = name, Text = name });
            }
            image = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
            headerBar = new StackLayout { Orientation = StackOrientation.Horizontal };
            Content = new StackLayout { Children = { headerBar, image } };
            ToolbarSettings = new ToolbarSettings();
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public ToolbarSettings ToolbarSettings
        {
            get { return toolbarSettings; }
            set
            {
                if (toolbarSettings != null)
                {
                    toolbarSettings.Changed -= ShowToolbars;
                }
                toolbarSettings = value ?? new ToolbarSettings();
                toolbarSettings.Changed += ShowToolbars;
                ShowToolbars();
            }
        }

        public bool EnableZooming { get; set; }

        public PanningMode PanningMode { get; set; }

        public double MaximumZoomLevel { get; set; }

        // Turns the image a quarter turn clockwise.
        public void Rotate()
        {
            image.Rotation = (image.Rotation + 90) % 360;
        }

        // names: a comma-separated list of item names.
        public void SetToolbarItemVisibility(string names, bool visible)
        {
            var wanted = (names ?? "").Split(',').Select(n => n.Trim()).ToList();
            foreach (var item in builtInItems.Concat(toolbarSettings.ToolbarItems))
            {
                if (item.Name != null && wanted.Contains(item.Name))
                {
                    item.IsVisible = visible;
                }
            }
            ShowToolbars();
        }

        void ShowToolbars()
        {
            headerBar.Children.Clear();
            foreach (var item in builtInItems.Concat(toolbarSettings.ToolbarItems).Where(i => i.IsVisible))
            {
                var button = new Button { Text = item.Text ?? item.Name };
                button.Clicked += (s, e) => toolbarSettings.RaiseSelected(this, new ToolbarItemSelectedEventArgs(item));
                headerBar.Children.Add(button);
            }
            headerBar.IsVisible = headerBar.Children.Count > 0;
        }
    }

    public class ToolbarSettings
    {
        public ToolbarSettings()
        {
            ToolbarItems.CollectionChanged += (s, e) => Changed?.Invoke();
        }

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        public ObservableCollection<ImageEditorToolbarItem> ToolbarItems { get; } = new ObservableCollection<ImageEditorToolbarItem>();

        public double FooterToolbarHeight { get; set; }

        internal event Action Changed;

        internal void RaiseSelected(object sender, ToolbarItemSelectedEventArgs args)
        {
            ToolbarItemSelected?.Invoke(sender, args);
        }
    }

    // The common part of the toolbar items: Name identifies the item, Text is shown on it.
    public abstract class ImageEditorToolbarItem
    {
        public string Name { get; set; }

        public string Text { get; set; }

        internal bool IsVisible { get; set; } = true;
    }

    public class HeaderToolbarItem : ImageEditorToolbarItem
    {
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItemSelectedEventArgs(ImageEditorToolbarItem toolbarItem)
        {
            ToolbarItem = toolbarItem;
        }

        public ImageEditorToolbarItem ToolbarItem { get; }

        public bool Cancel { get; set; }
    }
}
