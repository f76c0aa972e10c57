/*
 * Data shapes read from the shop's API and bound by the event and participant pages. ShopEvent and
 * EventParticipant carry raw fields plus read-only formatted properties that the pages bind to by
 * name. EventsData, ParticipantsData and CheckInResponse wrap these as API responses.
 * EventParticipant's Status number drives its check-in flag, label and colour together.
 */
using Realms;
using System;
using Xamarin.Forms;

namespace ShopManager
{
    public class ShopEvent
    {
		#region constructor
        public ShopEvent()
        {
        }
		#endregion

		#region properties
        public int CurrentParticipants { get; set; }
        public int MaxParticipants { get; set; }

        public string TimeStartFormatted
        {
            get
            {
                // Day, month and two-digit year with 24-hour time; an unset TimeStart
                // (DateTime.MinValue) prints 01.01.01 00:00.
                return TimeStart.ToString("dd.MM.yy HH:mm");
            }
        }

        public string TimeEndFormatted
        {
            get
            {
                return TimeEnd.ToString("dd.MM.yy HH:mm");
            }
        }

        public string PlaceFormatted
        {
            get
            {
                // Empty parts and their comma are dropped, and Country is always appended.
                // Example: Place "Hall 2", City "", Country "Germany" gives "Hall 2, Germany".
                return
                    (Place != "" ? Place + ", " : "")
                    + (City != "" ? City + ", " : "")
                   + Country;
            }
        }

        public string ParticipantsFormatted
        {
            get
            {
                // Example: 12 current and 50 maximum participants give "12 / 50 " followed by the
                // localized word for participants.
                return CurrentParticipants.ToString() + " / " + MaxParticipants.ToString() + " " + "participants".L10n();
            }
        }

        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string ShortDescription { get; set; } = "";
        public string Image { get; set; } = "";
        public string Place { get; set; } = "";
        public DateTime TimeStart { get; set; } = DateTime.MinValue;
        public DateTime TimeEnd { get; set; } = DateTime.MinValue;
        public string City { get; set; } = "";
        public string ZIP { get; set; } = "";
        public string Street { get; set; } = "";
        public string Country { get; set; } = "";
		#endregion
    }

    public class EventsData : ApiResponse
    {
		#region constructor
        public EventsData()
        {
            Events = new System.Collections.Generic.List<ShopEvent>();
        }
		#endregion

		#region properties
        public System.Collections.Generic.List<ShopEvent> Events { get; set; }
		#endregion

		#region methods
        /// <summary>
        /// Copies the response's ApiVersion onto the shop inside a Realm write transaction, which
        /// Realm requires when shop is a managed object. Without Commit, disposing the transaction
        /// rolls the change back.
        /// </summary>
        public void UpdateEvents(ShopConfig shop)
        {
            using (var trans = Api.DB.BeginWrite())
            {
                shop.ApiVersion = this.ApiVersion;

                trans.Commit();
            }
        }
		#endregion
    }

    public class CheckInResponse : ApiResponse
    {
		#region constructor
        public CheckInResponse()
        {
        }
		#endregion

		#region properties
        /// <summary>
        /// Participant of the check-in; the scan page reads it only when Error is 0.
        /// </summary>
        public EventParticipant Data { get; set; }
        /// <summary>
        /// Outcome code read by the scan page: 0 checked in, 1 already checked in, 2 ticket of
        /// another event, 8 canceled ticket; any other value counts as rejected.
        /// </summary>
        public int Error { get; set; }
		#endregion
    }

    public class EventParticipant
    {
		#region properties
        /// <summary>
        /// Shown as the row position in the participant list.
        /// </summary>
        public int Pos { get; set; }
        public string Id { get; set; } = "";
        public string EventId { get; set; } = "";
        public string Participant { get; set; } = "";
        public string TicketNumber { get; set; } = "";
        public string TicketNumberFormatted
        {
            get
            {
                // Example: ticket number 1042 is shown as #1042.
                return "#" + TicketNumber;
            }
        }

        public string Hash { get; set; } = "";
        public int Status { get; set; }
        public bool IsCheckedIn
        {
            get
            {
                // Status 4 is the checked-in state, matching the "checkedin" label below.
                return Status == 4;
            }
        }

        public string StatusFormatted
        {
            get
            {
                // Codes 6 to 8 and any other unlisted value fall back to the localized word for
                // status plus the number, e.g. "status: 7".
                if (Status == 0) return "new".L10n();
                if (Status == 1) return "booked".L10n();
                if (Status == 2) return "reserved".L10n();
                if (Status == 3) return "confirmed".L10n();
                if (Status == 4) return "checkedin".L10n();
                if (Status == 5) return "external".L10n();
                if (Status == 9) return "canceled".L10n();

                return "status".L10n() + ": " + Status.ToString();
            }
        }

        public Color StatusColor
        {
            get
            {
                // Colours follow the same codes as StatusFormatted: green for checked in, gray for
                // canceled, and the plain text colour for unlisted codes.
                if (Status == 0) return Color.FromHex(Settings.colorText);
                if (Status == 1) return Color.FromHex(Settings.colorPrimary);
                if (Status == 2) return Color.FromHex(Settings.colorText);
                if (Status == 3) return Color.FromHex(Settings.colorPrimary);
                if (Status == 4) return Color.Green;
                if (Status == 5) return Color.FromHex(Settings.colorAccent);
                if (Status == 9) return Color.Gray;

                return Color.FromHex(Settings.colorText);
            }
        }
		#endregion
    }

    public class ParticipantsData : ApiResponse
    {
		#region constructor
        public ParticipantsData()
        {
            Participants = new System.Collections.Generic.List<EventParticipant>();
        }
		#endregion

		#region properties
        public System.Collections.Generic.List<EventParticipant> Participants { get; set; }
		#endregion
    }
}
