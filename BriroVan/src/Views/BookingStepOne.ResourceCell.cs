/*
 * Builds the template cell for a list of bookable resources entirely in code. Each cell is a white
 * card holding an icon, the resource's name and location, a capacity badge, and an add image. The
 * display fields bind to properties of the list item. Taps on the icon or the text run the page
 * view model's ClickInfoResourceCommand, and taps on the add image run ClickBookingCommand. Both
 * commands receive the tapped item as their parameter.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace BriroVan.Views
{
	public partial class BookingStepOne : ContentPage
	{
		private ViewCell CreateResourceCell()
		{
			// The command bindings below use this named element as their source, so the commands
			// are read from its BindingContext rather than from the list item.
			object page = this.FindByName<object>("page");

			object titleFont;
			// The page's own resources take priority, and the application-wide dictionary is the
			// fallback for the same key.
			if (!Resources.TryGetValue("ArialBdFont", out titleFont))
				titleFont = Application.Current.Resources["ArialBdFont"];

			// The components are red, green, blue and alpha, each in the range 0 to 1.
			var textColor = new Color(0, 0.24705882370471954, 0.4470588266849518, 1);
			bool isAndroid = Device.RuntimePlatform == Device.Android;
			bool isIos = Device.RuntimePlatform == Device.iOS;

			// The columns are a fixed 100 for the icon, the remaining width for the text, a 1-wide
			// gap and a fixed 100 for the add image.
			var cardGrid = new Grid
			{
				StyleId = "FavoriteGridCard",
				RowSpacing = 5,
				ColumnSpacing = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Star }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(100) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(1) },
					new ColumnDefinition { Width = new GridLength(100) }
				}
			};

			var iconButton = new ImageButton
			{
				Margin = new Thickness(20),
				BackgroundColor = Color.Transparent
			};
			iconButton.SetBinding(ImageButton.SourceProperty, "RESOURCE_ICON");
			Grid.SetColumn(iconButton, 0);
			iconButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ClickInfoResourceCommand", source: page));
			// The element's own BindingContext is the list item it inherits, so the command
			// receives the tapped resource rather than the page's view model.
			iconButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("BindingContext", source: RelativeBindingSource.Self));
			cardGrid.Children.Add(iconButton);

			var infoLayout = new StackLayout();
			Grid.SetRow(infoLayout, 0);
			Grid.SetColumn(infoLayout, 1);

			var infoTap = new TapGestureRecognizer();
			// This mirrors the icon button, so tapping anywhere in the text area opens the same
			// resource info as tapping the icon.
			infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ClickInfoResourceCommand", source: page));
			infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: RelativeBindingSource.Self));
			infoLayout.GestureRecognizers.Add(infoTap);

			var nameLabel = new Label
			{
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = (OnPlatform<string>)titleFont,
				FontAttributes = FontAttributes.Bold,
				TextColor = textColor,
				FontSize = isAndroid ? 18d : 14d
			};
			nameLabel.SetBinding(Label.TextProperty, "RESOURCENAME");
			infoLayout.Children.Add(nameLabel);

			var locationLabel = new Label
			{
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalOptions = LayoutOptions.Center,
				TextColor = textColor,
				FontSize = isAndroid ? 14d : 12d
			};
			locationLabel.SetBinding(Label.TextProperty, "OULOCATION");
			infoLayout.Children.Add(locationLabel);

			var capacityLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			Grid.SetRow(capacityLayout, 0);
			Grid.SetColumn(capacityLayout, 1);

			// The ellipse image and the capacity label sit in the same cell of this grid, so the
			// number is drawn centred on top of the circle.
			var capacityBadge = new Grid();
			capacityBadge.Children.Add(new Image
			{
				Source = ImageSource.FromFile("Ellipse.png"),
				WidthRequest = 26
			});

			var capacityLabel = new Label
			{
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = isAndroid ? 14d : 12d
			};
			capacityLabel.SetBinding(Label.TextProperty, "CAPACITY_MAX");
			capacityBadge.Children.Add(capacityLabel);
			capacityLayout.Children.Add(capacityBadge);

			var personLabel = new Label
			{
				Text = "persone",
				VerticalOptions = LayoutOptions.Center,
				StyleClass = new List<string> { "labelgrey" }
			};
			// Only the "persone" caption is bound to visibility, and the number badge stays shown
			// in every case.
			personLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVisible_CAPACITY");
			capacityLayout.Children.Add(personLabel);

			infoLayout.Children.Add(capacityLayout);
			cardGrid.Children.Add(infoLayout);

			var addImage = new Image
			{
				Margin = new Thickness(20),
				Source = ImageSource.FromFile("add.png"),
				BackgroundColor = Color.Transparent
			};
			Grid.SetColumn(addImage, 3);

			// The add image is a plain Image rather than a button, so a tap recognizer supplies
			// its booking action.
			var bookingTap = new TapGestureRecognizer();
			bookingTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ClickBookingCommand", source: page));
			bookingTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: RelativeBindingSource.Self));
			addImage.GestureRecognizers.Add(bookingTap);
			cardGrid.Children.Add(addImage);

			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 5, 0, 5)
			};
			rowLayout.Children.Add(cardGrid);

			var cardFrame = new Frame
			{
				IsClippedToBounds = true,
				BackgroundColor = Color.White,
				Padding = new Thickness(0),
				BorderColor = Color.LightGray,
				Margin = isIos ? new Thickness(1) : new Thickness(3),
				Content = rowLayout
			};

			var cellLayout = new StackLayout
			{
				Padding = new Thickness(10, 3, 10, 3)
			};
			cellLayout.Children.Add(cardFrame);

			return new ViewCell
			{
				View = cellLayout
			};
		}
	}
}
