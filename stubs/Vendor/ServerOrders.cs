// Stand-in for the vendor association-management API: the server operations on orders. Creating an order
// (IOrderMasters.CreateNewOrder or AddNew) and its lines (AddProduct, AddSubProduct, Details.AddNew and a ProductId),
// each line taking the product's data and the rate of the customer's best rate structure from the stored
// "ProductRateCodes"; prices, discounts and totals computed from the lines when read; coupons ("Coupons" rows) and
// market codes (application codes of type MARKET) accepted only when stored; shipping from "ShippingRates" rows
// (ShipViaCode, Amount per unit) and tax from "TaxRates" rows (CountryCode, Rate in percent) of the ship-to country;
// saving an order (the next order number, of ten digits; the current e-commerce batch when it has none; its download
// rights into "OrderDetailECDInfoList"); download files of a line (AddDCDFiles); the e-commerce batch
// (SetCurrentECommerceBatch opens it and makes it current). Computed from the stored data: an order's bill-to address
// (its bill-to customer's), ship-to address and detail (its ship-to customer's); a line's product description (its
// product's long name, else short name) and ship-to customer's last-first name; the order balance view
// "OrderBalanceViewList" (the stored orders' lines with a balance left, their total less what was paid).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TIMSS.API.Core;
using TIMSS.API.CustomerInfo;
using TIMSS.API.OrderInfo;
using TIMSS.API.ProductInfo;
using TIMSS.Enumerations;

namespace VendorStandIn
{
    static partial class Server
    {
        static partial void Orders()
        {
            On("AddNew", (p, a) => NewMaster(p), typeof(IOrderMasters));
            On("AddNew", (p, a) => NewLine(p), typeof(IOrderDetails));
            On("CreateNewOrder", (p, a) =>
            {
                IOrderMaster m = NewMaster(p);
                m.BillMasterCustomerId = m.ShipMasterCustomerId = (string)a[0];
                m.BillSubCustomerId = m.ShipSubCustomerId = (int)a[1];
                return m;
            }, typeof(IOrderMasters));
            On("get_GetMostRecentItemIndex", (p, a) => p.Items.Count - 1, typeof(IOrderDetails));
            On("Save", (p, a) => p.Valid(true) && SaveOrders(p) && p.Save(), typeof(IOrderMasters));

            On("AddProduct", (p, a) => AddLine(p, (long)a[0], 0), typeof(IOrderMaster));
            On("AddSubProduct", (p, a) => AddLine(p, (long)a[0], (int)a[1]), typeof(IOrderMaster));
            On("RemoveDirtyOrderLines", (p, a) => DetailsOf(p).Items.RemoveAll(d => Dirty(d)), typeof(IOrderMaster));
            On("SetShoppingCartShippingLocation", (p, a) => { p["ShippingPostalCode"] = a[0]; return p["ShippingCountryCode"] = a[1]; }, typeof(IOrderMaster));
            On("set_MarketCode", (p, a) => Accept(p, "MarketCode", (string)a[0], Codes("MARKET")), typeof(IOrderMaster), typeof(IOrderDetail));
            On("set_CouponCode", (p, a) => Accept(p, "CouponCode", (string)a[0], Coupons().Select(c => c.CouponCode)), typeof(IOrderMaster), typeof(IOrderDetail));

            // The bill-to customer is the ship-to customer unless another is set.
            Computed("BillMasterCustomerId", p => p.GetValue("ShipMasterCustomerId"), typeof(IOrderMaster));
            Computed("BillSubCustomerId", p => p.GetValue("ShipSubCustomerId"), typeof(IOrderMaster));
            Computed("TotalProductAmount", p => Lines(p).Sum(d => Price(d) * d.OrderQuantity), typeof(IOrderMaster));
            Computed("TotalDiscountAmount", p => Lines(p).Sum(d => Discount(d) * d.OrderQuantity), typeof(IOrderMaster));
            Computed("TotalUnitPrice", p => Lines(p).Sum(d => Price(d)), typeof(IOrderMaster));
            Computed("TotalShippingAmount", p => Shipping(p), typeof(IOrderMaster));
            Computed("TotalTaxAmount", p => Tax(p), typeof(IOrderMaster));
            Computed("TotalOrderAmount", p => Lines(p).Sum(d => Total(d)) + Shipping(p) + Tax(p), typeof(IOrderMaster));
            Computed("TotalOrderPaid", p => Paid(p), typeof(IOrderMaster));
            Computed("TotalOrderPaidInclDeferred", p => Paid(p), typeof(IOrderMaster));
            Computed("OrderBalance", p => Balance(p), typeof(IOrderMaster));
            Computed("TotalWebBillMeNowOrderAmount", p => Math.Max(0, Balance(p) - Lines(p).Where(d => d.IsBillMe).Sum(d => Total(d))), typeof(IOrderMaster));
            Computed("IsDirtyLineExists", p => DetailsOf(p).Items.Any(Dirty), typeof(IOrderMaster));
            Computed("BillAddressInfo", p => FlaggedAddress(((IOrderMaster)p.Object).BillMasterCustomerId, ((IOrderMaster)p.Object).BillSubCustomerId, "BillToFlag"), typeof(IOrderMaster));
            Computed("ShipAddressInfo", p => FlaggedAddress(((IOrderMaster)p.Object).ShipMasterCustomerId, ((IOrderMaster)p.Object).ShipSubCustomerId, "ShipToFlag"), typeof(IOrderMaster));
            Computed("ShipAddressDetailInfo", p => ShipDetail((IOrderMaster)p.Object), typeof(IOrderMaster));
            VendorStore.Views["OrderBalanceViewList"] = () => VendorStore.Get("OrderMasters").Cast<IOrderMaster>()
                .SelectMany(m => Lines(VendorProxy.Of(m)).Select(d => BalanceRow(m, d))).Where(r => r.ActualBalanceAmount > 0);

            On("set_ProductId", (p, a) => SetProduct(p, Convert.ToInt64(a[0])), typeof(IOrderDetail));
            foreach (string price in new[] { "UnitAmount", "ActualUnitPrice", "BaseUnitPrice", "DisplayUnitPrice" })
                Computed(price, p => Price((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("ActualUnitDiscount", p => Discount((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("ActualTotalAmount", p => Total((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("BaseTotalAmount", p => Total((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("BaseExtendedAmount", p => Price((IOrderDetail)p.Object) * ((IOrderDetail)p.Object).OrderQuantity, typeof(IOrderDetail));
            Computed("IsLineDirty", p => Dirty(p.Object), typeof(IOrderDetail));
            Computed("IsLineValid", p => !Dirty(p.Object) && p.Issues.All(i => i.Severity != IssueSeverityEnum.Error), typeof(IOrderDetail));
            Computed("RateCodeItem", p => RateCode((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("Coupon", p => Coupon((IOrderDetail)p.Object), typeof(IOrderDetail));
            Computed("ProductDescription", p => Stored("Products", "ProductId", ((IOrderDetail)p.Object).ProductId).Select(r => (IProduct)r.Object)
                .Select(x => string.IsNullOrEmpty(x.LongName) ? x.ShortName : x.LongName).FirstOrDefault(), typeof(IOrderDetail));
            Computed("ShipCustomerLastFirstName", p =>
            {
                IOrderDetail d = (IOrderDetail)p.Object;
                return VendorStore.Get("Customers").Cast<ICustomer>().Where(c => c.MasterCustomerId == d.ShipMasterCustomerId && c.SubCustomerId == d.ShipSubCustomerId)
                    .Select(c => c.LastFirstName).FirstOrDefault();
            }, typeof(IOrderDetail));
            On("AddDCDFiles", (p, a) => AddFiles((IOrderDetail)p.Object, (long[])a[0]), typeof(IOrderDetail));

            On("SetCurrentECommerceBatch", (p, a) => CurrentBatch(p), typeof(TIMSS.API.ApplicationInfo.IApplicationOrganizationUnit));
        }

        // ---- registration: a handler serves the proxies of the given interfaces; other calls go to the handler
        // registered before under that name, else to the engine's own behaviour.
        static void On(string name, Func<VendorProxy, object[], object> handler, params Type[] types)
        {
            Func<VendorProxy, object[], object> before;
            VendorProxy.Handlers.TryGetValue(name, out before);
            Func<VendorProxy, object[], object> otherwise = before ?? Plain(name);
            VendorProxy.Handlers[name] = (p, a) => types.Any(t => p.Type != null && t.IsAssignableFrom(p.Type)) ? handler(p, a) : otherwise(p, a);
        }

        /// <summary>A property computed when read, unless a value was set for it.</summary>
        static void Computed(string property, Func<VendorProxy, object> compute, params Type[] types)
        {
            On("get_" + property, (p, a) =>
            {
                object v;
                return p.Bag.TryGetValue(property, out v) ? v : compute(p);
            }, types);
        }

        static Func<VendorProxy, object[], object> Plain(string name)
        {
            if (name == "AddNew") return (p, a) => p.AddNew();
            if (name == "Save") return (p, a) => p.Valid(true) && p.Save();
            string property = name.Substring(name.IndexOf('_') + 1);
            if (name.StartsWith("set_", StringComparison.Ordinal))
                return (p, a) =>
                {
                    ICode code = a[a.Length - 1] as ICode;
                    if (code == null) return p[property] = a[a.Length - 1];
                    p.Bag.Remove(property);
                    return p[property + "String"] = code.Code;
                };
            if (!name.StartsWith("get_", StringComparison.Ordinal)) return (p, a) => null;
            return (p, a) =>
            {
                object v;
                if (p.Bag.TryGetValue(property, out v) || p.Type == null) return v ?? p.GetValue(property);
                PropertyInfo pi = new[] { p.Type }.Concat(p.Type.GetInterfaces()).Select(t => t.GetProperty(property)).FirstOrDefault(x => x != null);
                if (pi != null && pi.PropertyType == typeof(ICode)) return new CodeValue(p, property);
                if (pi == null || !pi.PropertyType.IsInterface || pi.PropertyType.Namespace.StartsWith("System", StringComparison.Ordinal)) return p.GetValue(property);
                return p.Bag[property] = VendorProxy.New(pi.PropertyType);
            };
        }

        static VendorProxy DetailsOf(VendorProxy master)
        {
            return VendorProxy.Of(((IOrderMaster)master.Object).Details);
        }

        static IEnumerable<VendorProxy> Stored(string collection, string property, object value)
        {
            return VendorStore.Get(collection).Select(VendorProxy.Of).Where(r => r != null && VendorProxy.Matches(r.Object, new Condition(property, QueryOperatorEnum.Equals, VendorProxy.Text(value))));
        }

        static object Accept(VendorProxy p, string property, string value, IEnumerable<string> known)
        {
            if (string.IsNullOrEmpty(value) || known.Any(k => string.Equals(k, value, StringComparison.OrdinalIgnoreCase))) p[property] = value;
            return null;
        }

        static IEnumerable<string> Codes(string type)
        {
            return VendorStore.Get("ApplicationCodes").Select(VendorProxy.Of).Where(r => string.Equals(VendorProxy.Text(r.GetValue("Type")), type, StringComparison.OrdinalIgnoreCase)).Select(r => VendorProxy.Text(r.GetValue("Code")));
        }

        // ---- orders and lines
        static IOrderMaster NewMaster(VendorProxy masters)
        {
            IOrderMaster m = (IOrderMaster)masters.AddNew();
            VendorProxy details = new VendorProxy(typeof(IOrderDetails));
            details.Bag["OrderMaster"] = m;
            VendorProxy.Of(m).Bag["Details"] = details.Object;
            m.OrderDate = DateTime.Today;
            m.CurrencyCodeString = "USD";
            return m;
        }

        static IOrderDetail NewLine(VendorProxy details)
        {
            IOrderDetail d = (IOrderDetail)details.AddNew();
            object master;
            details.Bag.TryGetValue("OrderMaster", out master);
            d.OrderLineNumber = d.RelatedLineNumber = details.Items.Cast<IOrderDetail>().Max(x => x.OrderLineNumber) + 1;
            d.OrderQuantity = 1;
            d.LineStatusCodeString = "A";
            VendorProxy.Of(d).Bag["OrderMaster"] = master;
            IOrderMaster m = master as IOrderMaster;
            if (m != null)
            {
                d.OrderNumber = m.OrderNumber;
                d.ShipMasterCustomerId = m.ShipMasterCustomerId;
                d.ShipSubCustomerId = m.ShipSubCustomerId;
            }
            return d;
        }

        static object AddLine(VendorProxy master, long productId, int relatedLineNumber)
        {
            IOrderDetail d = NewLine(DetailsOf(master));
            d.ProductId = productId;
            if (relatedLineNumber > 0) d.RelatedLineNumber = relatedLineNumber;
            if (!VendorProxy.Of(d).Bag.ContainsKey("Product") || RateCode(d) == null)
            {
                VendorProxy.Of(d).Bag["_dirty"] = true;
                VendorProxy.Of(d).AddIssue("ProductNotAvailable", "Product " + productId + " cannot be ordered on the web.");
            }
            return null;
        }

        static bool Dirty(object line)
        {
            object v;
            return VendorProxy.Of(line).Bag.TryGetValue("_dirty", out v) && (bool)v;
        }

        static IOrderMaster MasterOf(IOrderDetail d)
        {
            object m;
            VendorProxy.Of(d).Bag.TryGetValue("OrderMaster", out m);
            return m as IOrderMaster;
        }

        static IEnumerable<IOrderDetail> Lines(VendorProxy master)
        {
            return DetailsOf(master).Items.Where(d => !Dirty(d)).Cast<IOrderDetail>();
        }

        /// <summary>A line's product: its data and, unless set, the rate of its customer's best rate structure.</summary>
        static object SetProduct(VendorProxy line, long productId)
        {
            line.Bag["ProductId"] = productId;
            VendorProxy product = Stored("Products", "ProductId", productId).FirstOrDefault();
            if (product == null) return null;
            IOrderDetail d = (IOrderDetail)line.Object;
            IProduct p = (IProduct)product.Object;
            line.Bag["Product"] = p;
            d.ProductCode = p.ProductCode;
            d.ParentProduct = p.ParentProduct;
            d.Description = string.IsNullOrEmpty(p.ShortName) ? p.LongName : p.ShortName;
            d.Subsystem = p.SubsystemString;
            d.ProductTypeCodeString = p.ProductTypeCodeString;
            IProductRateCode rate = RateCode(d);
            if (rate != null && string.IsNullOrEmpty(d.RateStructureString))
            {
                d.RateStructureString = rate.RateStructureString;
                d.RateCodeString = rate.RateCodeString;
            }
            ICustomerAddress address = FlaggedAddress(d.ShipMasterCustomerId, d.ShipSubCustomerId, "ShipToFlag");
            if (address != null) line.Bag["ShipAddress"] = address;
            return null;
        }

        /// <summary>The product's rate code for the line: its rate structure (or the customer's best one that the product
        /// has), its rate code (or the structure's default one).</summary>
        static IProductRateCode RateCode(IOrderDetail d)
        {
            List<IProductRateCode> rates = Stored("ProductRateCodes", "ProductId", d.ProductId).Select(r => (IProductRateCode)r.Object).ToList();
            string structure = d.RateStructureString;
            if (string.IsNullOrEmpty(structure))
            {
                IOrderMaster m = MasterOf(d);
                string customer = !string.IsNullOrEmpty(d.ShipMasterCustomerId) ? d.ShipMasterCustomerId : m == null ? null : m.BillMasterCustomerId;
                int sub = !string.IsNullOrEmpty(d.ShipMasterCustomerId) ? d.ShipSubCustomerId : m == null ? 0 : m.BillSubCustomerId;
                structure = new TIMSS.API.Base.OrderInfo.OrderDefaultStructure().GetRateStructuresForCustomer(null, null, customer ?? "", sub, customer ?? "", sub)
                    .Cast<string>().FirstOrDefault(s => rates.Any(r => r.RateStructureString == s));
            }
            return rates.Where(r => r.RateStructureString == structure && (string.IsNullOrEmpty(d.RateCodeString) || r.RateCodeString == d.RateCodeString))
                .OrderByDescending(r => r.DefaultRateFlag).FirstOrDefault();
        }

        /// <summary>The unit price: a price set on the line, else the active price of its rate code in the order's currency.</summary>
        static decimal Price(IOrderDetail d)
        {
            object set;
            if (VendorProxy.Of(d).Bag.TryGetValue("BaseUnitPrice", out set)) return Convert.ToDecimal(set);
            IProductRateCode rate = RateCode(d);
            if (rate == null) return 0;
            IOrderMaster m = MasterOf(d);
            string currency = m == null || string.IsNullOrEmpty(m.CurrencyCodeString) ? "USD" : m.CurrencyCodeString;
            IProductPricing pricing = rate.PricingList.Cast<IProductPricing>().FirstOrDefault(x => x.IsActive && x.CurrencyCode.Code == currency);
            return pricing == null ? 0 : pricing.Price;
        }

        static IEnumerable<IOrderCoupon> Coupons()
        {
            return VendorStore.Get("Coupons").Cast<IOrderCoupon>();
        }

        static IOrderCoupon StoredCoupon(IOrderDetail d)
        {
            return string.IsNullOrEmpty(d.CouponCode) ? null : Coupons().FirstOrDefault(c => string.Equals(c.CouponCode, d.CouponCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The discount per unit: the coupon's amount, at most the unit price.</summary>
        static decimal Discount(IOrderDetail d)
        {
            IOrderCoupon c = StoredCoupon(d);
            return c == null ? 0 : Math.Min(c.CouponAmount, Price(d));
        }

        static decimal Total(IOrderDetail d)
        {
            return (Price(d) - Discount(d)) * d.OrderQuantity;
        }

        /// <summary>The coupon applied to the line, with the amount it takes off the line; null without one.</summary>
        static object Coupon(IOrderDetail d)
        {
            IOrderCoupon c = StoredCoupon(d);
            if (c == null) return null;
            IOrderCoupon applied = VendorProxy.New<IOrderCoupon>();
            applied.CouponCode = c.CouponCode;
            applied.Description = c.Description;
            applied.CouponAmount = Discount(d) * d.OrderQuantity;
            return applied;
        }

        static decimal Shipping(VendorProxy master)
        {
            return Lines(master).Where(d => !string.IsNullOrEmpty(d.ShipViaCodeString))
                .Sum(d => Stored("ShippingRates", "ShipViaCode", d.ShipViaCodeString).Select(r => Convert.ToDecimal(r.GetValue("Amount"))).FirstOrDefault() * d.OrderQuantity);
        }

        /// <summary>The tax of the ship-to country (the shopping-cart shipping location, else the ship-to customer's address).</summary>
        static decimal Tax(VendorProxy master)
        {
            IOrderMaster m = (IOrderMaster)master.Object;
            string country = VendorProxy.Text(master.GetValue("ShippingCountryCode"));
            if (country.Length == 0)
            {
                ICustomerAddress address = FlaggedAddress(m.ShipMasterCustomerId, m.ShipSubCustomerId, "ShipToFlag");
                country = address == null ? "" : address.CountryCodeString;
            }
            decimal rate = Stored("TaxRates", "CountryCode", country).Select(r => Convert.ToDecimal(r.GetValue("Rate"))).FirstOrDefault();
            return Math.Round(Lines(master).Sum(d => Total(d)) * rate / 100, 2);
        }

        static decimal Paid(VendorProxy master)
        {
            return ((IOrderMaster)master.Object).Transactions.Cast<IOrderTransaction>().Sum(t => -t.PaymentAmount);
        }

        static decimal Balance(VendorProxy master)
        {
            return ((IOrderMaster)master.Object).TotalOrderAmount - Paid(master);
        }

        /// <summary>A customer's address with a detail of that flag (ShipToFlag, BillToFlag) among the stored "CustomerAddresses"
        /// (else the first one).</summary>
        static ICustomerAddress FlaggedAddress(string masterCustomerId, int subCustomerId, string flag)
        {
            if (string.IsNullOrEmpty(masterCustomerId)) return null;
            List<ICustomerAddress> addresses = Stored("CustomerAddresses", "MasterCustomerId", masterCustomerId).Select(r => (ICustomerAddress)r.Object).Where(a => a.SubCustomerId == subCustomerId).ToList();
            return addresses.FirstOrDefault(a => VendorProxy.Of(a.Details).Items.Any(x => Convert.ToBoolean(VendorProxy.Of(x).GetValue(flag)))) ?? addresses.FirstOrDefault();
        }

        /// <summary>The ship-to detail of the order's ship-to address (else its first detail).</summary>
        static ICustomerAddressDetail ShipDetail(IOrderMaster m)
        {
            ICustomerAddress address = FlaggedAddress(m.ShipMasterCustomerId, m.ShipSubCustomerId, "ShipToFlag");
            return address == null ? null : address.Details.Cast<ICustomerAddressDetail>().OrderByDescending(d => d.ShipToFlag).FirstOrDefault();
        }

        /// <summary>A row of the order balance view: the line, its customer and status, its total less what was paid on it.</summary>
        static IOrderBalanceView BalanceRow(IOrderMaster m, IOrderDetail d)
        {
            IOrderBalanceView row = VendorProxy.New<IOrderBalanceView>();
            row.OrderNumber = m.OrderNumber; row.OrderLineNumber = d.OrderLineNumber; row.OrderDate = m.OrderDate; row.CurrencyCodeString = m.CurrencyCodeString;
            row.ShipMasterCustomerId = d.ShipMasterCustomerId; row.ShipSubCustomerId = d.ShipSubCustomerId; row.LineStatusCode = d.LineStatusCodeString;
            row.ProductId = d.ProductId; row.ProductCode = d.ProductCode; row.ParentProduct = d.ParentProduct; row.Subsystem = d.Subsystem;
            row.Description = d.Description; row.OrderQuantity = d.OrderQuantity;
            row.ActualBalanceAmount = d.ActualTotalAmount + m.Transactions.Cast<IOrderTransaction>().Where(t => t.OrderLineNumber == d.OrderLineNumber).Sum(t => t.PaymentAmount);
            return row;
        }

        /// <summary>Saving orders: each new order gets the next order number, an order without a batch the current e-commerce
        /// batch (none when no batch is current), its lines the number and date, and their download rights go to the stored
        /// "OrderDetailECDInfoList" with the bill-to customer.</summary>
        static bool SaveOrders(VendorProxy masters)
        {
            foreach (IOrderMaster m in masters.Items)
            {
                if (string.IsNullOrEmpty(m.OrderNumber)) m.OrderNumber = VendorStore.NextId("OrderNumber").ToString("D10");
                else VendorStore.SeeId("OrderNumber", m.OrderNumber);
                if (string.IsNullOrEmpty(m.Batch))
                    m.Batch = VendorStore.Get("FinancialBatches").Select(VendorProxy.Of).Where(b => Equals(b.GetValue("Current"), true)).Select(b => VendorProxy.Text(b.GetValue("BatchId"))).FirstOrDefault();
                m.BillMasterCustomerId = m.BillMasterCustomerId;
                m.BillSubCustomerId = m.BillSubCustomerId;
                foreach (IOrderDetail d in m.Details)
                {
                    d.OrderNumber = m.OrderNumber;
                    d.OrderDate = m.OrderDate;
                    foreach (IOrderDetailECDInfo ecd in d.DCDInfoList)
                    {
                        ecd.OrderNumber = m.OrderNumber;
                        ecd.OrderLineNumber = d.OrderLineNumber;
                        VendorProxy.Of(ecd)["BillMasterCustomerId"] = m.BillMasterCustomerId;
                        VendorProxy.Of(ecd)["BillSubCustomerId"] = m.BillSubCustomerId;
                        VendorStore.Put("OrderDetailECDInfoList", ecd);
                    }
                }
            }
            return true;
        }

        /// <summary>Download rights of a line for the product's files with those ids: the purchased downloads are the
        /// file's DownloadsAllowed, available until its ValidTo.</summary>
        static object AddFiles(IOrderDetail d, long[] fileIds)
        {
            foreach (long id in fileIds)
            {
                IDCDFileDetail file = d.Product.DCDFiles.Cast<IDCDFileDetail>().FirstOrDefault(f => f.FileId == id);
                IOrderDetailECDInfo ecd = (IOrderDetailECDInfo)VendorProxy.Of(d.DCDInfoList).AddNew();
                ecd.FileId = id;
                ecd.OrderNumber = d.OrderNumber;
                ecd.OrderLineNumber = d.OrderLineNumber;
                ecd.StatusString = "AVAILABLE";
                VendorProxy.Of(ecd).Bag["OrderDetail"] = d;
                if (file != null)
                {
                    ecd.FileName = file.FileName;
                    ecd.NumberOfDownloadsPurchased = file.DownloadsAllowed;
                    ecd.DownloadUntilDate = file.ValidTo;
                    VendorProxy.Of(ecd.DCDFileDetails).Items.Add(file);
                }
                ((TIMSS.API.DigitalContentDeliveryInfo.IDigitalContentDeliverySendLog)VendorProxy.Of(d.DCDFileDownLoadInfoList).AddNew()).FileId = id;
            }
            return null;
        }

        /// <summary>The organization unit's current e-commerce batch: its stored "FinancialBatches" row, opened when missing, made
        /// the current one (orders saved from now on carry it).</summary>
        static object CurrentBatch(VendorProxy unit)
        {
            string org = VendorProxy.Text(unit.GetValue("OrganizationId")), orgUnit = VendorProxy.Text(unit.GetValue("OrganizationUnitId"));
            VendorProxy batch = VendorStore.Get("FinancialBatches").Select(VendorProxy.Of)
                .FirstOrDefault(b => VendorProxy.Text(b.GetValue("OrganizationId")) == org && VendorProxy.Text(b.GetValue("OrganizationUnitId")) == orgUnit);
            if (batch == null)
            {
                batch = new VendorProxy(typeof(TIMSS.IFinancialBatch));
                batch["OrganizationId"] = org;
                batch["OrganizationUnitId"] = orgUnit;
                batch["BatchId"] = VendorStore.NextId("BatchId").ToString();
                VendorStore.Put("FinancialBatches", batch.Object);
            }
            foreach (VendorProxy b in VendorStore.Get("FinancialBatches").Select(VendorProxy.Of)) b.Bag["Current"] = b == batch;
            VendorProxy batches = new VendorProxy(typeof(TIMSS.API.AccountingInfo.IARBatches));
            batches.Items.Add(batch.Object);
            return batches.Object;
        }
    }
}
