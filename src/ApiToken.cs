/*
 * Carries an access token string, its type and an expires_in count; both strings start empty
 * rather than null.
 */
namespace ShopManager
{
    public class ApiToken
    {
        public string token_type { get; set; } = "";
        public int expires_in { get; set; }
        public string access_token { get; set; } = "";

        public ApiToken()
        {

        }
    }
}
