/*
 * Holds a shop list together with an API version and success code, and carries server-side status
 * over to incoming shops.
 */
using System.Collections.Generic;

namespace ShopManager
{
	public class ShopList
	{
		public List<ShopConfig> Shops { get; set; }
		public int ApiVersion { get; set; } = 0;
		public int Success { get; set; } = 0;

		/// <summary>
		/// Copies ApiVersion, Maintenance and Message from each entry with the same ShopId inside a
		/// Realm write transaction; several matches leave the last one's values, and null input
		/// does nothing.
		/// </summary>
		public void UpdateShop(ShopConfig shop)
		{
			if (Shops != null && shop != null)
			{
				using var trans = Api.DB.BeginWrite();

				foreach (ShopConfig existingShop in Shops)
				{
					if (existingShop.ShopId == shop.ShopId)
					{
						shop.ApiVersion = existingShop.ApiVersion;
						shop.Maintenance = existingShop.Maintenance;
						shop.Message = existingShop.Message;
					}
				}
				trans.Commit();
			}
		}
	}
}
