/*
 * Builds the booking page's interface in code: a form grid of start and end date and time pickers,
 * location and capacity fields and a recurrence checkbox, then a bar showing the available count
 * and a list of resources, all hosted in a popup layout. Controls bind by path to the binding
 * context (for example FindItem.STARTDATE, IsNotPool, PoolSpan), so their values and visibility
 * follow that context. Event handlers are attached while the controls are built.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.ViewModels;
using BriroVan.Models;
using BriroVan.Services;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using DorvaLinCommon.Models;
using Newtonsoft.Json;

namespace BriroVan.Views
{
    public partial class BookingStepOne : ContentPage
    {

        private BookingStepOne page;
        private PopupLayout popup;
        private Grid grid;
        private RowDefinition rowStartDate;
        private RowDefinition rowEndDate;
        private RowDefinition rowLocation;
        private RowDefinition rowRecurse;
        private DatePicker StartDate;
        private TimePicker StartTime;
        private DatePicker EndDate;
        private TimePicker EndTime;
        private Label Location;
        private Label Capacity;
        private Syncfusion.SfPicker.XForms.SfPicker sfCapacity;
        private Syncfusion.XForms.Buttons.SfCheckBox chkRecursive;
        private Label lblRecursive;
        private ListView ItemsListView;

        /// <summary>
        /// Any platform other than iOS or Android gets other, which defaults to default(T):
        /// PlatformValue(20d, 50d) yields 0 there.
        /// </summary>
        private static T PlatformValue<T>(T iOS, T android, T other = default(T))
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOS;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            return other;
        }

        private static TapGestureRecognizer CreateTap(EventHandler handler)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            return tap;
        }

        private static Label CreateFieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = PlatformValue(12d, 14d, 14d)
            };
        }

        /// <summary>
        /// The same color for the focused and unfocused states keeps the border unchanged on focus.
        /// </summary>
        private static SfTextInputLayout CreateInputLayout(View input, Image trailingView)
        {
            Color borderColor = Color.FromHex("#C9CAC8");
            return new SfTextInputLayout
            {
                ContainerType = ContainerType.Filled,
                UnfocusedColor = borderColor,
                FocusedColor = borderColor,
                OutlineCornerRadius = 2,
                TrailingViewPosition = ViewPosition.Inside,
                TrailingView = trailingView,
                InputView = input
            };
        }

        /// <summary>
        /// Turns off the space reserved under the input and hides its hint, helper text and
        /// character count.
        /// </summary>
        private static void HideAssistiveLabels(SfTextInputLayout layout)
        {
            layout.ReserveSpaceForAssistiveLabels = false;
            layout.ShowHelperText = false;
            layout.ShowHint = false;
            layout.ShowCharCount = false;
        }

        /// <summary>
        /// Rows are 80, 80, 80 and 30 high, with a star column and a 130-wide column. Start date
        /// and location bind their column span to PoolSpan. The page registers itself as "page" in
        /// a fresh name scope.
        /// </summary>
        private void InitializeComponent()
        {
            Color textColor = Color.FromHex("#4D4F53");
            Color accentColor = Color.FromHex("#E11B22");
            double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            page = this;
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("page", page);
            Title = "Nuova Prenotazione";

            rowStartDate = new RowDefinition { Height = 80 };
            rowEndDate = new RowDefinition { Height = 80 };
            rowLocation = new RowDefinition { Height = 80 };
            rowRecurse = new RowDefinition { Height = 30 };

            grid = new Grid { RowSpacing = 5 };
            grid.RowDefinitions.Add(rowStartDate);
            grid.RowDefinitions.Add(rowEndDate);
            grid.RowDefinitions.Add(rowLocation);
            grid.RowDefinitions.Add(rowRecurse);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 130 });

            // Start date
            StartDate = new DatePicker { Format = "dd/MM/yyyy", FontSize = PlatformValue(14d, 18d, 14d) };
            StartDate.Unfocused += OnChangedDate;
            StartDate.SetBinding(DatePicker.DateProperty, "FindItem.STARTDATE");
            SfTextInputLayout startDateInput = CreateInputLayout(StartDate, new Image { Source = "calendar.png" });
            startDateInput.Margin = new Thickness(0);
            startDateInput.HorizontalOptions = LayoutOptions.Fill;
            HideAssistiveLabels(startDateInput);
            Label startDateLabel = CreateFieldLabel("Data inizio");
            startDateLabel.Margin = new Thickness(0, 1);
            StackLayout startDateLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0) };
            startDateLayout.SetBinding(Grid.ColumnSpanProperty, "PoolSpan");
            startDateLayout.Children.Add(startDateLabel);
            startDateLayout.Children.Add(startDateInput);
            Grid.SetRow(startDateLayout, 0);
            Grid.SetColumn(startDateLayout, 0);
            grid.Children.Add(startDateLayout);

            // Start time
            StartTime = new TimePicker { Format = "H:mm", FontSize = PlatformValue(14d, 18d, 10d) };
            StartTime.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            StartTime.SetBinding(TimePicker.TimeProperty, "FindItem.STARTTIME");
            StartTime.Unfocused += OnChangedTime;
            SfTextInputLayout startTimeInput = CreateInputLayout(StartTime, new Image { Source = "clock.png" });
            HideAssistiveLabels(startTimeInput);
            StackLayout startTimeLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0, 1) };
            startTimeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            startTimeLayout.Children.Add(CreateFieldLabel("Ora inizio"));
            startTimeLayout.Children.Add(startTimeInput);
            Grid.SetRow(startTimeLayout, 0);
            Grid.SetColumn(startTimeLayout, 1);
            grid.Children.Add(startTimeLayout);

            // End date
            EndDate = new DatePicker { Format = "dd/MM/yyyy", FontSize = PlatformValue(14d, 18d, 14d) };
            EndDate.Unfocused += OnChangedDate;
            EndDate.SetBinding(DatePicker.DateProperty, "FindItem.ENDDATE");
            SfTextInputLayout endDateInput = CreateInputLayout(EndDate, new Image { Source = "calendar.png" });
            Label endDateLabel = CreateFieldLabel("Data fine");
            endDateLabel.TextColor = textColor;
            StackLayout endDateLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0, 1) };
            endDateLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            endDateLayout.Children.Add(endDateLabel);
            endDateLayout.Children.Add(endDateInput);
            Grid.SetRow(endDateLayout, 1);
            Grid.SetColumn(endDateLayout, 0);
            grid.Children.Add(endDateLayout);

            // End time
            EndTime = new TimePicker { Format = "H:mm", FontSize = PlatformValue(14d, 18d, 10d) };
            EndTime.SetBinding(TimePicker.TimeProperty, "FindItem.ENDTIME");
            EndTime.Unfocused += OnChangedTime;
            SfTextInputLayout endTimeInput = CreateInputLayout(EndTime, new Image { Source = "clock.png" });
            Label endTimeLabel = CreateFieldLabel("Ora fine");
            endTimeLabel.TextColor = textColor;
            StackLayout endTimeLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0, 1) };
            endTimeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            endTimeLayout.Children.Add(endTimeLabel);
            endTimeLayout.Children.Add(endTimeInput);
            Grid.SetRow(endTimeLayout, 1);
            Grid.SetColumn(endTimeLayout, 1);
            grid.Children.Add(endTimeLayout);

            // Location
            Location = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),
                FontSize = smallSize,
                HeightRequest = PlatformValue(20d, 50d)
            };
            Location.SetBinding(Label.TextProperty, new Binding("FindLocationsTxt") { FallbackValue = "" });
            Location.GestureRecognizers.Add(CreateTap(OpenFindLocation));
            Image locationArrow = new Image { Source = "arrowselect.png" };
            locationArrow.GestureRecognizers.Add(CreateTap(OpenFindLocation));
            SfTextInputLayout locationInput = CreateInputLayout(Location, locationArrow);
            HideAssistiveLabels(locationInput);
            locationInput.Padding = new Thickness(0);
            Label locationLabel = CreateFieldLabel("Posizione");
            locationLabel.TextColor = textColor;
            locationLabel.GestureRecognizers.Add(CreateTap(OpenFindLocation));
            StackLayout locationLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0, 1) };
            locationLayout.SetBinding(Grid.ColumnSpanProperty, "PoolSpan");
            locationLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotSingle");
            locationLayout.Children.Add(locationLabel);
            locationLayout.Children.Add(locationInput);
            Grid.SetRow(locationLayout, 2);
            Grid.SetColumn(locationLayout, 0);
            grid.Children.Add(locationLayout);

            // Capacity
            Capacity = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = PlatformValue(20d, 50d),
                FontSize = PlatformValue(14d, 18d, 12d)
            };
            Capacity.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            Capacity.SetBinding(Label.TextProperty, new Binding("SelectedCapacity") { FallbackValue = "" });
            SfTextInputLayout capacityInput = CreateInputLayout(Capacity, new Image { Source = "arrowselect.png" });
            capacityInput.Padding = new Thickness(0);
            capacityInput.HeightRequest = 50;
            HideAssistiveLabels(capacityInput);
            capacityInput.GestureRecognizers.Add(CreateTap(Capacity_Tapped));

            Button confirmButton = new Button { Text = "CONFERMA", StyleClass = new List<string> { "btnon" } };
            confirmButton.Clicked += Capacity_OKClicked;
            sfCapacity = new Syncfusion.SfPicker.XForms.SfPicker
            {
                PickerMode = Syncfusion.SfPicker.XForms.PickerMode.Dialog,
                ShowFooter = true,
                HeaderText = "Seleziona capacità",
                HeaderBackgroundColor = accentColor,
                HeaderTextColor = Color.White,
                PickerWidth = 300,
                PickerHeight = 300,
                SelectedItemTextColor = accentColor,
                FooterView = new Grid { Children = { confirmButton } },
                UnSelectedItemFontSize = PlatformValue(24d, 26d),
                SelectedItemFontSize = PlatformValue(24d, 26d)
            };
            sfCapacity.SetBinding(Syncfusion.SfPicker.XForms.SfPicker.ItemsSourceProperty, "FindItem.LIST_CAPACITY");
            sfCapacity.SetBinding(VisualElement.IsEnabledProperty, "IsNotSingle");

            Label capacityLabel = CreateFieldLabel("Capacità");
            capacityLabel.TextColor = textColor;
            StackLayout capacityLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0, 1) };
            capacityLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotPoolOrSingle");
            capacityLayout.Children.Add(capacityLabel);
            capacityLayout.Children.Add(capacityInput);
            capacityLayout.Children.Add(sfCapacity);
            Grid.SetRow(capacityLayout, 2);
            Grid.SetColumn(capacityLayout, 1);
            grid.Children.Add(capacityLayout);

            // Recurrence
            chkRecursive = new Syncfusion.XForms.Buttons.SfCheckBox
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                UncheckedColor = textColor,
                CheckedColor = textColor,
                Text = ""
            };
            chkRecursive.SetBinding(Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty, new Binding("Recurrence.IsRecursive", BindingMode.TwoWay));
            chkRecursive.StateChanged += chkRecursive_StateChanged;
            lblRecursive = new Label { VerticalOptions = LayoutOptions.Center, FontSize = smallSize };
            lblRecursive.SetBinding(Label.TextProperty, "Recurrence.Text");
            StackLayout recursiveTextLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
            recursiveTextLayout.Children.Add(lblRecursive);
            StackLayout recurseLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0)
            };
            recurseLayout.GestureRecognizers.Add(CreateTap(Recurse_Tapped));
            recurseLayout.Children.Add(chkRecursive);
            recurseLayout.Children.Add(recursiveTextLayout);
            Grid.SetRow(recurseLayout, 3);
            Grid.SetColumnSpan(recurseLayout, 2);
            grid.Children.Add(recurseLayout);

            StackLayout formLayout = new StackLayout { Padding = new Thickness(0, 10, 0, 0), Margin = new Thickness(0) };
            formLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotPark");
            formLayout.Children.Add(grid);

            // Bar with available count, filter and map
            Label availableLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = PlatformValue(18d, 20d),
                FontFamily = PlatformValue("preloslab-medium", "preloslab-medium.ttf#preloslab-medium")
            };
            availableLabel.SetBinding(Label.TextProperty, "AVAILABLE_TEXT");

            Image filterImage = new Image
            {
                Source = "filter.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                WidthRequest = 20
            };
            filterImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotPool");
            filterImage.GestureRecognizers.Add(CreateTap(Filter_Clicked));

            Image mapImage = new Image
            {
                Source = "map.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                WidthRequest = 20
            };
            mapImage.SetBinding(VisualElement.IsVisibleProperty, "IsMapAvailable");
            mapImage.GestureRecognizers.Add(CreateTap(Map_Clicked));

            StackLayout barLayout = new StackLayout
            {
                StyleClass = new List<string> { "bluebar" },
                Padding = new Thickness(10, 2, 10, 2),
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0)
            };
            barLayout.Children.Add(availableLabel);
            barLayout.Children.Add(filterImage);
            barLayout.Children.Add(mapImage);

            // Available positions
            Label positionsLabel = new Label
            {
                StyleClass = new List<string> { "bluelabel" },
                Text = "Postazioni disponibili",
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = PlatformValue(18d, 20d),
                FontFamily = PlatformValue("preloslab-medium", "preloslab-medium.ttf#preloslab-medium")
            };
            positionsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPool");

            Label placeholderLabel = new Label
            {
                StyleClass = new List<string> { "placeholder" },
                Text = "Per visualizzare le postazioni disponibili devi selezionare la posizione",
                WidthRequest = 250,
                Margin = new Thickness(0, 50, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            placeholderLabel.SetBinding(VisualElement.IsVisibleProperty, "NoPositionSelected");

            ItemsListView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = false,
                SelectionMode = ListViewSelectionMode.None
            };
            ItemsListView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            ItemsListView.SetBinding(ListView.RefreshCommandProperty, "LoadItemsCommand");
            ItemsListView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
            ItemsListView.ItemTemplate = new DataTemplate(CreateResourceCell);

            StackLayout listLayout = new StackLayout { StyleClass = new List<string> { "CardBck" } };
            listLayout.Children.Add(positionsLabel);
            listLayout.Children.Add(placeholderLabel);
            listLayout.Children.Add(ItemsListView);

            StackLayout mainLayout = new StackLayout { Padding = new Thickness(10, 0) };
            mainLayout.Children.Add(formLayout);
            mainLayout.Children.Add(barLayout);
            mainLayout.Children.Add(listLayout);

            popup = new PopupLayout();
            popup.SetValue(SfPopupLayout.ContentProperty, mainLayout);
            Content = popup;
        }
    }

    
}
