/*
 * Builds the row template for the time-slot list. Each row is a bordered frame holding a
 * three-column grid: a description, an availability badge with its caption, and a radio button.
 * The DataTemplate factory runs once for every cell the list creates, so each row gets its own
 * controls. Their values come from bindings to that row's item. The radio buttons share the page's
 * "group" key, and each one routes its state changes to ApplyChoice.
 */
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;

namespace BriroVan.Views {
    public partial class BookingStepTwo : ContentPage {

        /// <summary>
        /// The lambda is the cell factory, so no controls exist until the list asks for a cell;
        /// binding context is applied later to the returned ViewCell.
        /// </summary>
        private DataTemplate LoadDataTemplate() {
            return new DataTemplate(() => {
                // The fixed 50-unit height and clipping keep every slot row the same size, and the
                // thin grey border outlines it.
                Frame slotFrame = new Frame {
                    Padding = new Thickness(0),
                    Margin = new OnPlatform<Thickness>() { Android = new Thickness(3), iOS = new Thickness(2), WinPhone = new Thickness(3) },
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    BorderColor = Color.FromHex("#c9cac8"),
                    HeightRequest = 50,
                    IsClippedToBounds = true
                };

                // The outer padding sits outside the frame's border, which spaces consecutive rows
                // apart.
                StackLayout stackMain = new StackLayout() {
                    Padding = new Thickness(5, 3, 10, 3)
                };


                Grid mainContent = new Grid() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 1,
                    BackgroundColor = Color.Transparent,
                    Padding = 0,
                };

                // The two star columns split whatever the fixed third column leaves. For example,
                // at a width of 350 with two 1-unit gaps, each gets (350 - 50 - 2) / 2 = 149.
                mainContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

                //first coloumn   
                Label unitLabel = new Label() {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // Colour and text are both bound, so each slot's item decides how its description
                // looks.
                unitLabel.SetBinding(Label.TextColorProperty, new Binding("DESC_COLOR"));
                unitLabel.SetBinding(Label.TextProperty, new Binding("DESCRIPTION"));
                unitLabel.SetValue(Grid.ColumnProperty, 0);

                mainContent.Children.Add(unitLabel);

                // The badge and its caption sit side by side in the second grid column.
                var stackArea = new StackLayout() { Orientation = StackOrientation.Horizontal };
                stackArea.SetValue(Grid.ColumnProperty, 1);

                //second coloumn   
                Image areaImg = new Image() { WidthRequest = 25 };
                areaImg.SetBinding(Image.SourceProperty, new Binding("IMGCIRCLE"));

                Label availableLabel = new Label() {
                    TextColor = new Color(255,255,255,255),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                availableLabel.SetBinding(Label.TextProperty, new Binding("AVAILABLE"));

                // A grid with no row or column definitions places both children in one cell, so
                // the count label is drawn on top of the bound circle image.
                Grid gridInt = new Grid() {
                    Children = {
                           areaImg,
                           availableLabel
                        }
                };

                stackArea.Children.Add(gridInt);

                Label availableDescription = new Label() {
                    Text = "Postazioni disponibili",
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#a3a4a5"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                };
                availableDescription.SetValue(Grid.ColumnProperty, 1);

                stackArea.Children.Add(availableDescription);

                mainContent.Children.Add(stackArea);

                //third coloumn
                SfRadioButton radioButton = new SfRadioButton() {
                    GroupKey = (SfRadioGroupKey)Resources["group"],
                    UncheckedColor = Color.FromHex("#c9cac8"),
                    CheckedColor = Color.FromHex("#4d4f53"),
                };
                radioButton.SetValue(Grid.ColumnProperty, 2);

                // ENABLED controls whether the slot can be picked, and SELECTED carries the
                // checked state to and from the item.
                radioButton.SetBinding(IsEnabledProperty, new Binding("ENABLED"));
                radioButton.SetBinding(SfRadioButton.IsCheckedProperty, new Binding("SELECTED"));
                // The handler is attached to every button the factory creates.
                radioButton.StateChanged += ApplyChoice;
                radioButton.SetValue(Grid.WidthRequestProperty, 20d);
                radioButton.SetValue(Grid.MarginProperty, new Thickness(10, 0, 0, 0));

                mainContent.Children.Add(radioButton);

                slotFrame.Content = mainContent;

                stackMain.Children.Add(slotFrame);

                // The ViewCell wraps the padded stack, not the frame directly.
                return new ViewCell { View = stackMain };
            });
        }
    }
}
