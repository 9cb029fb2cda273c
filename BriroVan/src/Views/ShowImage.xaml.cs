/*
 * Shows a base64-encoded image read-only in a Syncfusion image editor, with nearly every toolbar
 * item hidden. On iOS, two header arrows are added, and the selection handler turns each tap into
 * a rotation.
 */
using System;

using Xamarin.Forms;
using Syncfusion.SfImageEditor.XForms;
using System.IO;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowImage : ContentPage
    {
        public ImageSource Src { get; private set; }

        public ShowImage(string resource, string title)
        {
            InitializeComponent();
            UniPage.SetGlobalControls(Content);

            // Throws FormatException if resource is not valid base64, before the page shows
            // anything.
            var byte64 = Convert.FromBase64String(resource);

            imgview.SetToolbarItemVisibility("ack,Text,Add,TextColor,FontFamily,Arial,Noteworthy,MarkerFelt,BradleyHand,SignPainter,Opacity,Path,StrokeThickness,Colors,Opacity,Shape,Rectangle,StrokeThickness,Circle,Arrow,Transform,Crop,free,original,square,3:1,3:2,4:3,5:4,16:9,Rotate,Flip,Reset,Save,Effects,Hue,Saturation,Brightness,Contrast,Blur,Sharpen", false);
            if (Device.RuntimePlatform == Device.iOS)
            {
                imgview.SetToolbarItemVisibility("Undo,Redo,Reset,Save", false);
                imgview.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem { Text = "<  " });
                imgview.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem { Text = "  >" });
            }

            // The factory builds a new MemoryStream over the same bytes on each load, so a reload
            // never reads a used stream.
            imgview.Source = ImageSource.FromStream(() => { return new MemoryStream(byte64); });
            Title = title;
        }

        void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
        {
            // Every selected item rotates once; "Undo" or the left arrow rotates twice more, three
            // steps in total instead of one.
            this.imgview.Rotate();
            if (e.ToolbarItem.Name == "Undo" || e.ToolbarItem.Text == "<  ")
            {
                this.imgview.Rotate();
                this.imgview.Rotate();
            }
            // Cancelling stops the editor running the item's own action, so only rotation happens.
            e.Cancel = true;
        }


    }
}
