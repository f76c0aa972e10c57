/*
 * Carries the status fields that every shop API reply shares, with typed subclasses adding a Data
 * list, and copies those fields onto a ShopConfig.
 */
using System;
namespace ShopManager
{
    public class ApiResponse
    {
        public int ApiVersion { get; set; }
        public string PluginVersion { get; set; } = "";
        public bool Maintenance { get; set; }
        public string Version { get; set; } = "";
        public string Message { get; set; } = "";
        public string Error { get; set; } = "";
        public int Success { get; set; }

        public ApiResponse()
        {
        }


        /// <summary>
        /// Success and Error are not copied; the five assignments happen inside one write
        /// transaction on Api.DB and are committed together by t.Commit.
        /// </summary>
        public void UpdateShop(ShopConfig shop)
        {
            using (var t = Api.DB.BeginWrite())
            {
                shop.ApiVersion = ApiVersion;
                shop.Version = Version;
                shop.PluginVersion = PluginVersion;
                shop.Maintenance = Maintenance;
                shop.Message = Message;

                t.Commit();
            }
        }


        public override string ToString()
        {
            return string.Format("[ApiResponse: ApiVersion={0}, Maintenance={1}, Success={2}]", ApiVersion, Maintenance, Success);
        }
    }


}
