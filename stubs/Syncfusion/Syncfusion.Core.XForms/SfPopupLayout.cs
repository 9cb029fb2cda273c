// Stand-in for Syncfusion's SfPopupLayout, PopupView and AppearanceMode (namespace
// Syncfusion.XForms.PopupLayout): written from the app's callers (PopupLayout.xaml.cs/.Layout.cs/.ModesAndNodeTemplate.cs derive from it;
// BookingStepOne.xaml.cs, BookingStepOne.Layout.cs and BookingStepTwo.xaml(.cs) use Content,
// ContentProperty, IsOpen, Show, Dismiss, Closed and PopupView's AcceptCommand, AppearanceMode,
// ContentTemplate, WidthRequest, HeightRequest, and PopupLayout.Layout.cs binds HeaderTitle). It shows its
// Content; while open it shows the PopupView instead: HeaderTitle, the content made from ContentTemplate
// (anew at each opening) and an "OK" button, plus "Annulla" in TwoButton mode.
// OK runs AcceptCommand and closes; Annulla closes; closing raises Closed.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode
    {
        OneButton,
        TwoButton
    }

    [ContentProperty(nameof(Content))]
    public class SfPopupLayout : ContentView
    {
        public static new readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(SfPopupLayout), null,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).contentHost.Content = (View)n);

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        readonly ContentView contentHost;
        readonly Grid root;
        PopupView popupView;

        public SfPopupLayout()
        {
            contentHost = new ContentView();
            root = new Grid { Children = { contentHost } };
            base.Content = root;
            PopupView = new PopupView();
        }

        public event EventHandler Closed;

        public new View Content
        {
            get { return (View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public PopupView PopupView
        {
            get { return popupView; }
            set
            {
                if (popupView != null)
                {
                    popupView.Owner = null;
                    root.Children.Remove(popupView);
                }
                popupView = value ?? new PopupView();
                popupView.Owner = this;
                popupView.IsVisible = IsOpen;
                root.Children.Add(popupView);
                if (IsOpen)
                {
                    popupView.Prepare();
                }
            }
        }

        // The argument (full screen or not) changes only the size on a real screen.
        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }

        public void Dismiss()
        {
            IsOpen = false;
        }

        void OnIsOpenChanged(bool open)
        {
            if (open)
            {
                popupView.Prepare();
            }
            // While open, this stub hides its Content and shows the popup in its place, whereas
            // Syncfusion's SfPopupLayout draws the popup over the page content, which stays
            // visible behind it.
            contentHost.IsVisible = !open;
            popupView.IsVisible = open;
            if (!open)
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class PopupView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
            nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null,
            propertyChanged: (b, o, n) => ((PopupView)b).Remake());

        public static readonly BindableProperty AppearanceModeProperty = BindableProperty.Create(
            nameof(AppearanceMode), typeof(AppearanceMode), typeof(PopupView), AppearanceMode.OneButton,
            propertyChanged: (b, o, n) => ((PopupView)b).declineButton.IsVisible = (AppearanceMode)n == AppearanceMode.TwoButton);

        public static readonly BindableProperty AcceptCommandProperty = BindableProperty.Create(
            nameof(AcceptCommand), typeof(ICommand), typeof(PopupView), null);

        public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(
            nameof(HeaderTitle), typeof(string), typeof(PopupView), null,
            propertyChanged: (b, o, n) => ((PopupView)b).UpdateHeader());

        readonly Label header;
        readonly ContentView body;
        readonly Button acceptButton;
        readonly Button declineButton;

        public PopupView()
        {
            header = new Label { IsVisible = false, FontAttributes = FontAttributes.Bold };
            body = new ContentView();
            acceptButton = new Button { Text = "OK" };
            declineButton = new Button { Text = "Annulla", IsVisible = false };
            acceptButton.Clicked += (s, e) => Accept();
            declineButton.Clicked += (s, e) => Owner?.Dismiss();
            Content = new StackLayout
            {
                Children =
                {
                    header,
                    body,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        Children = { declineButton, acceptButton }
                    }
                }
            };
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public AppearanceMode AppearanceMode
        {
            get { return (AppearanceMode)GetValue(AppearanceModeProperty); }
            set { SetValue(AppearanceModeProperty, value); }
        }

        public ICommand AcceptCommand
        {
            get { return (ICommand)GetValue(AcceptCommandProperty); }
            set { SetValue(AcceptCommandProperty, value); }
        }

        public string HeaderTitle
        {
            get { return (string)GetValue(HeaderTitleProperty); }
            set { SetValue(HeaderTitleProperty, value); }
        }

        internal SfPopupLayout Owner { get; set; }

        void UpdateHeader()
        {
            header.Text = HeaderTitle;
            header.IsVisible = !string.IsNullOrEmpty(HeaderTitle);
        }

        // The template's content is made anew each time the popup opens, so it shows the state its
        // bindings hold at that moment.
        internal void Prepare()
        {
            if (ContentTemplate == null)
            {
                return;
            }
            var template = ContentTemplate is DataTemplateSelector selector
                ? selector.SelectTemplate(BindingContext, this)
                : ContentTemplate;
            var made = template.CreateContent();
            body.Content = made is ViewCell cell ? cell.View : made as View;
        }

        void Remake()
        {
            body.Content = null;
            if (Owner != null && Owner.IsOpen)
            {
                Prepare();
            }
        }

        void Accept()
        {
            var command = AcceptCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
            Owner?.Dismiss();
        }
    }
}
