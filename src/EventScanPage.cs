/*
 * Shows one event's participants and checks tickets in by scanning QR codes. The constructor
 * stores the shop and event, binds the page to a ParticipantsViewModel, builds the layout and asks
 * the view model to load participants. The toolbar button and every answered check-in reload
 * participants the same way. The scan button reads a QR code with the camera and hands its text to
 * DoCheckIn. DoCheckIn calls the Api, gives sound and toast feedback by error code, and for a
 * canceled ticket may ask the user and retry with a forced check-in. OnAppearing leaves the page
 * when the shop's credentials cannot be set.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.Forms;
using static System.Math;
using System.Windows.Input;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Plugin.Toasts;

namespace ShopManager
{
    public class EventScanPage : BaseContentPage
    {
        /// <summary>
        /// Supplies the host and API key for the Api, and the shop header shown at the top of the
        /// page.
        /// </summary>
        ShopConfig _shop;
        
        ListView _participantsList;

        Label _checkedInCounter;

        /// <summary>
        /// Event whose participants are listed; its name, place and times fill the title area, and
        /// it is passed to every check-in call.
        /// </summary>
        ShopEvent _event;

        public EventScanPage(ShopConfig shop, ShopEvent evt)
        {
            this._shop = shop;

            this._event = evt;
            this.Title = this._event.Name;

            // Set before InitScreen so the bindings created there ("Participants",
            // "CheckedInCount") resolve against this view model, and before FetchData, which casts
            // BindingContext back to ParticipantsViewModel.
            this.BindingContext = new ParticipantsViewModel(this._event);

            InitScreen();
            // The list built by InitScreen is handed to the view model, so InitScreen must run
            // first or this would pass null.
            FetchData(_participantsList);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including the return from the scanner. When the Api
            // rejects the shop's host and key, the user sees an error toast and the page is
            // popped, returning to the previous page.
            if (!Api.SetCredentials(_shop.Shophost, _shop.ApiKey))
            {
                Extensions.ShowToast(this, ToastNotificationType.Error, "Achtung".L10n(), "Auf den Shop konnte nicht zugegriffen werden. Bitte versuchen Sie es erneut.".L10n());
                await Navigation.PopAsync();
            }
        }

        private void InitScreen()
        {
            ToolbarItem reloadEvents = new Xamarin.Forms.ToolbarItem
            {
                IconImageSource = "icon_refresh",
                Command = new Command(() => { FetchData(_participantsList); })
            };

            ToolbarItems.Add(reloadEvents);

            // The factory reads _participantsList when each cell is created, which happens after
            // the ListView below is assigned, so every cell gets the real list.
            var participantsTemplate = new DataTemplate(() =>
            {

                return new ParticipantViewCell(_participantsList);
            });
            // Each binding path is an EventParticipant property. StatusColor feeds both the right
            // text and its detail, so ticket number and status share one colour, e.g. green for a
            // checked-in participant (Status 4).
            participantsTemplate.SetBinding(ParticipantViewCell.PosProperty, "Pos");
            participantsTemplate.SetBinding(ParticipantViewCell.TextProperty, "Participant");
            participantsTemplate.SetBinding(ParticipantViewCell.RightProperty, "TicketNumberFormatted");
            participantsTemplate.SetBinding(ParticipantViewCell.RightColorProperty, "StatusColor");
            participantsTemplate.SetBinding(ParticipantViewCell.RightDetailProperty, "StatusFormatted");
            participantsTemplate.SetBinding(ParticipantViewCell.RightDetailColorProperty, "StatusColor");
            participantsTemplate.SetBinding(ParticipantViewCell.CheckedInProperty, "IsCheckedIn");

            this._participantsList = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackgroundList),

                ItemTemplate = participantsTemplate,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };
            // Items come from the view model's Participants collection rather than a direct
            // ItemsSource assignment, so RefreshParticipants updates the list through the binding.
            _participantsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Participants");

            // Taps do not check anyone in; they only show a hint.
            _participantsList.ItemTapped += _participantsList_ItemTapped;

            this._checkedInCounter = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 17,
                Margin = new Thickness(10, 10, 10, 10),
                TextColor = Color.FromHex(Settings.colorAccent),
            };
            // The counter text comes straight from the view model's CheckedInCount and changes
            // whenever the view model raises a change for it.
            _checkedInCounter.SetBinding(Label.TextProperty, "CheckedInCount");

            var scanButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                MinimumWidthRequest = 100,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(10, 10, 10, 10),
                Text = "Scannen".L10n(),
                BorderColor = Color.FromHex(Settings.colorAccent),
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                TextColor = Color.FromHex(Settings.colorAccent),
                BorderWidth = 1,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(() => {
                    // Scan and check-in run asynchronously, so the command returns at once.
                    ScanEventCode();
                })
            };

            // Top to bottom: shop header, place line, time range, check-in counter, a bordered
            // divider frame, the participant list, an expanding filler frame, and the scan button
            // at the bottom.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Settings.colorBackground),
                Spacing = 0,
                Children = {
                    this.ShopNameView(_shop, null), this.TitleLabel("", _event.PlaceFormatted), this.TitleLabel("", _event.TimeStartFormatted + " - " + _event.TimeEndFormatted),
                    _checkedInCounter,
                    new Frame { VerticalOptions = LayoutOptions.FillAndExpand, HasShadow = false, BackgroundColor = Color.FromHex(Settings.colorBackground), BorderColor = Color.FromHex(Settings.colorBorder), CornerRadius = 0, Padding = new Thickness(0, 0, 0, 1), Margin = new Thickness(0, 0, 0, 10) },
                    _participantsList,
                    new Frame { BackgroundColor = Color.FromHex(Settings.colorBackground), VerticalOptions = LayoutOptions.FillAndExpand, HasShadow = false },
                    scanButton
                }
            };
        }

        private void _participantsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The message tells the user to swipe left to check in or out.
            Extensions.ShowToast(this, ToastNotificationType.Info, "Hinweis".L10n(), "Nach links wischen um ein- oder auszuchecken.".L10n());
        }

        /// <summary>
        /// Public so code holding the page can trigger a reload; the loading and filling of
        /// Participants happens in the view model.
        /// </summary>
        public void FetchData(ListView list)
        {
            ((ParticipantsViewModel)this.BindingContext).RefreshParticipants(list);
        }

        private async void ScanEventCode()
        {
            // Without a camera there is nothing to scan, so the user gets an error toast and no
            // scanner opens.
            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable)
            {
                Extensions.ShowToast(this, ToastNotificationType.Error, "Achtung".L10n(), "Ihr Gerät verfügt leider über keine Kamera.".L10n());
                return;
            }

            // Only QR codes are accepted. The resolution selector comes from the platform's
            // IZXingHelper registration and picks the lowest camera resolution matching the
            // display aspect ratio.
            var options = new MobileBarcodeScanningOptions {
                PossibleFormats = new List<ZXing.BarcodeFormat> {
                    ZXing.BarcodeFormat.QR_CODE
                },
                CameraResolutionSelector = DependencyService.Get<IZXingHelper>().SelectLowestResolutionMatchingDisplayAspectRatio,
            };

            var scanner = new MobileBarcodeScanner();
            // Scan opens the scanner and completes with the first decoded code, or with null when
            // the user leaves it.
            var result = await scanner.Scan(options);

            // Cancelled or empty scans end silently, without contacting the shop.
            if (result == null) { return; }
            if (result.Text == "") { return; }

            // A fresh scan never forces the check-in; only the confirmation for a canceled ticket
            // does.
            DoCheckIn(result.Text, false);
        }

        /// <summary>
        /// async void, so the scan handler and the retry below start it without waiting. Success
        /// says whether the shop answered the request, and Error then gives the outcome. Example: a
        /// canceled ticket answers Error 8, the user confirms, and DoCheckIn runs again with
        /// forceCheckIn true, so the Api is called a second time for the same code.
        /// </summary>
        private async void DoCheckIn(string qrCode, bool forceCheckIn = false)
        {            
            // The second argument is always false from this page; forceCheckIn is passed through
            // unchanged.
            CheckInResponse res = await Api.checkIn(qrCode, false, _event, forceCheckIn);
            if (res.Success == 1)
            {
                // Error 0 is the only case that reads res.Data, naming the participant in the
                // success toast.
                if (res.Error == 0)
                {
                    Api.PlaySound("ping.mp3");
                    Extensions.ShowToast(this, ToastNotificationType.Success, "OK".L10n(), "Teilnehmer " + res.Data.Participant + " wurde EINgecheckt");
                }
                else if (res.Error == 1)
                {
                    Api.PlaySound("error.mp3");
                    Extensions.ShowToast(Application.Current.MainPage, ToastNotificationType.Error, "Achtung".L10n(), "Das Ticket wurde bereits eingecheckt!");
                }
                else if (res.Error == 2)
                {
                    Api.PlaySound("error.mp3");
                    Extensions.ShowToast(this, ToastNotificationType.Warning, "Achtung".L10n(), "Das ist ein Ticket eines anderen Events. Teilnehmer wurde NICHT eingecheckt.");
                } else if (res.Error == 8)
                {
                    // Code 8 is a canceled ticket: the user decides whether to check it in anyway.
                    Api.PlaySound("error.mp3");
                    if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                    {
                        Message = "Das Ticket wurde storniert. Soll es trotzdem eingecheckt werden?",
                        OkText = "Ja".L10n(),
                        CancelText = "Nein".L10n()
                    }))
                    { 
                        // The retry is not awaited, so the refresh below can run before the forced
                        // check-in finishes; the retry reloads the list again when it completes.
                        DoCheckIn(qrCode, true);
                    }
                    else
                        Extensions.ShowToast(this, ToastNotificationType.Warning, "Achtung".L10n(), "Das Ticket wurde NICHT eingecheckt.");
                }
                else
                {
                    // Any other error code is treated as a rejected ticket.
                    Api.PlaySound("error.mp3");
                    Extensions.ShowToast(Application.Current.MainPage, ToastNotificationType.Error, "Achtung".L10n(), "Das Ticket wurde nicht akzeptiert!");
                }

                // Runs for every answered request, so statuses and the counter show the shop's
                // state after a check-in, a duplicate or a rejection.
                FetchData(_participantsList);

            }
            else
            {
                // Reached when Success is not 1, meaning the request itself failed; the list is
                // not reloaded in this case.
                Api.PlaySound("error.mp3");
                Extensions.ShowToast(this, ToastNotificationType.Error, "Achtung", "Das Ticket konnte NICHT eingecheckt werden.");
            }

        }
    }
}
