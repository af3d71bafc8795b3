// Stand-in for the vendor association-management API: the server operations that the data layers call, as small
// handlers by method name (VendorProxy.Handlers). Each area registers its handlers in its own file (Server*.cs).
namespace VendorStandIn
{
    static partial class Server
    {
        static partial void Customers();
        static partial void Orders();
        static partial void Receipts();
        static partial void Meetings();
        static partial void ShopCustomers();

        internal static void Register()
        {
            Customers();
            Orders();
            Receipts();
            Meetings();
            ShopCustomers();
        }
    }
}
