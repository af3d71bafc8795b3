// Stand-in for the vendor association-management API: the customer operations that the shop's jobs need, kept
// minimal and registered only when the customer area (ServerCustomers.cs) has not registered its own: a new address
// with its detail (CreateDefaultAddress: status GOOD, the next address id; it joins the customer's Addresses and
// AddressDetails and the stored "CustomerAddresses" when the customers are saved) and a card of record
// (CreateCreditCardOfRecord: added to the customer's CreditCards with the next profile id and its masked number).
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.CustomerInfo;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void ShopCustomers()
        {
            if (!VendorProxy.Handlers.ContainsKey("CreateDefaultAddress"))
            {
                On("CreateDefaultAddress", (p, a) => NewAddress(p), typeof(ICustomer));
                On("Save", (p, a) => p.Valid() && p.Items.All(SaveAddresses) && p.Save(), typeof(ICustomers));
            }
            if (!VendorProxy.Handlers.ContainsKey("CreateCreditCardOfRecord"))
                On("CreateCreditCardOfRecord", (p, a) => NewCard((ICustomer)p.Object, a), typeof(ICustomer));
        }

        static ICustomerAddressDetail NewAddress(VendorProxy p)
        {
            ICustomer customer = (ICustomer)p.Object;
            ICustomerAddress address = VendorProxy.New<ICustomerAddress>();
            address.CustomerAddressId = VendorStore.NextId("CustomerAddressId");
            address.SubCustomerId = customer.SubCustomerId;
            address.AddressStatusCodeString = "GOOD";
            VendorProxy.Of(address)["MasterCustomerId"] = customer.MasterCustomerId;
            ICustomerAddressDetail detail = (ICustomerAddressDetail)VendorProxy.Of(address.Details).AddNew();
            detail.CustomerAddressId = address.CustomerAddressId;
            VendorProxy.Of(detail).Bag["Address"] = address;
            object pending;
            if (!p.Bag.TryGetValue("_newAddresses", out pending)) p.Bag["_newAddresses"] = pending = new List<ICustomerAddressDetail>();
            ((List<ICustomerAddressDetail>)pending).Add(detail);
            return detail;
        }

        static bool SaveAddresses(object row)
        {
            ICustomer customer = (ICustomer)row;
            object pending;
            if (!VendorProxy.Of(row).Bag.TryGetValue("_newAddresses", out pending)) return true;
            foreach (ICustomerAddressDetail detail in (List<ICustomerAddressDetail>)pending)
            {
                VendorProxy.Of(customer.Addresses).Items.Add(detail.Address);
                VendorProxy.Of(customer.AddressDetails).Items.Add(detail);
                VendorStore.Get("CustomerAddresses").Add(detail.Address);
            }
            VendorProxy.Of(row).Bag.Remove("_newAddresses");
            return true;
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
