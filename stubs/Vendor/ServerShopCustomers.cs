// Stand-in for the vendor association-management API: the card of record that the shop's jobs need
// (CreateCreditCardOfRecord: added to the customer's CreditCards with the next profile id and its masked number;
// saving customers masks each card's number anew, so a card of record given another number names that one).
using System;
using System.Linq;
using TIMSS.API.CustomerInfo;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void ShopCustomers()
        {
            On("CreateCreditCardOfRecord", (p, a) => NewCard((ICustomer)p.Object, a), typeof(ICustomer));
            Func<VendorProxy, object[], object> save = VendorProxy.Handlers["Save"];
            On("Save", (p, a) =>
            {
                foreach (ICustomerCreditCard card in p.Items.Cast<ICustomer>().SelectMany(c => c.CreditCards.Cast<ICustomerCreditCard>()))
                    if (!string.IsNullOrEmpty(card.CCReferenceDecrypted)) card.PartialCCAccountNumber = Masked(card.CCReferenceDecrypted);
                return save(p, a);
            }, typeof(ICustomers));
        }

        static object NewCard(ICustomer customer, object[] a)
        {
            ICustomerCreditCard card = (ICustomerCreditCard)VendorProxy.Of(customer.CreditCards).AddNew();
            card.CustomerCreditCardProfileId = VendorStore.NextId("CustomerCreditCardProfileId");
            card.MasterCustomerId = customer.MasterCustomerId;
            card.SubCustomerId = customer.SubCustomerId;
            card.CreditCardType = card.ReceiptTypeCodeString = (string)a[0];
            card.CCReferenceDecrypted = (string)a[1];
            card.PartialCCAccountNumber = Masked((string)a[1]);
            card.CCExpirationDate = (DateTime)a[2];
            card.CCName = (string)a[3];
            card.CCAddress1 = (string)a[4];
            card.CCCity = (string)a[5];
            card.CCState = (string)a[6];
            card.CCPostalCode = (string)a[7];
            card.CCCountryCode = (string)a[8];
            return null;
        }
    }
}
