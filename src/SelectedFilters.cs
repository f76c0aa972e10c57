/*
 * Holds five order filters (dispatch, order status, payment mean, payment status and delivery
 * status), each a State object. Replacing any one of them raises PropertyChanged with that
 * property's name, so bound views can refresh. IsSelected reports whether any filter has an Id
 * other than the shared sentinel, and Clear swaps every filter for a fresh State.
 */
using System.ComponentModel;

namespace ShopManager
{
    public class SelectedFilters : INotifyPropertyChanged
    {

        public SelectedFilters()
        {

        }


        public event PropertyChangedEventHandler PropertyChanged;


        
        public const string SelectedAll = "- alle -";
        /// <summary>
        /// Sentinel Id that IsSelected compares against; a filter whose Id equals it does not count
        /// as active.
        /// </summary>
        public const string SelectedAllId = "-999";

        /// <summary>
        /// Starting with a new State keeps IsSelected from reading Id through a null reference
        /// until a caller assigns null.
        /// </summary>
        State _dispatch = new State();
        public State Dispatch
        {
            get { return _dispatch; }
            // Raises the event on every assignment, even when the same object is assigned again;
            // the null check skips raising when nothing has subscribed.
            set
            {
                _dispatch = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Dispatch"));
                }
            }
        }


        State _orderStatus = new State();
        public State OrderStatus
        {
            get { return _orderStatus; }
            set
            {
                _orderStatus = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OrderStatus"));
                }
            }
        }

        State _paymentMean = new State();
        public State PaymentMean
        {
            get { return _paymentMean; }
            set
            {
                _paymentMean = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PaymentMean"));
                }
            }
        }

        State _paymentStatus = new State();
        public State PaymentStatus
        {
            get { return _paymentStatus; }
            set
            {
                _paymentStatus = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PaymentStatus"));
                }
            }
        }

        State _deliveryStatus = new State();
        public State DeliveryStatus
        {
            get { return _deliveryStatus; }
            set
            {
                _deliveryStatus = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DeliveryStatus"));
                }
            }
        }


        /// <summary>
        /// Computed from the five filters on each read; no event carries this name, so bindings see
        /// a new value only when they re-read it. Example: PaymentMean.Id "3" with the other four
        /// at "-999" gives true.
        /// </summary>
        public bool IsSelected
        {
            get { return Dispatch.Id != SelectedFilters.SelectedAllId || OrderStatus.Id != SelectedAllId || PaymentMean.Id != SelectedAllId || PaymentStatus.Id != SelectedAllId || DeliveryStatus.Id != SelectedAllId; }
        }

        /// <summary>
        /// Goes through the property setters rather than the fields, so five PropertyChanged events
        /// fire, one per filter.
        /// </summary>
        public void Clear()
        {
            Dispatch = new State();
            OrderStatus = new State();
            PaymentMean = new State();
            PaymentStatus = new State();
            DeliveryStatus = new State();
        }

    }
}
