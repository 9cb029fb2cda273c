/*
 * Shows one resource's details: the constructor stores the resource id and gives the rotator an
 * empty list, and each time the page appears OnAppearing loads the resource, its image and map,
 * and its services into a new view model. The view model becomes the binding context only after
 * all loads finish. Any failure is logged instead of thrown. ImportImage turns base64 text into a
 * tappable rotator slide.
 */
using Syncfusion.SfRotator.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriroVan.ViewModels;
using BriroVan.Helpers;
using BriroVan.Models;
using BriroVan.Services;

namespace BriroVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoResource : ContentPage
    {
        InfoResourceItemsViewModel viewModel;
        ResourceFindItem resourceitem;
        string resourceid;
        bool ispool;

        public InfoResource(string ResourceId,bool IsPool)
        {
            this.resourceid = ResourceId;
            this.ispool = IsPool;
            InitializeComponent();

            // The rotator has an empty source until OnAppearing loads the real images.
            rotator.ItemsSource = new List<SfRotatorItem>();
            UniPage.SetGlobalControls(this.Content);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Runs on every appearance, so returning to the page reloads everything.
                resourceitem = await DataStore.GetResourceByIdAsync(this, resourceid, null);
                viewModel = new InfoResourceItemsViewModel(resourceitem);

                // immagini
                if (string.IsNullOrEmpty(resourceitem.IMAGE_KEY) &&  string.IsNullOrEmpty(resourceitem.MAP_KEY))
                {
                    // With both keys empty, the image request is skipped entirely.
                    rotator.IsVisible = false;
                }
                else
                  {
                    List<SfRotatorItem> images = new List<SfRotatorItem>();
                    ResourceImageItem image = await DataStore.GetImagesAsync(this, resourceitem.COMPANYID, resourceitem.IMAGE_KEY, resourceitem.MAP_KEY, null);

                    // The image is added before the map, so the image is always the first slide
                    // when both exist.
                    if (!string.IsNullOrEmpty(image.IMGRESOURCE))
                         images.Add(ImportImage(image.IMGRESOURCE));

                    if (!string.IsNullOrEmpty(image.MAPRESOURCE))
                        images.Add(ImportImage(image.MAPRESOURCE));

                    rotator.ItemsSource = images;
                    // The rotator is hidden if the request returned neither an image nor a map.
                    rotator.IsVisible = images.Count>0;
                }

                // Features
                viewModel.ItemServices.Clear();
                // A null result leaves the services list empty, since it was cleared just before.
                var features=await DataStore.GetResourceFeaturesServicesItemsAsync(this, resourceitem.RESOURCEID, true);
                if (features!=null)
                {
                    foreach(ServicesItem sr in features)
                        viewModel.ItemServices.Add(sr);
                }

                // Binding is set last, so the page never shows a half-filled view model.
                this.BindingContext = viewModel;
            }
            catch (Exception e)
            {
                // A null resource or a failed request lands here, and the previous binding stays
                // in place.
                LogApp.CallwsLog(e,"OnAppearing");
            }
        }

        async void Agenda_Clicked(object sender, EventArgs e)
        {
            // viewModel is set only after OnAppearing loads; a tap before that does nothing.
            if (viewModel == null) return;
            await App.PushAsync(new Agenda(viewModel.InfoResource));
        }

        internal static SfRotatorItem ImportImage(string resource)
        {
            // Each read of the image source gets a new stream over the same bytes; the tap opens
            // the full-screen view from the base64 text.
            byte[] bytes = System.Convert.FromBase64String(resource);

            Image image = new Image
            {
                Source = ImageSource.FromStream(() => { return new MemoryStream(bytes); })
            };

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += async (o, e) => {
                await App.PushAsync(new ShowImage(resource, "Immagine sala"));
            };
            image.GestureRecognizers.Add(tgr);

            return new SfRotatorItem()
            {
                ItemContent = image
            };
        }
    }
}
