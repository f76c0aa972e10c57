/*
 * API response that carries one Customer, created empty so Data starts non-null.
 */
namespace ShopManager
{
    public class CustomerData : ApiResponse
    {
        public Customer Data { get; set; }

        public CustomerData() : base()
        {
            Data = new Customer();
        }
    }
}
