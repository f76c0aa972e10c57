/*
 * Persisted Realm record for one configured shop, holding connection data, server version details,
 * display names, currency figures and dashboard options, plus computed properties that Realm does
 * not store. Records are keyed by the pair ApiKey and ShopId, which UniqueId joins with an
 * underscore and FindByApiKey splits again to query Api.DB. Copy moves a chosen subset of fields
 * between instances, and failed lookups return a fresh default instance instead of null.
 */
using PropertyChanged;
using Realms;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ShopManager
{
	[Preserve(AllMembers = true)]
	public class ShopConfig : RealmObject
	{
		[DoNotNotify]
		public string ShopId { get; set; } = "";
		
		[DoNotNotify]
		public int Type { get; set; } = 0;
		
		[DoNotNotify]
		public bool Maintenance { get; set; } = false;
		
		[DoNotNotify]
		public string Message { get; set; } = "";
		
		[DoNotNotify]
		public bool IsActive { get; set; } = false;
		
		/// <summary>
		/// Produces the form FindByApiKey expects; an empty ShopId yields a trailing underscore,
		/// e.g. "abc_".
		/// </summary>
		[Ignored]
		public string UniqueId => $"{ApiKey}_{ShopId}";
		
		/// <summary>
		/// An empty ShopId marks the record that stands for all subshops together.
		/// </summary>
		[Ignored]
		public bool CombineAllSubshops => ShopId == "";
		
		[DoNotNotify]
		public string Version { get; set; } = "";
		
		[DoNotNotify]
		public string Revision { get; set; } = "";
		
		[DoNotNotify]
		public int ShopwareApi { get; set; } = 0;
		
		[DoNotNotify]
		public int ApiVersion { get; set; } = 0;
		
		[DoNotNotify]
		public string PluginVersion { get; set; } = "";
		
		[Ignored]
		public bool HasVersion => Version != "";
		
		[DoNotNotify]
		public string Shopname { get; set; } = "";
		
		[DoNotNotify]
		public string Shoptitle { get; set; } = "";
		
		[DoNotNotify]
		public string Shophost { get; set; } = "";
		
		[Ignored]
		public bool HasName => Shopname != "";
		
		[Ignored]
		public bool HasTitle => Shoptitle != "";
		
		/// <summary>
		/// Prefers Shoptitle and falls back to Shopname; GetName returns Shopname only when a title
		/// exists, so title "Demo" with name "main" gives "Demo" and "main", while no title gives
		/// "main" and "".
		/// </summary>
		[Ignored]
		public string GetTitle { get => (Shoptitle != null && Shoptitle != "") ? Shoptitle : Shopname; }
		
		[Ignored]
		public string GetName { get => (Shoptitle != null && Shoptitle != "") ? Shopname : ""; }

		[DoNotNotify]
		public string ApiKey { get; set; } = "";

		[DoNotNotify]
		public string Currency { get; set; } = "";

		[DoNotNotify]
		public string CurrencySymbol { get; set; } = "";
		
		[DoNotNotify]
		public int CurrencyPos { get; set; } = 0;

		/// <summary>
		/// N0 rounds to no decimals with culture group separators, e.g. 1234.6 with symbol € gives
		/// "1,235 €" in an English culture.
		/// </summary>
		[Ignored]
		public string TurnoverCurrency => Turnover.ToString("N0") + " " + CurrencySymbol;

		[DoNotNotify]
		public double Turnover { get; set; } = 0;

		[DoNotNotify]
		public int Orders { get; set; } = 0;
		
		[DoNotNotify]
		public bool ShowTrend { get; set; } = true;
		
		[DoNotNotify]
		public bool LabelsAuto { get; set; } = false;
		
		[DoNotNotify]
		public bool ShowEstimate { get; set; } = true;
		
		[DoNotNotify]
		public bool IsDemo { get; set; } = false;
		
		[DoNotNotify]
		public bool IsLocked { get; set; } = false;
		
		[DoNotNotify]
		public bool UpdateMsgShown { get; set; } = false;
		
		[Ignored]
		public Color GetColor {
			get => Maintenance ? Color.Gray : Color.Black;
		}

		/// <summary>
		/// Types below 10 are standard and exactly 10 is events; values above 10 match neither.
		/// </summary>
		[Ignored]
		public bool IsStandardShop => Type < 10;
		[Ignored]
		public bool IsEventsShop => Type == 10;
		[Ignored]
		public bool IsShopware6 => !string.IsNullOrEmpty(this.Version) && this.Version.Substring(0, 1) == "6";
		
		[Preserve]
		public ShopConfig()
		{
			ShopId = "";
			Type = 0;
			Maintenance = false;
			Message = "";
			IsActive = false;
			ApiKey = "";
			Version = "";
			Revision = "";
			ShopwareApi = 0;
			Shopname = "";
			Shoptitle = "";
			Shophost = "";
			Turnover = 0;
			Orders = 0;
			Currency = "";
			CurrencyPos = 0;
			CurrencySymbol = "";
			ShowTrend = true;
			LabelsAuto = false;
			ShowEstimate = true;
			IsDemo = false;
			IsLocked = false;
			UpdateMsgShown = false;
		}
		
		/// <summary>
		/// ApiKey, IsActive, Shophost, Turnover, Orders, IsDemo, ApiVersion and PluginVersion of
		/// dest keep their own values.
		/// </summary>
		public static void Copy(ShopConfig dest, ShopConfig source)
		{
			dest.ShopId = source.ShopId;
			dest.Type = source.Type;
			dest.Maintenance = source.Maintenance;
			dest.Message = source.Message;
			dest.Version = source.Version;
			dest.Revision = source.Revision;
			dest.ShopwareApi = source.ShopwareApi;
			dest.Shopname = source.Shopname;
			dest.Shoptitle = source.Shoptitle;
			dest.Currency = source.Currency;
			dest.CurrencyPos = source.CurrencyPos;
			dest.CurrencySymbol = source.CurrencySymbol;
			dest.ShowTrend = source.ShowTrend;
			dest.ShowEstimate = source.ShowEstimate;
			dest.LabelsAuto = source.LabelsAuto;
			dest.IsLocked = source.IsLocked;
			dest.UpdateMsgShown = source.UpdateMsgShown;
		}
		
		public static ShopConfig FindByApiKey(string apiKey)
		{
			// Each failure path returns a new unsaved ShopConfig, so callers never receive null.
			if (apiKey == "")
			{
				return new ShopConfig();
			}
			
			// "abc_3" splits into "abc" and "3", and "abc_" into "abc" and "", matching an empty
			// ShopId; a string without an underscore falls through to the default.
			string[] parts = apiKey.Split('_');
			
			if (parts.Length < 2)
			{
				return new ShopConfig();
			}
			
			// SingleOrDefault throws if more than one record has the same key pair.
			var shop = Api.DB.All<ShopConfig>().Where(s => s.ApiKey == parts[0] && s.ShopId == parts[1]).SingleOrDefault();

			if (shop == null)
			{
				return new ShopConfig();
			}

			return shop;
		}
	}
}
