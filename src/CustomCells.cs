/*
 * A Xamarin.Forms list row cell and a view model for an event's participant list. The view model
 * loads participants through Api, counts how many are checked in, and handles check-in toggles.
 * Each cell copies its bindable property values into fixed child views whenever its binding
 * context changes. The cell's context-menu action reaches the view model through the owning
 * ListView's BindingContext. A successful toggle replaces the item in the collection, which raises
 * a Replace notification so the affected row can be shown again with the new status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace ShopManager
{
    /// <summary>
    /// Row cell that shows one participant. Its bindable properties are plain storage; the child
    /// views are filled from them only in OnBindingContextChanged, not bound.
    /// </summary>
    class ParticipantViewCell : ViewCell
    {

        public static readonly BindableProperty
       PosProperty = BindableProperty.Create(
       "Pos", typeof(String),
       typeof(ParticipantViewCell));
        public String Pos
        {
            get { return (String)GetValue(PosProperty); }
            set { SetValue(PosProperty, value); }
        }

        public static readonly BindableProperty
       ImageSourceProperty = BindableProperty.Create(
       "ImageSource", typeof(string),
       typeof(ParticipantViewCell));
        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly BindableProperty
        TextProperty = BindableProperty.Create(
        "Text", typeof(string),
        typeof(ParticipantViewCell));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty
        DetailProperty = BindableProperty.Create(
        "Detail", typeof(string),
        typeof(ParticipantViewCell));
        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        public static readonly BindableProperty
        RightProperty = BindableProperty.Create(
        "Right", typeof(string),
        typeof(ParticipantViewCell));
        public string Right
        {
            get { return (string)GetValue(RightProperty); }
            set { SetValue(RightProperty, value); }
        }

        /// <summary>
        /// Applied as the right label's text color on each binding-context change, replacing the
        /// accent color set in the constructor.
        /// </summary>
        public static readonly BindableProperty
        RightColorProperty = BindableProperty.Create(
        "RightColor", typeof(Color),
        typeof(ParticipantViewCell));

        public Color RightColor
        {
            get { return (Color)GetValue(RightColorProperty); }
            set { SetValue(RightColorProperty, value); }
        }

        public static readonly BindableProperty
        RightDetailProperty = BindableProperty.Create(
        "RightDetail", typeof(string),
        typeof(ParticipantViewCell));
        public string RightDetail
        {
            get { return (string)GetValue(RightDetailProperty); }
            set { SetValue(RightDetailProperty, value); }
        }

        /// <summary>
        /// Applied as the right-detail label's text color, replacing the gray set in the
        /// constructor.
        /// </summary>
        public static readonly BindableProperty
        RightDetailColorProperty = BindableProperty.Create(
        "RightDetailColor", typeof(Color),
        typeof(ParticipantViewCell));

        public Color RightDetailColor
        {
            get { return (Color)GetValue(RightDetailColorProperty); }
            set { SetValue(RightDetailColorProperty, value); }
        }

        public static readonly BindableProperty
        Add1Property = BindableProperty.Create(
        "Add1", typeof(string),
        typeof(ParticipantViewCell));
        public string Add1
        {
            get { return (string)GetValue(Add1Property); }
            set { SetValue(Add1Property, value); }
        }

        public static readonly BindableProperty
        Add2Property = BindableProperty.Create(
        "Add2", typeof(string),
        typeof(ParticipantViewCell));
        public string Add2
        {
            get { return (string)GetValue(Add2Property); }
            set { SetValue(Add2Property, value); }
        }

        /// <summary>
        /// Mirrored into the read-only check box at the end of the row.
        /// </summary>
        public static readonly BindableProperty
        CheckedInProperty = BindableProperty.Create(
        "CheckedIn", typeof(bool),
        typeof(ParticipantViewCell));

        public bool CheckedIn
        {
            get { return (bool)GetValue(CheckedInProperty); }
            set { SetValue(CheckedInProperty, value); }
        }

        Label posLabel;
        Label textLabel;
        Label detailLabel;
        Label rightLabel;
        Label rightDetailLabel;
        Label add1Label;
        Label add2Label;
        Label add3Label;
        Xamarin.Forms.CheckBox checkedInBox;
        FFImageLoading.Forms.CachedImage image;

        /// <summary>
        /// Builds a single horizontal row: position, image, a text column (title, detail, tag
        /// labels), a right-aligned column, and a check box. The list argument is used only to wire
        /// the context action; with null, the cell has no context menu.
        /// </summary>
        public ParticipantViewCell(ListView list)
        {


            // Outer row; the right padding of 0 lets the check box sit against the cell edge.
            StackLayout sl = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10, 0, 10)
            };

            StackLayout posL = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 2, 0, 0),
                Orientation = StackOrientation.Vertical
            };

            StackLayout imgL = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 2, 0, 0),
                Orientation = StackOrientation.Vertical
            };

            StackLayout textLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            StackLayout rightLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical
            };

            // Position column of fixed 20 width with no wrapping, so long values are cut rather
            // than pushing the row wider.
            posLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? ShopManager.Settings.FontSizeTabletSmall : ShopManager.Settings.FontSizePhoneSmall,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(ShopManager.Settings.colorAccent),
                WidthRequest = 20,
                LineBreakMode = LineBreakMode.NoWrap
            };

            // Square 45x45 thumbnail. Cached images are reused for 7 days. A failed load is
            // retried 3 times with 250 ms between tries before the error placeholder is shown.
            image = new FFImageLoading.Forms.CachedImage()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 45,
                HeightRequest = 45,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = false,
                Aspect = Aspect.AspectFill,
                CacheDuration = TimeSpan.FromDays(7),
                RetryCount = 3,
                RetryDelay = 250,
                LoadingPlaceholder = "icon_loading",
                ErrorPlaceholder = "icon_error"
            };

            // Title; tail truncation plus the 170 minimum width keep it readable next to the right
            // column.
            textLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? ShopManager.Settings.FontSizeTabletBig : ShopManager.Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(ShopManager.Settings.colorText),
                MinimumWidthRequest = 170,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            detailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? ShopManager.Settings.FontSizeTabletBig : ShopManager.Settings.FontSizePhoneBig,
                TextColor = Color.FromHex(ShopManager.Settings.colorGray),
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Right-hand value; unlike the other labels it word-wraps instead of truncating.
            rightLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? ShopManager.Settings.FontSizeTabletBig : ShopManager.Settings.FontSizePhoneBig,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex(ShopManager.Settings.colorAccent),
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 150
            };

            rightDetailLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? ShopManager.Settings.FontSizeTabletBig : ShopManager.Settings.FontSizePhoneBig,
                TextColor = Color.FromHex(ShopManager.Settings.colorGray),
                MinimumWidthRequest = 150
            };

            // The two tag labels sit side by side under the detail line and differ only in
            // background color.
            add1Label = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                BackgroundColor = Color.FromHex(ShopManager.Settings.colorPrimary),
                TextColor = Color.FromHex(ShopManager.Settings.colorTextInverse)
            };


            add2Label = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                BackgroundColor = Color.FromHex(ShopManager.Settings.colorAccent),
                TextColor = Color.FromHex(ShopManager.Settings.colorTextInverse)
            };

            // Disabled so the user cannot toggle it directly; the status changes only through the
            // context action and the view model.
            checkedInBox = new Xamarin.Forms.CheckBox();
            checkedInBox.IsEnabled = false;

            StackLayout tagLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { add1Label, add2Label }
            };

            posL.Children.Add(posLabel);
            imgL.Children.Add(image);
            textLayout.Children.Add(textLabel);
            textLayout.Children.Add(detailLabel);
            textLayout.Children.Add(tagLayout);
            rightLayout.Children.Add(rightLabel);
            rightLayout.Children.Add(rightDetailLabel);


            sl.Children.Add(posL);
            sl.Children.Add(imgL);
            sl.Children.Add(textLayout);
            sl.Children.Add(rightLayout);
            sl.Children.Add(checkedInBox);

            // Context action, marked destructive, that toggles check-in for this row; its label
            // text is passed through L10n.
            MenuItem selectionValuesMenuItem = new MenuItem
            {
                Text = "Ein-/Auschecken".L10n(),
                IsDestructive = true
            };


            // The command path is resolved against the ListView's BindingContext, so that context
            // must expose CheckInCommand. The parameter binding "." passes the cell's own
            // BindingContext, the row item, which CheckIn receives as an EventParticipant.
            if (list != null)
            {
                selectionValuesMenuItem.SetBinding(MenuItem.CommandProperty, new Binding(path: "BindingContext.CheckInCommand", mode: BindingMode.Default, source: list));
                selectionValuesMenuItem.SetBinding(MenuItem.CommandParameterProperty, path: ".");
                ContextActions.Add(selectionValuesMenuItem);
            }

            View = sl;
        }

        /// <summary>
        /// Copies every bindable property into its view in one pass. Labels are not bound, so a
        /// later change to Text or Right shows only after the next context change, for example when
        /// the item is replaced in the collection. A null context leaves the previous values in
        /// place.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                posLabel.Text = Pos;
                // The image is hidden when the source is null or empty, so the row does not
                // reserve space for a placeholder.
                image.IsVisible = !string.IsNullOrEmpty(ImageSource);
                image.Source = ImageSource;
                textLabel.Text = Text;
                detailLabel.Text = Detail;
                rightLabel.Text = Right;
                rightLabel.TextColor = RightColor;
                rightDetailLabel.Text = RightDetail;
                rightDetailLabel.TextColor = RightDetailColor;

                add1Label.Text = Add1;
                add2Label.Text = Add2;
                checkedInBox.IsChecked = CheckedIn;


            }

        }
    }

    /// <summary>
    /// Source for the participant ListView and its header count. Participants is replaced as a
    /// whole on refresh, and single items are replaced in place on check-in.
    /// </summary>
    public class ParticipantsViewModel : INotifyPropertyChanged
    {
        ObservableCollection<EventParticipant> _participants;

        ShopEvent Event;

        /// <summary>
        /// The setter also raises CheckedInCount, because the count is computed from the collection
        /// and would otherwise show stale numbers after a refresh.
        /// </summary>
        public ObservableCollection<EventParticipant> Participants { get => _participants; set { _participants = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Participants")); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CheckedInCount")); } }

        /// <summary>
        /// Computed on every read and never stored; returns an empty string until Participants is
        /// set.
        /// </summary>
        public string CheckedInCount
        {
            get
            {
                int checkedIn = 0;
                int notCheckedIn = 0;

                if (Participants != null)
                {


                    foreach (EventParticipant p in Participants)
                    {
                        // Status 4 counts as checked in. Status 9 is left out of both counts, and
                        // every other status adds to the total only. Example: statuses 4, 4, 1, 9
                        // give checked in 2 and total 3, so the result is the "checkedin" key
                        // through L10n, then ": 2 / 3".
                        if (p.Status == 4)
                            checkedIn++;
                        else if (p.Status != 9)
                            notCheckedIn++;
                    }

                    return "checkedin".L10n() + ": " + checkedIn + " / " + (checkedIn + notCheckedIn);

                }
                return "";
            }
        }

        /// <summary>
        /// Both commands capture this instance; the Event passed here is used by every Api call.
        /// </summary>
        public ParticipantsViewModel(ShopEvent evt)
        {
            Event = evt;
            CheckInCommand = new Command<EventParticipant>(CheckIn);
            RefreshParticipantsCommand = new Command<ListView>(RefreshParticipants);
        }

        public ICommand CheckInCommand { get; private set; }
        public ICommand RefreshParticipantsCommand { get; private set; }


        /// <summary>
        /// Toggles a participant through Api and updates the local list and count. Runs as async
        /// void from the command, so callers cannot await it.
        /// </summary>
        async void CheckIn(EventParticipant participant)
        {
            // Participants without a Hash cannot be sent to the check-in call; the user gets a
            // warning sound and toast, and no loading dialog is shown.
            if (participant.Hash == null || participant.Hash == "")
            {
                Api.PlaySound("ping.mp3", false);
                Application.Current.MainPage.ShowToast(Plugin.Toasts.ToastNotificationType.Warning, "Achtung".L10n(), "Extern gebuchte Teilnehmer können nicht eingecheckt werden.");
                return;
            }
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
            // The response must have Success equal to 1 and Error equal to 0 to count as applied.
            // The returned Data.Status decides whether the toast reports check-in (4) or
            // check-out.
            CheckInResponse response = await Api.checkIn(participant.Hash, true, Event, true);
            if (response.Success == 1)
            {
                if (response.Error == 0)
                {
                    string txt = "";
                    if (response.Data.Status == 4)
                        txt = $"Teilnehmer " + response.Data.Participant + " wurde EINgecheckt";
                    else
                        txt = $"Teilnehmer " + response.Data.Participant + " wurde AUSgecheckt";

                    Api.PlaySound("ping.mp3", false);
                    Application.Current.MainPage.ShowToast(Plugin.Toasts.ToastNotificationType.Success, "OK", txt);
                    // Assumes the participant is still in Participants. Setting the item at its
                    // own index raises a Replace notification, so the row cell gets its binding
                    // context again and picks up the new status.
                    int index = Participants.IndexOf(participant);
                    participant.Status = response.Data.Status;
                    Participants[index] = participant;

                    // Raised by hand because replacing a single item does not go through the
                    // Participants setter.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CheckedInCount"));

                }
                else
                {
                    // The server answered but reported an error: an error sound plus a toast
                    // saying the ticket was not checked in.
                    Api.PlaySound("error.mp3", false);
                    Application.Current.MainPage.ShowToast(Plugin.Toasts.ToastNotificationType.Error, "Achtung", "Das Ticket konnte NICHT eingecheckt werden.");
                }

            }
            else
            {
                // Success other than 1 produces only the error sound, with no toast.
                Api.PlaySound("error.mp3", false);
            }
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Called with the ListView that invoked the refresh. It replaces the whole collection, so
        /// the setter notifies both Participants and CheckedInCount.
        /// </summary>
        internal async void RefreshParticipants(ListView list)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading();
            List<EventParticipant> participants = (await Api.getParticipants(Event.Id)).Participants;
            Participants = new ObservableCollection<EventParticipant>(participants);
            // Binds ItemsSource by path to the list's BindingContext. The list therefore shows
            // this view model's collection only when that context is this instance.
            list.SetBinding(ListView.ItemsSourceProperty, "Participants");
            // Clears the pull-to-refresh indicator once the new data has been set.
            list.IsRefreshing = false;
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


}
