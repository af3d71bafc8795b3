// Stand-in for the vendor association-management API: the server operations on customers. A customer's
// addresses and relationships are its rows of the stored "CustomerAddresses" and "CustomerRelationships"
// collections; a new address joins them when the customer is saved. Emergency contacts move by priority.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TIMSS.API.CustomerInfo;
using TIMSS.Enumerations;

namespace VendorStandIn
{
    static partial class Server
    {
        static readonly ConditionalWeakTable<VendorProxy, HashSet<object>> Seen = new ConditionalWeakTable<VendorProxy, HashSet<object>>();

        static partial void Customers()
        {
            // The consent procedure's opt-in row is what the customer's opt-ins then hold.
            VendorProxy.Handlers["se_post_gdpr_consent_sp"] = (p, a) =>
            {
                var values = (IDictionary<string, object>)a[0];
                var optIns = (ICustomerOptIns)TIMSS.Global.GetCollection(null, null, NamespaceEnum.CustomerInfo, "CustomerOptIns");
                var optIn = (ICustomerOptIn)optIns.AddNew();
                optIn.MasterCustomerId = (string)values["MASTER_CUSTOMER_ID"]; optIn.SubCustomerId = Convert.ToInt32(values["SUB_CUSTOMER_ID"]);
                optIn.OptionTypeCode = "INTEREST_AREA"; optIn.OptionShortName = "GDPR_CONSENT"; optIn.OptedInFlag = (string)values["GDPR_CONSENT"] == "Y";
                return optIns.Save();
            };
            VendorProxy.Handlers["get_Relationships"] = (p, a) => Linked(p, "Relationships", typeof(ICustomerRelationships), "CustomerRelationships");
            VendorProxy.Handlers["get_Addresses"] = (p, a) =>
            {
                VendorProxy pending = NewAddresses(p);
                foreach (VendorProxy r in pending.Items.Select(VendorProxy.Of))
                {
                    r["MasterCustomerId"] = p.GetValue("MasterCustomerId");
                    r["SubCustomerId"] = p.GetValue("SubCustomerId");
                }
                object addresses = Linked(p, "Addresses", typeof(ICustomerAddresses), "CustomerAddresses");
                pending.Items.RemoveAll(VendorStore.Get("CustomerAddresses").Contains);
                return addresses;
            };
            // All details of the customer's addresses.
            VendorProxy.Handlers["get_AddressDetails"] = (p, a) =>
            {
                VendorProxy details = new VendorProxy(typeof(ICustomerAddressDetails));
                foreach (ICustomerAddress address in VendorProxy.Of(VendorProxy.Handlers["get_Addresses"](p, a)).Items)
                    details.Items.AddRange(VendorProxy.Of(address.Details).Items);
                return details.Object;
            };
            // A new GOOD address with one detail; it is among the customer's addresses once the customer is saved.
            VendorProxy.Handlers["CreateDefaultAddress"] = (p, a) =>
            {
                ICustomerAddress address = VendorProxy.New<ICustomerAddress>();
                VendorProxy row = VendorProxy.Of(address);
                long id = VendorStore.NextId("CustomerAddressId");
                row["CustomerAddressId"] = id;
                row["AddressStatusCodeString"] = "GOOD";
                VendorProxy detail = VendorProxy.Of(VendorProxy.Of(address.Details).AddNew());
                detail["CustomerAddressId"] = id;
                detail["Address"] = address;
                NewAddresses(p).Items.Add(address);
                return detail.Object;
            };
            VendorProxy.Handlers["DeleteCustomerAddress"] = (p, a) =>
            {
                VendorProxy addresses = VendorProxy.Of(VendorProxy.Handlers["get_Addresses"](p, a));
                object hit = addresses.Items.FirstOrDefault(r => ((ICustomerAddress)r).CustomerAddressId == (long)a[0]
                    && VendorProxy.Of(((ICustomerAddress)r).Details).Items.Any(d => ((ICustomerAddressDetail)d).AddressTypeCodeString == (string)a[1]));
                if (hit == null) return false;
                addresses.Items.Remove(hit);
                VendorStore.Get("CustomerAddresses").Remove(hit);
                return true;
            };
            VendorProxy.Handlers["MovePriorityUp"] = (p, a) => Move(p, -1);
            VendorProxy.Handlers["MovePriorityDown"] = (p, a) => Move(p, 1);
            VendorProxy.Handlers["get_PreferredCommMethodCodeList"] = (p, a) => new CodeValue(p, "PreferredCommMethodCode");
            // A relationship's related name is the related customer's label name unless one was written.
            VendorProxy.Handlers["get_RelatedName"] = (p, a) =>
            {
                object name;
                if (p.Bag.TryGetValue("RelatedName", out name) && name != null) return name;
                string related = VendorProxy.Text(p.GetValue("RelatedMasterCustomerId"));
                return VendorStore.Get("Customers").Cast<ICustomer>().Where(c => related.Length > 0 && c.MasterCustomerId == related).Select(c => c.LabelName).FirstOrDefault();
            };
        }

        /// <summary>
        /// The customer's child collection of a stored collection: its stored rows, kept in step with the store on each
        /// read (rows added there appear, rows deleted there go), with the rows added here and not saved yet.
        /// </summary>
        static object Linked(VendorProxy customer, string property, Type type, string name)
        {
            object o;
            VendorProxy child = VendorProxy.Of(customer.Bag.TryGetValue(property, out o) ? o : null);
            if (child == null) customer.Bag[property] = (child = new VendorProxy(type)).Object;
            string mcid = VendorProxy.Text(customer.GetValue("MasterCustomerId"));
            if (mcid.Length == 0) return child.Object;
            child.Name = name;
            Condition master = new Condition("MasterCustomerId", QueryOperatorEnum.Equals, mcid);
            Condition sub = new Condition("SubCustomerId", QueryOperatorEnum.Equals, VendorProxy.Text(customer.GetValue("SubCustomerId")));
            List<object> stored = VendorStore.Get(name).Where(r => VendorProxy.Matches(r, master) && VendorProxy.Matches(r, sub)).ToList();
            HashSet<object> seen = Seen.GetOrCreateValue(child);
            child.Items.RemoveAll(r => seen.Contains(r) && !stored.Contains(r));
            child.Items.AddRange(stored.Where(r => !seen.Contains(r) && !child.Items.Contains(r)));
            seen.UnionWith(stored);
            return child.Object;
        }

        static VendorProxy NewAddresses(VendorProxy customer)
        {
            object o;
            if (!customer.Bag.TryGetValue("NewAddresses", out o)) customer.Bag["NewAddresses"] = o = new VendorProxy(typeof(ICustomerAddresses), "CustomerAddresses").Object;
            return VendorProxy.Of(o);
        }

        /// <summary>Swaps the contact with its neighbour in priority order; priorities become 1..n in the new order.</summary>
        static object Move(VendorProxy contact, int step)
        {
            object o = null;
            VendorProxy list = VendorStore.Get("Customers").Select(VendorProxy.Of)
                .Select(c => c != null && c.Bag.TryGetValue("CommunicationEmergencyContacts", out o) ? VendorProxy.Of(o) : null)
                .FirstOrDefault(l => l != null && l.Items.Contains(contact.Object));
            if (list == null) return null;
            List<object> order = list.Items.OrderBy(r => ((ICustomerCommunicationEmergencyContact)r).Priority).ToList();
            int i = order.IndexOf(contact.Object), j = i + step;
            if (j >= 0 && j < order.Count)
            {
                order[i] = order[j];
                order[j] = contact.Object;
            }
            list.Items.Clear();
            list.Items.AddRange(order);
            for (int k = 0; k < order.Count; k++) ((ICustomerCommunicationEmergencyContact)order[k]).Priority = k + 1;
            return null;
        }
    }
}
