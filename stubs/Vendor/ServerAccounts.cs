// Stand-in for the vendor association-management API: the server side of saving customers ("Customers") and the
// web accounts they name. A new customer gets the next master customer id (sub id 0) and, when it has none, a label
// name; a saved customer's communications are filed under its ids in "CustomerCommunications" (a new customer's
// relationships in "CustomerRelationships"), its primary e-mail becomes its PrimaryEmailAddress and "last;first" its
// SEARCH_NAME column; a new customer with a web user id and password gets that account in the sign-in service, linked
// to "master|sub". A new customer whose e-mail another customer has, or whose web user id the sign-in service already
// holds, is refused with a validation issue.
using System;
using System.Collections.Generic;
using System.Linq;
using EVROLIN.Data.SSOLoginWS;
using TIMSS.API.CustomerInfo;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void Accounts()
        {
            Func<VendorProxy, object[], object> save = VendorProxy.Handlers["Save"];
            // A communication's customer is the stored customer with its ids.
            Computed("CustomerInfo", p => VendorStore.Get("Customers").Cast<ICustomer>().FirstOrDefault(c => c.MasterCustomerId == VendorProxy.Text(p.GetValue("MasterCustomerId"))
                && c.SubCustomerId == Convert.ToInt32(p.GetValue("SubCustomerId"))), typeof(ICustomerCommunication));
            VendorProxy.Handlers["Save"] = (p, a) =>
            {
                if (!string.Equals(p.Name, "Customers", StringComparison.OrdinalIgnoreCase)) return save(p, a);
                List<ICustomer> fresh = p.Items.Cast<ICustomer>().Where(c => string.IsNullOrEmpty(c.MasterCustomerId)).ToList();
                fresh.ForEach(Check);
                if (!p.Valid(true)) return false;
                foreach (ICustomer c in p.Items.Cast<ICustomer>()) File(c, fresh.Contains(c));
                return save(p, a);
            };
        }

        static string Email(ICustomer c) => c.Communications.Cast<ICustomerCommunication>()
            .Where(m => m.CommTypeCodeString == "EMAIL" && m.ActiveFlag).OrderByDescending(m => m.PrimaryFlag)
            .Select(m => m.FormattedPhoneAddress).FirstOrDefault() ?? c.PrimaryEmailAddress;

        static void Check(ICustomer c)
        {
            string email = Email(c);
            VendorProxy row = VendorProxy.Of(c);
            if (!string.IsNullOrEmpty(email) && VendorStore.Get("Customers").Cast<ICustomer>().Any(o => string.Equals(o.PrimaryEmailAddress, email, StringComparison.OrdinalIgnoreCase)))
                row.AddIssue("DuplicateCustomerMatchesFoundIssue", "A customer with the e-mail " + email + " already exists.");
            if (!string.IsNullOrEmpty(c.WebUserID) && new service().SSOCustomerGetByUsername(null, null, c.WebUserID).UserExists)
                row.AddIssue("SSOValidationIssue", "The user name " + c.WebUserID + " is associated with another customer.");
        }

        static void File(ICustomer c, bool isNew)
        {
            if (isNew)
            {
                foreach (ICustomer o in VendorStore.Get("Customers").Cast<ICustomer>()) VendorStore.SeeId("MasterCustomerId", o.MasterCustomerId);
                c.MasterCustomerId = VendorStore.NextId("MasterCustomerId").ToString("D9");
                if (string.IsNullOrEmpty(c.LabelName)) c.LabelName = (c.FirstName + " " + c.LastName).Trim();
            }
            string email = Email(c);
            if (string.IsNullOrEmpty(c.PrimaryEmailAddress)) c.PrimaryEmailAddress = email;
            VendorProxy.Of(c).Bag["SearchName"] = c.LastName + ";" + c.FirstName;
            foreach (ICustomerCommunication m in c.Communications.Cast<ICustomerCommunication>())
            {
                m.MasterCustomerId = c.MasterCustomerId;
                m.SubCustomerId = c.SubCustomerId;
                VendorStore.Put("CustomerCommunications", m);
            }
            if (isNew)
                foreach (ICustomerRelationship r in c.Relationships)
                {
                    r.MasterCustomerId = c.MasterCustomerId;
                    r.SubCustomerId = c.SubCustomerId;
                    VendorStore.Put("CustomerRelationships", r);
                }
            if (isNew && !string.IsNullOrEmpty(c.WebUserID) && !string.IsNullOrEmpty(c.WebPassword))
            {
                var sso = new service();
                if (sso.SSOCustomerRegister(null, null, c.WebUserID, c.WebPassword, email, c.FirstName, c.LastName).Result
                    && sso.TIMSSCustomerIdentifierSet(null, null, c.WebUserID, c.MasterCustomerId + "|" + c.SubCustomerId).Result)
                    c.SSOWebUserID = c.WebUserID;
            }
        }
    }
}
