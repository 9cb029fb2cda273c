/*
 * Lists booking items from a view model that gets this page, loading them on appearance while the
 * list is empty. Tapping an item opens its booking detail page, and the add button opens the
 * booking home page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BriroVan.Models;
using BriroVan.Views;
using BriroVan.ViewModels;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detail : ContentPage
    {
        private BookingItemsViewModel viewModel;

        public Detail()
        {
            InitializeComponent();

            UniPage.SetGlobalControls(Content);

            // The field keeps the view model that is also the binding source, so OnAppearing can
            // check its items.
            BindingContext = this.viewModel = new BookingItemsViewModel(this);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as BookingItem;
            // Clearing the selection below fires this handler again with no item, which returns
            // here.
            if (item == null)
                return;

            await App.PushAsync(new BookingDetail(item.UNIQUEID, item.RESOURCEID));

            // Manually deselect item
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await App.PushAsync(new BookingHome());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Returning from a pushed page keeps the existing list rather than reloading it.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
