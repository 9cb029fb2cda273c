// Stand-in for Syncfusion's SfTextInputLayout, ContainerType and ViewPosition (Syncfusion.Core.XForms,
// namespace Syncfusion.XForms.TextInputLayout): written from the app's callers (Login.xaml, Register.xaml,
// BookingStepTwo.xaml, Login.xaml.cs, BookingStepOne.Layout.cs, PopupLayout.Layout.cs). It shows its
// InputView (the XAML child), the Hint above it when ShowHint is on, the TrailingView beside it, and
// ErrorText below it while HasError is set. The look settings are kept as given.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled,
        Outlined
    }

    public enum ViewPosition
    {
        Inside
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(
            nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).inputHost.Content = (View)n);

        public static readonly BindableProperty TrailingViewProperty = BindableProperty.Create(
            nameof(TrailingView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateTrailing());

        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            nameof(Hint), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateHint());

        public static readonly BindableProperty ShowHintProperty = BindableProperty.Create(
            nameof(ShowHint), typeof(bool), typeof(SfTextInputLayout), true,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateHint());

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateError());

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateError());

        public static readonly BindableProperty ErrorColorProperty = BindableProperty.Create(
            nameof(ErrorColor), typeof(Color), typeof(SfTextInputLayout), Color.Default,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).errorLabel.TextColor = (Color)n);

        readonly Label hintLabel;
        readonly ContentView inputHost;
        readonly ContentView trailingHost;
        readonly Label errorLabel;

        public SfTextInputLayout()
        {
            hintLabel = new Label { IsVisible = false };
            inputHost = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand };
            trailingHost = new ContentView { IsVisible = false, VerticalOptions = LayoutOptions.Center };
            errorLabel = new Label { IsVisible = false };
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    hintLabel,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { inputHost, trailingHost } },
                    errorLabel
                }
            };
        }

        public View InputView
        {
            get { return (View)GetValue(InputViewProperty); }
            set { SetValue(InputViewProperty, value); }
        }

        public View TrailingView
        {
            get { return (View)GetValue(TrailingViewProperty); }
            set { SetValue(TrailingViewProperty, value); }
        }

        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        public bool ShowHint
        {
            get { return (bool)GetValue(ShowHintProperty); }
            set { SetValue(ShowHintProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public Color ErrorColor
        {
            get { return (Color)GetValue(ErrorColorProperty); }
            set { SetValue(ErrorColorProperty, value); }
        }

        /// <summary>
        /// In this stub ContainerType and the color, corner radius, position and assistive-label
        /// settings below only store what they are given and change nothing on screen, whereas
        /// Syncfusion's control draws its filled or outlined container, focus colors and character
        /// count from them.
        /// </summary>
        public ContainerType ContainerType { get; set; }

        public Color UnfocusedColor { get; set; }

        public Color FocusedColor { get; set; }

        public double OutlineCornerRadius { get; set; }

        public ViewPosition TrailingViewPosition { get; set; }

        public bool ShowHelperText { get; set; } = true;

        public bool ShowCharCount { get; set; }

        public bool ReserveSpaceForAssistiveLabels { get; set; } = true;

        public Thickness InputViewPadding
        {
            get { return inputHost.Padding; }
            set { inputHost.Padding = value; }
        }

        void UpdateTrailing()
        {
            trailingHost.Content = TrailingView;
            trailingHost.IsVisible = TrailingView != null;
        }

        /// <summary>
        /// Here the hint is a fixed label above the input, whereas Syncfusion's control floats the
        /// hint inside its container and moves it up when the input gets focus or text.
        /// </summary>
        void UpdateHint()
        {
            hintLabel.Text = Hint;
            hintLabel.IsVisible = ShowHint && !string.IsNullOrEmpty(Hint);
        }

        void UpdateError()
        {
            errorLabel.Text = ErrorText;
            errorLabel.IsVisible = HasError && !string.IsNullOrEmpty(ErrorText);
        }
    }
}
