/*
 * Gives the navigation bar title a custom font and centred text. When the Forms navigation
 * renderer adds its toolbar, this renderer watches the toolbar's children, restyles the first text
 * view added and then stops listening.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BriroVan.OneBookingNavigationPage), typeof(BriroVan.OneBookingNavigationPageRenderer))]

namespace BriroVan
{
    public class OneBookingNavigationPageRenderer : NavigationPageRenderer
    {
        Toolbar toolbar;
        readonly Context ctx;
        public OneBookingNavigationPageRenderer(Context context) : base(context)
        {
            this.ctx = context;
        }

        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);

            // Only the toolbar itself is remembered here. Its title text view is styled when it is
            // added to the toolbar.
            if (child is Toolbar added)
            {
                toolbar = added;
                toolbar.ChildViewAdded += Toolbar_ChildViewAdded;
            }
        }

        private void Toolbar_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            if (e.Child is AppCompatTextView currentTitle)
            {
                // The font file is read from the app's assets each time a title is styled.
                Typeface typeface = Typeface.CreateFromAsset(ctx.ApplicationContext.Assets, "preloslab-medium.ttf");
                currentTitle.Typeface = typeface;
                currentTitle.TextAlignment = Android.Views.TextAlignment.Center;
                // After the first text view the handler is removed, so text views added later keep
                // their default style.
                toolbar.ChildViewAdded -= Toolbar_ChildViewAdded;
            }
        }
    }
}
