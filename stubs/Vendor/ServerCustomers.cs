// Stand-in for the vendor association-management API: the server operations on customers. A customer's
// addresses and relationships are its rows of the stored "CustomerAddresses" and "CustomerRelationships"
// collections; a new address joins them when the customer is saved. Emergency contacts move by priority.
// An address marked bill-to or ship-to while another address of the customer holds that flag gives the issue
// MarkAddressAsBillToORShipToIssue; once a response is selected, saving moves the flag. A relationship to another
// customer has its reciprocal on that customer (its reciprocal code, saved and removed with it). Computed from the
// stored data: a customer's primary address (the detail of its addresses with the lowest priority sequence), primary
// phone (its active primary PHONE communication) and bill-to customer (itself); an address's formatted text (its lines,
// city, state and postal code, country); a detail's label (name, company, formatted address); a relationship's related
// customer (the stored customer of its related id) and name.
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.CustomerInfo;
using TIMSS.API.Core.Validation;
using TIMSS.Enumerations;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void Customers()
        {
            VendorProxy.Handlers["get_Relationships"] = (p, a) => Linked(p, "Relationships", typeof(ICustomerRelationships), "CustomerRelationships");
            VendorProxy.Handlers["get_Addresses"] = (p, a) =>
            {
                VendorProxy pending = NewAddresses(p);
                foreach (VendorProxy r in pending.Items.Select(VendorProxy.Of))
                {
                    r["MasterCustomerId"] = p.GetValue("MasterCustomerId");
                    r["SubCustomerId"] = p.GetValue("SubCustomerId");
                }
                VendorProxy addresses = VendorProxy.Of(Linked(p, "Addresses", typeof(ICustomerAddresses), "CustomerAddresses"));
                // A new address, once saved, is among them as it is.
                foreach (object saved in pending.Items.Where(r => VendorProxy.Of(r).Origin != null).ToList())
                {
                    pending.Items.Remove(saved);
                    addresses.Items.RemoveAll(r => VendorProxy.Of(r).Origin == VendorProxy.Of(saved).Origin);
                    addresses.Items.Add(saved);
                }
                return addresses.Object;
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
                ((TIMSS.API.Core.IBusinessObjectCollection)addresses.Object).Remove((TIMSS.API.Core.IBusinessObject)hit);
                return true;
            };
            VendorProxy.Rules.Add(MarkAddress);
            VendorStore.Saved["CustomerRelationships"] = Reciprocals;
            VendorProxy.Handlers["MovePriorityUp"] = (p, a) => Move(p, -1);
            VendorProxy.Handlers["MovePriorityDown"] = (p, a) => Move(p, 1);
            VendorProxy.Handlers["get_PreferredCommMethodCodeList"] = (p, a) => new CodeValue(p, "PreferredCommMethodCode");
            // A relationship's related name is the related customer's label name unless one was written.
            VendorProxy.Handlers["get_RelatedName"] = (p, a) =>
            {
                object name;
                if (p.Bag.TryGetValue("RelatedName", out name) && name != null) return name;
                return Related(p)?.LabelName;
            };
            Computed("RelatedCustomer", p => Related(p), typeof(ICustomerRelationship));
            Computed("PrimaryAddress", p => ((ICustomer)p.Object).AddressDetails.Cast<ICustomerAddressDetail>().OrderBy(d => d.PrioritySeq).FirstOrDefault(), typeof(ICustomer));
            Computed("PrimaryPhone", p => PrimaryPhone((ICustomer)p.Object), typeof(ICustomer));
            Computed("BillToCustomer", p => p.Object, typeof(ICustomer));
            Computed("FormattedAddress", p => Formatted((ICustomerAddress)p.Object), typeof(ICustomerAddress));
            Computed("AddressLabelWithoutAddressTypeCode", p => Label((ICustomerAddressDetail)p.Object), typeof(ICustomerAddressDetail));
        }

        static ICustomer Related(VendorProxy relationship)
        {
            string related = VendorProxy.Text(relationship.GetValue("RelatedMasterCustomerId"));
            return VendorStore.Get("Customers").Cast<ICustomer>().FirstOrDefault(c => related.Length > 0 && c.MasterCustomerId == related);
        }

        /// <summary>The customer's active primary phone: its formatted text, else its area code, number and extension.</summary>
        static string PrimaryPhone(ICustomer c)
        {
            ICustomerCommunication phone = VendorStore.Get("CustomerCommunications").Cast<ICustomerCommunication>().FirstOrDefault(m => !string.IsNullOrEmpty(c.MasterCustomerId)
                && m.MasterCustomerId == c.MasterCustomerId && m.SubCustomerId == c.SubCustomerId && m.CommTypeCodeString == "PHONE" && m.ActiveFlag && m.PrimaryFlag);
            if (phone == null) return "";
            if (!string.IsNullOrEmpty(phone.FormattedPhoneAddress)) return phone.FormattedPhoneAddress;
            return Lines(" ", phone.PhoneAreaCode, phone.PhoneNumber, string.IsNullOrEmpty(phone.PhoneExtension) ? "" : "x" + phone.PhoneExtension);
        }

        /// <summary>An address as text: its lines, then city, state and postal code, then country, one to a line.</summary>
        static string Formatted(ICustomerAddress a)
        {
            string place = Lines(" ", Lines(", ", a.City, a.State), a.PostalCode);
            return Lines(Environment.NewLine, a.Address1, a.Address2, a.Address3, a.Address4, place, a.CountryCodeString);
        }

        /// <summary>A detail's label: the name and company on it, then its formatted address.</summary>
        static string Label(ICustomerAddressDetail d)
        {
            return Lines(Environment.NewLine, d.LabelName, d.CompanyName, d.Address == null ? "" : d.Address.FormattedAddress);
        }

        static string Lines(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// The customer's child collection of a stored collection: copies of its stored rows, kept in step with the store
        /// on each read (rows added there appear, rows deleted there go), with the rows added or removed here and not
        /// saved yet.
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
            List<VendorProxy> stored = VendorStore.Get(name).Where(r => VendorProxy.Matches(r, master) && VendorProxy.Matches(r, sub)).Select(VendorProxy.Of).ToList();
            child.Items.RemoveAll(r => VendorProxy.Of(r).Origin != null && !stored.Contains(VendorProxy.Of(r).Origin));
            Dictionary<VendorProxy, VendorProxy> memo = new Dictionary<VendorProxy, VendorProxy>();
            foreach (VendorProxy r in stored.Where(r => !child.Items.Concat(child.removed).Any(i => VendorProxy.Of(i).Origin == r)))
            {
                object copy = VendorProxy.Copy(r.Object, memo);
                child.Items.Add(copy);
                VendorProxy.Of(copy).Parent = child;
            }
            return child.Object;
        }

        /// <summary>The rule of the bill-to and ship-to flags: a detail that now holds a flag that another address of its
        /// customer holds gets the issue; saving with a response selected takes the flag from the others.</summary>
        static void MarkAddress(VendorProxy validated, bool saving)
        {
            List<VendorProxy> graph = validated.Graph();
            foreach (VendorProxy detail in graph.Where(d => d.Type != null && typeof(ICustomerAddressDetail).IsAssignableFrom(d.Type)).ToList())
                foreach (string flag in new[] { "ShipToFlag", "BillToFlag" })
                {
                    if (!Convert.ToBoolean(detail.GetValue(flag)) || (detail.Origin != null && Convert.ToBoolean(detail.Origin.GetValue(flag)))) continue;
                    VendorProxy address = AddressOf(detail, graph);
                    if (address == null) continue;
                    string mcid = VendorProxy.Text(address.GetValue("MasterCustomerId")), sub = VendorProxy.Text(address.GetValue("SubCustomerId"));
                    List<VendorProxy> holders = VendorStore.Get("CustomerAddresses").Select(VendorProxy.Of)
                        .Where(a => mcid.Length > 0 && VendorProxy.Text(a.GetValue("MasterCustomerId")) == mcid && VendorProxy.Text(a.GetValue("SubCustomerId")) == sub)
                        .SelectMany(a => VendorProxy.Of(((ICustomerAddress)a.Object).Details).Items.Select(VendorProxy.Of))
                        .Where(d => d != detail.Origin && Convert.ToBoolean(d.GetValue(flag))).ToList();
                    holders = holders.Concat(graph.Where(d => holders.Contains(d.Origin))).ToList();
                    if (holders.Count == 0) continue;
                    IIssue issue = detail.Issues.FirstOrDefault(i => i.Key == "MarkAddressAsBillToORShipToIssue");
                    if (issue == null)
                        detail.AddIssue("MarkAddressAsBillToORShipToIssue", "Another address of the customer is the " + (flag == "ShipToFlag" ? "ship-to" : "bill-to") + " address.",
                            IssueSeverityEnum.Error, "OKDotDot", "OverrideIssue", "YesToAll");
                    else if (issue.Responded && saving)
                        foreach (VendorProxy holder in holders) holder[flag] = false;
                }
        }

        /// <summary>The address of a detail: its own, the one in the graph or the store whose details hold it.</summary>
        static VendorProxy AddressOf(VendorProxy detail, List<VendorProxy> graph)
        {
            object o;
            if (detail.Bag.TryGetValue("Address", out o) && VendorProxy.Of(o) != null) return VendorProxy.Of(o);
            Func<VendorProxy, VendorProxy, bool> holds = (a, d) => a.Type != null && typeof(ICustomerAddress).IsAssignableFrom(a.Type)
                && a.Bag.TryGetValue("Details", out o) && VendorProxy.Of(o).Items.Contains(d.Object);
            return graph.FirstOrDefault(a => holds(a, detail))
                ?? VendorStore.Get("CustomerAddresses").Select(VendorProxy.Of).FirstOrDefault(a => detail.Origin != null && holds(a, detail.Origin));
        }

        /// <summary>Saved relationships to another customer get (or update) their reciprocal on it; removed ones lose it.</summary>
        static void Reciprocals(List<VendorProxy> saved, List<VendorProxy> removed)
        {
            List<object> rows = VendorStore.Get("CustomerRelationships");
            foreach (ICustomerRelationship r in saved.Concat(removed).Select(p => (ICustomerRelationship)p.Object).Where(r => r.RelatedMasterCustomerId != "" && r.ReciprocalCodeString != ""))
            {
                ICustomerRelationship back = rows.Cast<ICustomerRelationship>().FirstOrDefault(o => o.MasterCustomerId == r.RelatedMasterCustomerId
                    && o.RelatedMasterCustomerId == r.MasterCustomerId && o.RelationshipCodeString == r.ReciprocalCodeString);
                if (removed.Contains(VendorProxy.Of(r)))
                {
                    if (back != null) rows.Remove(back);
                    continue;
                }
                if (back == null)
                {
                    back = VendorProxy.New<ICustomerRelationship>();
                    back.MasterCustomerId = r.RelatedMasterCustomerId;
                    back.RelatedMasterCustomerId = r.MasterCustomerId;
                    back.RelationshipCodeString = r.ReciprocalCodeString;
                    back.ReciprocalCodeString = r.RelationshipCodeString;
                    back.CustomerRelationshipId = VendorStore.NextId("CustomerRelationshipId");
                    back = (ICustomerRelationship)VendorStore.Put("CustomerRelationships", back);
                }
                back.RelationshipTypeString = r.RelationshipTypeString;
                back.BeginDate = r.BeginDate;
                back.EndDate = r.EndDate;
                back.ActiveFlag = r.ActiveFlag;
            }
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
            VendorProxy list = contact.Parent;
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
            list.Dirty = true;
            for (int k = 0; k < order.Count; k++) ((ICustomerCommunicationEmergencyContact)order[k]).Priority = k + 1;
            return null;
        }
    }
}
