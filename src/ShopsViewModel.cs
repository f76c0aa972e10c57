/*
 * View model for the shop list. Shops is a live Realm query sorted by name and then type, and
 * commands add, edit, delete or refresh shops or push one shop to the widget. Add and edit open a
 * Realm write transaction and hand it to ShopEntryPage, so their changes persist only when that
 * transaction is committed. Refresh fetches today's figures for each shop and writes them back to
 * the stored objects.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using Realms;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using Plugin.Toasts;
using ShopManager;

namespace ShopManager
{
	public class ShopsViewModel : INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ShopConfig> Shops { get; }

		public ICommand AddShopCommand { get; private set; }
		public ICommand DeleteShopCommand { get; private set; }
		public ICommand EditShopCommand { get; private set; }
        public ICommand SetWidgetCommand { get; private set; }
        public ICommand RefreshShopsCommand { get; private set; }

		public INavigation Navigation { get; set; }

        public FlyoutPage RootPage { get; set; }

        public ShopsViewModel()
        {
            this.AddShopCommand = new Command(AddShop);
            this.DeleteShopCommand = new Command<ShopConfig>(DeleteShop);
            this.EditShopCommand = new Command<ShopConfig>(EditShop);
            this.SetWidgetCommand = new Command<ShopConfig>(SetWidget);
            this.RefreshShopsCommand = new Command<ListView>(RefreshShops);

            // AsRealmCollection returns a live collection that implements
            // INotifyCollectionChanged, so the cast holds. Each insert or removal raises
            // PropertyChanged for HasMultipleShops, so bindings recompute it.
            Shops = Api.DB.All<ShopConfig>().OrderBy(shop => shop.Shopname).ThenBy(shop => shop.Type).AsRealmCollection();
            ((INotifyCollectionChanged)Shops).CollectionChanged += (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasMultipleShops)));
        }

        /// <summary>
        /// Both flags are evaluated from the live query results each time they are read.
        /// </summary>
        public bool HasShops { get => Shops.Count() > 0; }
        public bool HasMultipleShops { get => Shops.Count() > 1; }

        public void AddShop()
        {
            DoAddShop();
        }
        
        public void AddDemoShop()
        {
            DoAddShop(true);
        }

        /// <summary>
        /// The write begins before Add, so the blank or demo shop is part of the transaction passed
        /// to the entry page. For a demo shop, the host and API key come from localization keys.
        /// </summary>
        private void DoAddShop(bool AddDemoShop = false)
        {
            Realms.Transaction transaction = Api.DB.BeginWrite();
            var newShop = new ShopConfig();
                        
            if (AddDemoShop)
            {
                // Prefill with demoshop
                newShop.Shophost = L10nExtension.L10n("url.demoshop", "");
                newShop.ApiKey = L10nExtension.L10n("url.demoshop.apikey", "");
                newShop.IsDemo = true;
            }

            // Passing false for update makes Add insert a new object instead of updating an
            // existing one.
            Api.DB.Add(newShop, false);

            // Navigation must be set before this runs, and the modal push is not awaited.
            Navigation.PushModalAsync(new ShopEntryPage(newShop, transaction, AddDemoShop));
        }

        private async void DeleteShop(ShopConfig shop)
        {
            // MessagingCenter delivers synchronously, so subscribers run while the shop still
            // exists. The empty message tells them only that some shop was deleted.
            MessagingCenter.Send(new MsgShop(), "shopdeleted");

            // Realm objects can only be removed inside a write transaction, and the using block
            // disposes it after the commit.
            using (var transaction = Api.DB.BeginWrite())
            {
                Api.DB.Remove(shop);
                transaction.Commit();
            }
        }

        internal async void EditShop(ShopConfig shop)
        {
            // A locked shop gets an error toast that names it, and the editor does not open.
            if (shop.IsLocked)
            {
                Xamarin.Forms.Application.Current.MainPage.ShowToast(Plugin.Toasts.ToastNotificationType.Error, L10nExtension.L10n("Achtung", ""), L10nExtension.L10n("Der Shop", "") + " " + shop.Shopname + " "+L10nExtension.L10n("kann nicht bearbeitet werden.", "")); 
            }
            else
            {
                // The transaction stays open while the entry page edits the live object, so edits
                // persist only if it is committed.
                Realms.Transaction transaction = Api.DB.BeginWrite();
                await Navigation.PushModalAsync(new ShopEntryPage(shop, transaction, false));
            }
        }

        internal void SetWidget(ShopConfig shop)
        {
            // Passes the shop's host, key, id and currency symbol to the platform's ILocale
            // service.
            DependencyService.Get<ILocale>().NotifyWidget(shop.Shophost, shop.ApiKey, shop.ShopId, shop.CurrencySymbol);
        }
        
        /// <summary>
        /// Shops are fetched one at a time. Each request follows SetCredentials for that shop on
        /// the shared Api, and a shop is skipped when that call returns false.
        /// </summary>
        internal async void RefreshShops(ListView list)
        {
            foreach (ShopConfig Shop in Shops) {
                if (Api.SetCredentials(Shop.Shophost, Shop.ApiKey))
                {
                    // Uses the "day" interval, and only today's turnover and order count are kept
                    // from the result.
                    ShopStats data = await Api.getShopStatistics(Shop.ShopId, "day");
                    if (data.Success == 0)
                    {  // Fehler
                        Xamarin.Forms.Application.Current.MainPage.ShowToast(ToastNotificationType.Error, L10nExtension.L10n("Achtung", ""), L10nExtension.L10n("Der Shop", "") + " " + Shop.Shopname + " " + L10nExtension.L10n("konnte nicht aktualisiert werden.", "")); 
                    }
                    else if (data.Success == 1)
                    {
                        // Changes to managed Realm objects must happen inside a write, so both
                        // fields are assigned in one Write call.
                        Api.DB.Write(() =>
                        {
                            Shop.Turnover = data.Statistics.TodayTurnover;
                            Shop.Orders = data.Statistics.TodayOrders;
                        });
                    }
                }
			}
            // The ListView's refresh spinner stops only after every shop has been processed; a
            // null list skips this step.
            if (list != null)
            {
			    list.IsRefreshing = false;
            }
        }
    }
}
