/*
 * Shows one customer's details for a shop. The constructor builds the whole view tree first and
 * then starts an asynchronous load, whose result becomes the page's BindingContext. Every label
 * and both buttons get their values through bindings whose paths start at Data, so no value is
 * written to the controls directly, and the bound values stay unset until the load finishes. The
 * e-mail and phone buttons pass their bound value as the command parameter to SendMail and
 * CallPhone. Those methods hand it to the Xamarin.Essentials e-mail composer or phone dialer and
 * turn an unsupported-feature error into a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ShopManager
{
    public class CustomerDetailsPage : BaseContentPage
    {
        /// <summary>
        /// Shop whose ShopId is sent with the customer request and which ShopNameView receives for
        /// the header.
        /// </summary>
        private ShopConfig _shop;
        /// <summary>
        /// Customer key, passed unchanged to Api.getCustomer.
        /// </summary>
        private string _customerNumber;
        /// <summary>
        /// Starts as an empty instance and is replaced by the fetched one. It reaches the controls
        /// only through BindingContext, never by direct assignment.
        /// </summary>
        CustomerData _customerData = new CustomerData();
        private Label _customerName;
        private Label _address;
        private Label _birthday;
        private Label _comment;
        private Button _email;
        private Button _phone;
        /// <summary>
        /// FetchData is async void and returns at its first await. The constructor therefore
        /// finishes while the request runs, and the bindings made in InitScreen fill in once
        /// BindingContext is set.
        /// </summary>
        public CustomerDetailsPage(string title, ShopConfig shop, string customerNumber)
        {
            _shop = shop;
            _customerNumber = customerNumber;
            Title = title;

            InitScreen();
            FetchData();
        }
        
        /// <summary>
        /// Async void; a failing getCustomer comes back as an empty CustomerData, so the loading
        /// dialog is hidden either way.
        /// </summary>
        private async void FetchData()
        {
            UserDialogs.Instance.ShowLoading();
            _customerData = await Api.getCustomer(_shop.ShopId, _customerNumber);
            // Every binding path below is resolved against this object, so this one assignment
            // fills all labels, the e-mail parameter and the phone button's parameter and
            // visibility. Before it, the page has no context and the bound properties keep their
            // defaults.
            BindingContext = _customerData;
            UserDialogs.Instance.HideLoading();
        }

        private void InitScreen()
        {
            _customerName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig),
                TextColor = Color.FromHex(Settings.colorAccent),
            };
            // Paths are relative to the CustomerData set in FetchData. Here it is
            // Data.Billing.FullName; the address uses Data.Billing.FullAddress.
            _customerName.SetBinding(Label.TextProperty, new Binding("Data.Billing.FullName"));
            
            _address = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.None,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall),
                TextColor = Color.FromHex(Settings.colorText),
            };
            _address.SetBinding(Label.TextProperty, new Binding("Data.Billing.FullAddress"));
            
            _email = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall),
                BorderColor = Color.FromHex(Settings.colorBackgroundButton),
                BorderWidth = 1,
                TextColor = Color.FromHex(Settings.colorText),
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall),
                FontAttributes = FontAttributes.Bold,
                Text = "  " + "E-Mail".L10n() + "  ",
                Command = new Command(obj => SendMail((string)obj))
            };
            // CommandParameter carries Data.EMail. The command casts it to string, and SendMail
            // uses it as the only recipient.
            _email.SetBinding(Button.CommandParameterProperty, new Binding("Data.EMail"));

            // Starts hidden. Once data is bound, Data.Billing.HasPhone decides visibility, so a
            // customer without a phone shows only the e-mail button.
            _phone = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTabletSmall : Settings.PaddingPhoneSmall),
                BorderColor = Color.FromHex(Settings.colorBackgroundButton),
                BorderWidth = 1,
                TextColor = Color.FromHex(Settings.colorText),
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall),
                FontAttributes = FontAttributes.Bold,
                Text = "  " + "Phone".L10n() + "  ",
                IsVisible = false,
                Command = new Command(obj => CallPhone((string)obj))
            };
            // The raw number is passed here, and CallPhone strips it down to digits and a leading
            // "+" before dialing.
            _phone.SetBinding(Button.CommandParameterProperty, new Binding("Data.Billing.Phone"));
            _phone.SetBinding(Button.IsVisibleProperty, new Binding("Data.Billing.HasPhone"));

            _birthday = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.None,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig),
                TextColor = Color.FromHex(Settings.colorText),
            };
            _birthday.SetBinding(Label.TextProperty, new Binding("Data.BirthdayFormatted"));
            
            _comment = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.None,
                FontSize = (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletBig : Settings.FontSizePhoneBig),
                TextColor = Color.FromHex(Settings.colorText),
            };
            _comment.SetBinding(Label.TextProperty, new Binding("Data.InternalComment"));

            // Overview strip: a left column with name and address, and a right-aligned row with
            // the phone button placed before the e-mail button.
            var customerOverviewLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex(Settings.colorBackgroundListLight),
                Padding = (Device.Idiom == TargetIdiom.Tablet ? Settings.PaddingTablet : Settings.PaddingPhone),
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Children = { _customerName, _address }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Children = { _phone, _email }
                    }
                }
            };

            // TitleLabel pairs each localized caption with its value label. The caption gets the
            // small font for the idiom, while the value labels were built with the big one.
            var orderDetails = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    this.TitleLabel("birthday".L10n(), _birthday, (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall)),
                    this.TitleLabel("internalcomment".L10n(), _comment, (Device.Idiom == TargetIdiom.Tablet ? Settings.FontSizeTabletSmall : Settings.FontSizePhoneSmall))
                }
            };

            // Spacing 0 stacks the shop header, the overview strip and the details block without
            // gaps.
            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    this.ShopNameView(_shop, null),
                    customerOverviewLayout,
                    orderDetails
                }
            };
            
            Content = mainLayout;
        }

        /// <summary>
        /// async void, so no caller could observe an exception from here. The try block covers the
        /// whole method, and the two catch blocks keep every failure inside it.
        /// </summary>
        private async void SendMail(string recipient)
        {
            try
            {
                // Subject and Body are empty, so the composer opens with only the recipient filled
                // in.
                var message = new EmailMessage
                {
                    Subject = "",
                    Body = "",
                    To = new List<string>() { recipient }
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                this.ShowToast("msg.no_phone_calls".L10n());
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }
        
        /// <summary>
        /// Runs from the phone button's command with the bound Data.Billing.Phone.
        /// </summary>
        private void CallPhone(string phoneNumber)
        {
            // Null returns early because TrimStart would throw on it. The filter's index counts
            // from after TrimStart, so " +1 (555)" keeps its plus and becomes "+1555", while a
            // plus later on is dropped: "0+1" becomes "01".
            if (phoneNumber == null) return;
            // Only digits and a leading "+" are kept, so spaces and dashes are removed; "+49 30-123"
            // becomes "+4930123".
            var number = new string(phoneNumber.TrimStart().Where((c, i) => char.IsDigit(c) || (c == '+' && i == 0)).ToArray());
            
            try
            {
                // An unsupported dialer shows a toast, and every other exception is caught and
                // ignored, so a tap does not leave this method with an error.
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                this.ShowToast("msg.no_phone_calls".L10n());
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }
    }
}
