/*
 * Lists the shop's current events and opens the scan page for a chosen event. The constructor
 * builds the list and starts loading. FetchData sets the credentials, fetches events for the
 * shop's id, updates the shop from the response and binds the events to the list. The refresh
 * button reloads behind a loading indicator, and selecting an event pushes an EventScanPage for
 * it.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using static System.Math;

namespace ShopManager
{
    public class EventsPage : BaseContentPage
    {
        ShopConfig _shop;

        ListView _eventsList;

        /// <summary>
        /// Last response; its Events list is the ListView's ItemsSource.
        /// </summary>
        EventsData _events;

        public EventsPage(ShopConfig shop)
        {
            this._shop = shop;

            this.Title = "currentevents".L10n();

            InitScreen();
            // Loading starts here without an indicator; only Reload shows one.
            FetchData();
        }

        /// <summary>
        /// async void: callers cannot await it. A failed request comes back from the Api as an
        /// empty list of events.
        /// </summary>
        private async void FetchData()
        {
            // The shop's host and key are set before the request so it goes to this shop.
            Api.SetCredentials(this._shop.Shophost, this._shop.ApiKey);

            this._events = await Api.getEvents(this._shop.ShopId);
            this._events.UpdateShop(this._shop);

            // Clearing first makes the ListView drop its old rows before the new list is bound.
            this._eventsList.ItemsSource = null;
            this._eventsList.ItemsSource = this._events.Events;
            UserDialogs.Instance.HideLoading();
        }

        private void Reload()
        {
            // FetchData is not awaited; it hides the loading indicator once the events are in, so
            // the indicator covers the network request.
            UserDialogs.Instance.ShowLoading(null);
            FetchData();
        }

        private void InitScreen()
        {

            ToolbarItem reloadEvents = new ToolbarItem
            {
                IconImageSource = "icon_refresh",
                Command = new Command(() => { Reload(); })
            };

            ToolbarItems.Add(reloadEvents);

            var eventTemplate = new DataTemplate(() =>
            {
                // The lambda reads _eventsList when each cell is built, after the list below
                // exists.
                return new EventViewCell(this._eventsList);
            });
            // Paths are ShopEvent properties, mostly the formatted ones, so dates, place and
            // participant counts are shown as text.
            eventTemplate.SetBinding(ShopManager.EventViewCell.TextProperty, "Name");
            eventTemplate.SetBinding(ShopManager.EventViewCell.RightProperty, "TimeStartFormatted");
            eventTemplate.SetBinding(ShopManager.EventViewCell.DetailProperty, "PlaceFormatted");
            eventTemplate.SetBinding(ShopManager.EventViewCell.ImageSourceProperty, "Image");
            eventTemplate.SetBinding(ShopManager.EventViewCell.RightDetailProperty, "ParticipantsFormatted");

            this._eventsList = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackgroundList),

                ItemTemplate = eventTemplate,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };
            // The list stays empty until FetchData binds the events.
            this._eventsList.ItemsSource = null;
            this._eventsList.ItemSelected += OnItemSelected;

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Children = {
                    this.ShopNameView(_shop, null),
                    this._eventsList,
                }
            };
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with null, which this check
            // ignores; clearing also lets the same event be chosen again after returning.
            if (e.SelectedItem != null)
            {
                var evt = (ShopEvent)e.SelectedItem;
                this.Navigation.PushAsync(new EventScanPage(_shop, evt));
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
