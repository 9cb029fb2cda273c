/*
 * Declares the modes the popup can run in and builds the per-node data template. Each node renders
 * as a word-wrapping checkbox inside a padded grid. The checkbox's checked state is two-way bound
 * to the item's IsChecked, and its label comes from the item's Content.NODE_DES.
 */
using BriroVan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.TreeView;
using Syncfusion.XForms.Buttons;

namespace BriroVan.Views
{
    public partial class PopupLayout : Syncfusion.XForms.PopupLayout.SfPopupLayout
    {
        #region ENUMUS

        public enum PopupModes
        {
            Location,
            Recurse
        }

        #endregion

        #region TEMPLATES

        private DataTemplate CreateNodeTemplate()
        {
            // The factory runs once for each cell created, so every node gets its own checkbox and
            // grid.
            return new DataTemplate(() =>
            {
                var checkBox = new SfCheckBox
                {
                    StyleId = "CheckBox"
                };
                // TwoWay means ticking the box writes back to the bound item's IsChecked, and
                // changes to that property also update the box.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked", BindingMode.TwoWay));
                // Checked and unchecked use the same color, so the box keeps one color in both
                // states.
                checkBox.SetValue(ToggleButton.UncheckedColorProperty, Color.FromHex("#0083A9"));
                checkBox.SetValue(ToggleButton.CheckedColorProperty, Color.FromHex("#0083A9"));
                checkBox.SetBinding(ToggleButton.TextProperty, new Binding("Content.NODE_DES"));
                checkBox.SetValue(ToggleButton.LineBreakModeProperty, Syncfusion.XForms.Buttons.LineBreakMode.WordWrap);

                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    RowSpacing = 0
                };
                grid.Children.Add(checkBox);

                return new ViewCell
                {
                    View = grid
                };
            });
        }

        #endregion
    }
}
