/*
 * Builds the popup's body in code. InitializeComponent gives PopupView a DataTemplate whose
 * loader, ContentTemplateLoader.LoadDataTemplate, creates a StackLayout holding a checkbox
 * location tree and a recurrence editor grid. It also binds the header title to the popup's
 * PopupTitle. Which section shows depends on the popup's IsPopupLocation and IsPopupRecurse, read
 * with the popup itself as the binding source, as is the repeat combo's enabled state. The
 * template's other bindings name no source and resolve against the binding context the loaded
 * content inherits, while tree events go to handlers on the popup.
 */
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriroVan.Views
{
    public partial class PopupLayout : Syncfusion.XForms.PopupLayout.SfPopupLayout
    {
        /// <summary>
        /// There is no PopupLayout.xaml: the popup body is the template built by ContentTemplateLoader, shown under
        /// the header PopupTitle.
        /// </summary>
        private void InitializeComponent()
        {
            var contentTemplate = new DataTemplate();
            var loader = new ContentTemplateLoader { root = this, parentValues = new object[] { contentTemplate, PopupView, this } };
            ((Xamarin.Forms.Internals.IDataTemplate)contentTemplate).LoadTemplate = loader.LoadDataTemplate;
            PopupView.ContentTemplate = contentTemplate;
            PopupView.SetBinding(Syncfusion.XForms.PopupLayout.PopupView.HeaderTitleProperty, new Binding("PopupTitle", source: this));
        }

        private sealed partial class ContentTemplateLoader
        {
            /// <summary>
            /// The popup whose properties drive the visibility and enabled bindings and whose
            /// methods handle the tree's events. It must be set before the template loads, because
            /// LoadDataTemplate dereferences it directly.
            /// </summary>
            internal PopupLayout root;
            /// <summary>
            /// Set by InitializeComponent to the content template, PopupView and the popup, in that
            /// order. Here it is read only to fill itemParents.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Runs through the DataTemplate's LoadTemplate delegate whenever PopupView needs its
            /// content. Each call builds a fresh control tree, name scope and event subscriptions
            /// to the popup's handlers, so nothing is shared between loads.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),
                    Spacing = 0
                };

                // The scope is attached to the returned layout, so names registered below belong
                // to this template instance only. A scope rejects a second registration of the
                // same name, so every name passed to Register here must be distinct.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(layout, nameScope);

                // Registers the element in the template's scope and copies the name into StyleId
                // only when StyleId is still null, so a StyleId set earlier is kept.
                void Register(string name, Element element)
                {
                    ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName(name, element);
                    if (element.StyleId == null)
                    {
                        element.StyleId = name;
                    }
                }

                // frameColor is the unfocused color of the three filled input frames. dayColor is
                // used for both the checked and unchecked state of every weekday box.
                var frameColor = Color.FromRgb(201, 202, 200);
                var dayColor = Color.FromRgb(77, 79, 83);

                // Location tree
                var locationTree = new SfTreeView();
                Register("LocationTree", locationTree);
                // Uses the popup as the source, so the tree's visibility follows IsPopupLocation
                // whatever binding context the content receives.
                locationTree.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPopupLocation", source: root));
                locationTree.Loaded += root.LocationTree_Loaded;
                // No source is given, so Locations is read from the inherited binding context.
                // ChildPropertyName below tells the tree which property of each item holds its
                // children.
                locationTree.SetBinding(SfTreeView.ItemsSourceProperty, "Locations");
                locationTree.SelectionMode = Syncfusion.XForms.TreeView.SelectionMode.Extended;
                locationTree.ItemTemplateContextType = ItemTemplateContextType.Node;
                locationTree.IsAnimationEnabled = true;
                locationTree.ChildPropertyName = "ChildLocations";
                // Recursive mode ties parent and child check states together. The resulting
                // checked items are bound to SelectedFindLocations, and each check change raises
                // NodeChecked on the popup's handler.
                locationTree.CheckBoxMode = Syncfusion.TreeView.Engine.CheckBoxMode.Recursive;
                locationTree.SetBinding(SfTreeView.CheckedItemsProperty, "SelectedFindLocations");
                locationTree.NodeChecked += root.LocationTree_NodeChecked;
                locationTree.AutoExpandMode = Syncfusion.TreeView.Engine.AutoExpandMode.AllNodesExpanded;
                locationTree.HorizontalOptions = LayoutOptions.CenterAndExpand;
                locationTree.NodeSizeMode = NodeSizeMode.Dynamic;

                // The popup supplies the node template. Because the context type is Node, each
                // item is bound to its tree node rather than to the raw location object.
                var itemTemplate = root.CreateNodeTemplate();
                // Three slots longer than parentValues: the item template, the tree and the layout
                // come first, then parentValues is copied from index 3. With the three values
                // InitializeComponent passes, the array holds six entries, and the popup lands at
                // index 5.
                var itemParents = new object[parentValues.Length + 3];
                Array.Copy(parentValues, 0, itemParents, 3, parentValues.Length);
                itemParents[0] = itemTemplate;
                itemParents[1] = locationTree;
                itemParents[2] = layout;
                locationTree.ItemTemplate = itemTemplate;
                layout.Children.Add(locationTree);

                // Recurrence grid
                var recurrenceGrid = new Grid();
                // Visible when the popup's IsPopupRecurse is true. There is one 20-unit heading
                // row, then four 40-unit rows for the repeat choice, the pattern, the end label
                // and the end choice.
                recurrenceGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPopupRecurse", source: root));
                recurrenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                recurrenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                recurrenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                recurrenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                recurrenceGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var criteriaLabel = new Label { Text = "Criterio ricorrenza:" };
                criteriaLabel.StyleClass = new List<string> { "bluelabel" };
                criteriaLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, criteriaLabel);
                // No row or column is set, so the label sits in row 0, column 0.
                recurrenceGrid.Children.Add(criteriaLabel);

                var cmbRipeat = new SfComboBox();
                Register("cmbRipeat", cmbRipeat);
                cmbRipeat.HeightRequest = 40;
                // Only the repeat combo is disabled when IsNotReadonly is false. The other inputs
                // below have no IsEnabled binding.
                cmbRipeat.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsNotReadonly", source: root));
                cmbRipeat.TextSize = Device.GetNamedSize(NamedSize.Medium, cmbRipeat);
                cmbRipeat.DropDownTextSize = Device.GetNamedSize(NamedSize.Small, cmbRipeat);
                // Options come from Recurrence.RepeatValues and are displayed by their Value
                // member. The chosen item is written back to Recurrence.Repeat through the two-way
                // SelectedItem binding.
                cmbRipeat.SetBinding(SfComboBox.DataSourceProperty, "Recurrence.RepeatValues");
                cmbRipeat.DisplayMemberPath = "Value";
                cmbRipeat.SetBinding(SfComboBox.SelectedItemProperty, "Recurrence.Repeat", BindingMode.TwoWay);
                Grid.SetRow(cmbRipeat, 1);
                cmbRipeat.VerticalOptions = LayoutOptions.End;
                recurrenceGrid.Children.Add(cmbRipeat);

                var repeatEveryLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HeightRequest = 40
                };
                // Shares row 1 with the repeat combo but in column 1, so the interval entry sits
                // beside it.
                Grid.SetRow(repeatEveryLayout, 1);
                Grid.SetColumn(repeatEveryLayout, 1);

                var repeatEveryInput = new SfTextInputLayout
                {
                    Hint = "Ogni:",
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ContainerType = ContainerType.Filled,
                    HeightRequest = 40,
                    InputViewPadding = new Thickness(0),
                    UnfocusedColor = frameColor,
                    FocusedColor = Color.Black,
                    OutlineCornerRadius = 2,
                    ReserveSpaceForAssistiveLabels = false,
                    ShowHelperText = false,
                    Padding = new Thickness(0)
                };
                var repeatEveryEntry = new Entry
                {
                    HeightRequest = 30,
                    Margin = new Thickness(0),
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Entry.Text binds two-way by default, so the typed interval flows back to
                // Recurrence.RepeatEvery as text.
                repeatEveryEntry.SetBinding(Entry.TextProperty, "Recurrence.RepeatEvery");
                repeatEveryInput.InputView = repeatEveryEntry;
                repeatEveryLayout.Children.Add(repeatEveryInput);

                var repeatTextLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                // The unit text next to the interval comes from the model, so it can change with
                // the chosen repeat mode without touching this layout.
                repeatTextLabel.SetBinding(Label.TextProperty, "Recurrence.RepeatText");
                repeatTextLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, repeatTextLabel);
                repeatEveryLayout.Children.Add(repeatTextLabel);
                recurrenceGrid.Children.Add(repeatEveryLayout);

                var patternLayout = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Spans both columns of row 2. The week, month and year rows inside each have
                // their own Recurrence flag, and any of them that are visible stack vertically in
                // this layout.
                Grid.SetRow(patternLayout, 2);
                Grid.SetColumnSpan(patternLayout, 2);

                // Weekly pattern
                var weekLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal
                };
                weekLayout.SetBinding(VisualElement.IsVisibleProperty, "Recurrence.IsWeek");

                // Adds one weekday column: a checkbox registered under the given name and bound to
                // the given path, with a caption label below it.
                void AddWeekDay(string name, string path, string text)
                {
                    var dayLayout = new StackLayout
                    {
                        Spacing = 0,
                        Padding = new Thickness(0),
                        Margin = new Thickness(0)
                    };
                    var dayCheck = new SfCheckBox();
                    Register(name, dayCheck);
                    dayCheck.SetBinding(ToggleButton.IsCheckedProperty, path);
                    dayCheck.UncheckedColor = dayColor;
                    dayCheck.CheckedColor = dayColor;
                    // The checkbox carries no text, because the day caption is the separate label
                    // added under it.
                    dayCheck.Text = "";
                    dayCheck.HorizontalOptions = LayoutOptions.Center;
                    dayLayout.Children.Add(dayCheck);
                    dayLayout.Children.Add(new Label
                    {
                        Text = text,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        HorizontalOptions = LayoutOptions.Center
                    });
                    weekLayout.Children.Add(dayLayout);
                }

                // Call order fixes the left-to-right order of the days, Monday first. The
                // registered names run from chkMon to chkSun.
                AddWeekDay("chkMon", "Recurrence.IsWeekMon", "Lun");
                AddWeekDay("chkTue", "Recurrence.IsWeekTue", "Mar");
                AddWeekDay("chkWed", "Recurrence.IsWeekWed", "Mer");
                AddWeekDay("chkThu", "Recurrence.IsWeekThu", "Gio");
                AddWeekDay("chkFri", "Recurrence.IsWeekFri", "Ven");
                AddWeekDay("chkSat", "Recurrence.IsWeekSat", "Sab");
                AddWeekDay("chkSun", "Recurrence.IsWeekSun", "Dom");
                patternLayout.Children.Add(weekLayout);

                // Builds the small combos used by the month and year patterns. Each shows its
                // items by Value and writes the selection back two-way to selectedPath.
                SfComboBox CreateSmallCombo(string name, double width, string sourcePath, string selectedPath, bool selectFirst)
                {
                    var combo = new SfComboBox();
                    Register(name, combo);
                    combo.HeightRequest = 40;
                    combo.WidthRequest = width;
                    combo.TextSize = Device.GetNamedSize(NamedSize.Small, combo);
                    combo.DropDownTextSize = Device.GetNamedSize(NamedSize.Small, combo);
                    combo.SetBinding(SfComboBox.DataSourceProperty, sourcePath);
                    combo.DisplayMemberPath = "Value";
                    // The first item is selected before the SelectedItem binding is attached. Only
                    // cmbMonth2 passes true; every other caller passes false.
                    if (selectFirst)
                    {
                        combo.SelectedIndex = 0;
                    }
                    combo.SetBinding(SfComboBox.SelectedItemProperty, selectedPath, BindingMode.TwoWay);
                    return combo;
                }

                // Monthly pattern
                var monthLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                monthLayout.SetBinding(VisualElement.IsVisibleProperty, "Recurrence.IsMonth");
                // The two 140-wide month combos bind to MonthValues/Month and MonthValues2/Month2.
                // Only the second starts with its first item selected.
                var cmbMonth = CreateSmallCombo("cmbMonth", 140, "Recurrence.MonthValues", "Recurrence.Month", false);
                cmbMonth.HorizontalOptions = LayoutOptions.StartAndExpand;
                monthLayout.Children.Add(cmbMonth);
                monthLayout.Children.Add(CreateSmallCombo("cmbMonth2", 140, "Recurrence.MonthValues2", "Recurrence.Month2", true));
                patternLayout.Children.Add(monthLayout);

                // Yearly pattern
                var yearLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                yearLayout.SetBinding(VisualElement.IsVisibleProperty, "Recurrence.IsYear");
                // The three year combos are 105, 110 and 100 wide, so the row asks for 315 units.
                // They edit YearMode, YearDay and YearMonth from their own value lists.
                yearLayout.Children.Add(CreateSmallCombo("cmbYear", 105, "Recurrence.YearValues", "Recurrence.YearMode", false));
                yearLayout.Children.Add(CreateSmallCombo("cmbYear2", 110, "Recurrence.YearValues2", "Recurrence.YearDay", false));
                yearLayout.Children.Add(CreateSmallCombo("cmbYear3", 100, "Recurrence.YearValues3", "Recurrence.YearMonth", false));
                patternLayout.Children.Add(yearLayout);
                recurrenceGrid.Children.Add(patternLayout);

                // End of recurrence
                var endsLabel = new Label { Text = "Termina:" };
                endsLabel.StyleClass = new List<string> { "bluelabel" };
                // Sits in row 3, column 0, aligned to the bottom, so it rests just above the end
                // choice in row 4.
                Grid.SetRow(endsLabel, 3);
                endsLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, endsLabel);
                endsLabel.VerticalOptions = LayoutOptions.End;
                recurrenceGrid.Children.Add(endsLabel);

                var cmbEnds = new SfComboBox();
                // Selects how the recurrence ends. The choice is written two-way to
                // Recurrence.Ends, and the model flags bound below decide which end input is
                // shown.
                Register("cmbEnds", cmbEnds);
                cmbEnds.HeightRequest = 40;
                cmbEnds.TextSize = Device.GetNamedSize(NamedSize.Medium, cmbEnds);
                cmbEnds.DropDownTextSize = Device.GetNamedSize(NamedSize.Small, cmbEnds);
                cmbEnds.SetBinding(SfComboBox.DataSourceProperty, "Recurrence.EndsValues");
                cmbEnds.DisplayMemberPath = "Value";
                cmbEnds.SetBinding(SfComboBox.SelectedItemProperty, "Recurrence.Ends", BindingMode.TwoWay);
                Grid.SetRow(cmbEnds, 4);
                cmbEnds.VerticalOptions = LayoutOptions.End;
                recurrenceGrid.Children.Add(cmbEnds);

                // Occupies row 4, column 1, the same cell as endsAfterLayout. Only the isEndsOn
                // and isEndsAfter bindings decide which one is visible, and if both are true they
                // draw in the same cell.
                var endsOnInput = new SfTextInputLayout { Margin = new Thickness(0) };
                endsOnInput.SetBinding(VisualElement.IsVisibleProperty, "Recurrence.isEndsOn");
                endsOnInput.HeightRequest = 40;
                endsOnInput.InputViewPadding = new Thickness(0);
                endsOnInput.UnfocusedColor = frameColor;
                endsOnInput.HorizontalOptions = LayoutOptions.Fill;
                endsOnInput.VerticalOptions = LayoutOptions.Start;
                endsOnInput.ContainerType = ContainerType.Filled;
                endsOnInput.FocusedColor = Color.Black;
                endsOnInput.OutlineCornerRadius = 2;
                endsOnInput.ReserveSpaceForAssistiveLabels = false;
                endsOnInput.ShowCharCount = false;
                endsOnInput.ShowHelperText = false;
                endsOnInput.ShowHint = false;
                Grid.SetRow(endsOnInput, 4);
                Grid.SetColumn(endsOnInput, 1);

                var dpEndsOn = new DatePicker();
                Register("dpEndsOn", dpEndsOn);
                dpEndsOn.HeightRequest = 30;
                // DatePicker.Date binds two-way by default, so a picked date is written back to
                // Recurrence.EndsOn.
                dpEndsOn.SetBinding(DatePicker.DateProperty, "Recurrence.EndsOn");
                dpEndsOn.FontSize = Device.GetNamedSize(NamedSize.Medium, dpEndsOn);
                dpEndsOn.HorizontalOptions = LayoutOptions.Center;
                dpEndsOn.VerticalOptions = LayoutOptions.Start;
                dpEndsOn.Margin = new Thickness(0);
                endsOnInput.InputView = dpEndsOn;
                recurrenceGrid.Children.Add(endsOnInput);

                var endsAfterLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(endsAfterLayout, 4);
                Grid.SetColumn(endsAfterLayout, 1);
                // Visible when Recurrence.isEndsAfter is true. It shows the occurrence count entry
                // followed by the "occorrenze" caption.
                endsAfterLayout.SetBinding(VisualElement.IsVisibleProperty, "Recurrence.isEndsAfter");
                endsAfterLayout.VerticalOptions = LayoutOptions.Start;
                endsAfterLayout.HeightRequest = 40;

                var endsAfterInput = new SfTextInputLayout
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ContainerType = ContainerType.Filled,
                    HeightRequest = 40,
                    InputViewPadding = new Thickness(0),
                    UnfocusedColor = frameColor,
                    FocusedColor = Color.Black,
                    OutlineCornerRadius = 2,
                    ReserveSpaceForAssistiveLabels = false,
                    ShowHelperText = false,
                    ShowHint = false,
                    Padding = new Thickness(0)
                };
                var endsAfterEntry = new Entry();
                // Binds two-way by default, so the typed count reaches Recurrence.EndsAfter as
                // text. The numeric keyboard only changes the keyboard offered.
                endsAfterEntry.SetBinding(Entry.TextProperty, "Recurrence.EndsAfter");
                endsAfterEntry.HeightRequest = 30;
                endsAfterEntry.VerticalOptions = LayoutOptions.Start;
                endsAfterEntry.HorizontalTextAlignment = TextAlignment.Center;
                endsAfterEntry.VerticalTextAlignment = TextAlignment.End;
                endsAfterEntry.FontSize = Device.GetNamedSize(NamedSize.Medium, endsAfterEntry);
                endsAfterEntry.Margin = new Thickness(0);
                endsAfterEntry.Keyboard = Keyboard.Numeric;
                endsAfterEntry.WidthRequest = 40;
                endsAfterInput.InputView = endsAfterEntry;
                endsAfterLayout.Children.Add(endsAfterInput);

                var occurrencesLabel = new Label
                {
                    Text = "occorrenze",
                    VerticalOptions = LayoutOptions.End
                };
                occurrencesLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, occurrencesLabel);
                endsAfterLayout.Children.Add(occurrencesLabel);
                recurrenceGrid.Children.Add(endsAfterLayout);

                layout.Children.Add(recurrenceGrid);
                // The returned layout becomes PopupView's content. The names registered above can
                // be resolved through the scope attached to it.
                return layout;
            }
        }
    }
}
