/*
 * Turns web shopping-cart items into lines on an order, either an order loaded by number or a new
 * web order. AddProductsToOrder walks the cart once and resolves or creates the order master. It
 * adds each item as a parent line or as a sub-product under an existing line, and attaches badge
 * records. Lines that became dirty are removed after their validation issues are copied onto the
 * master. Each newly added valid line then gets its ship-to, quantity, rate, price, donation
 * flags, event DCD files and ship-via code.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Shopping.Data;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CachedApplicationData;
using System.Linq;
using TIMSS.API.OrderInfo;
using TIMSS.API.Base.OrderInfo;
using TIMSS.API.Core.Validation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WebShoppingCartItem = App.BO.WebShoppingCartItem;

namespace EVROLIN.Data
{
		public partial class AppProvider
		{

			#region "Order Processing"          

			/// <summary>
			/// Items with ProductId of zero or less are skipped. The master local persists across
			/// iterations, so a master created for the first item is reused for later ones.
			/// Line-level settings are applied only when the current item adds a new line; an item
			/// whose product is already on the order leaves that line's quantity and rate
			/// unchanged.
			/// </summary>
			public static void AddProductsToOrder(IOrderMasters masters, List<WebShoppingCartItem> products, string orderNumber, string masterCustomerID, int subMasterCustomerId, string segmentQualifier1, string segmentQualifier2, string shipPostalCode, string shipCountry)
			{
				// Stays null until the first item with a positive ProductId resolves or creates a
				// master.
				IOrderMaster master = null;
				IOrderDetail detail = null;

				if (products != null && products.Count > 0)
				{
						foreach (WebShoppingCartItem item in products)
						{
							if (item.ProductId > 0)
							{
								int detailsCount;
								// The load-or-create path runs only while the collection has no
								// master; once it holds one, every later item is added to
								// masters[0].
								if (masters == null || masters.Count == 0)
								{
										if (!string.IsNullOrEmpty(orderNumber))
										{
											// With an order number the existing order is loaded;
											// with none, masters stays empty and a new master is
											// created below.
											masters.Fill(orderNumber);
										}

										// Only a single loaded master is reused; otherwise a new
										// one is added, but only if this call has not already
										// produced one.
										if (masters.Count == 1)
										{
											master = masters[0];
										}
										else if (master == null)
										{
											master = masters.AddNew();

											master.OrderMethodCodeString = "WEB";
											// The cart shipping location is set only in preview
											// mode and only when both postal code and country are
											// present.
											if (masters.CreateOrderInPreviewMode && !string.IsNullOrEmpty(shipCountry) && !string.IsNullOrEmpty(shipPostalCode))
											{
												master.SetShoppingCartShippingLocation(shipPostalCode, shipCountry);
											}
											if (!string.IsNullOrWhiteSpace(masterCustomerID))
											{
												int scid;
												// Ship-to comes from the segment qualifiers when the
												// second one parses as an int (for example "0" gives
												// sub customer 0); a non-numeric qualifier falls
												// back to the cart item's own customer.
												if ((!string.IsNullOrEmpty(segmentQualifier1)) && (!string.IsNullOrEmpty(segmentQualifier2)) && int.TryParse(segmentQualifier2, out scid))
												{
														master.ShipMasterCustomerId = segmentQualifier1;
														master.ShipSubCustomerId = scid;
												}
												else
												{
														master.ShipMasterCustomerId = item.MasterCustomerId;
														master.ShipSubCustomerId = item.SubCustomerId;
												}

												// Validation runs here so ValidationIssues reflects
												// the ship-to just chosen; the next check uses it to
												// fall back to the item's customer.
												masters.IsValid();

												//anonymous buyer with sub customer
												if (master.ValidationIssues.Count > 0 && (item.MasterCustomerId != master.ShipMasterCustomerId || item.SubCustomerId != master.ShipSubCustomerId))
												{
														master.ShipMasterCustomerId = item.MasterCustomerId;
														master.ShipSubCustomerId = item.SubCustomerId;
												}
												// The bill-to customer is overridden only from the
												// segment qualifiers; otherwise it keeps whatever
												// the new master defaults to.
												if ((!string.IsNullOrEmpty(segmentQualifier1)) && (!string.IsNullOrEmpty(segmentQualifier2)) && int.TryParse(segmentQualifier2, out scid))
												{
														master.BillMasterCustomerId = segmentQualifier1;
														master.BillSubCustomerId = scid;
												}
											}

											// The preferred currency is compared and stored
											// upper-cased (for example "usd" becomes "USD"), and
											// is applied only if it appears in the master's
											// currency code list.
											if (!string.IsNullOrEmpty(item.PreferredCurrency) && master.CurrencyCodeString != item.PreferredCurrency.ToUpper())
											{
														if (master.CurrencyCode.List.Contains(item.PreferredCurrency.ToUpper()))
														{
															master.CurrencyCodeString = item.PreferredCurrency.ToUpper();
														}
											}
										}

										// Order calculations are deferred while lines are added
										// one by one.
										master.DeferOrderCalculations = true;
								}
								else
								{
										master = masters[0];
								}


								// Line count before this item is added; later steps compare
								// against it to tell whether a line was created and to index the
								// first new line.
								detailsCount = master.Details.Count;

								// An item pointing at another cart item (not itself) is treated as
								// a sub-product of that item's order line.
								if (item.RelatedWebShoppingCartItemId > 0 && item.RelatedWebShoppingCartItemId != item.WebShoppingCartItemId)
								{
										//Add sub product.
										IOrderDetail parentDetail = null;

										// For an existing order the parent is matched by product
										// id or ParentProduct; for a new order it is matched by
										// the cart item id stored on each line.
										if (!string.IsNullOrWhiteSpace(orderNumber))
										{
											parentDetail = (from IOrderDetail dtl in master.Details where (dtl.ProductId == item.RelatedWebShoppingCartItemId || dtl.ParentProduct == item.ParentProduct) select dtl).FirstOrDefault();
										}
										else
										{
											parentDetail = (from IOrderDetail dtl in master.Details where dtl.WebShoppingCartItemId == item.RelatedWebShoppingCartItemId select dtl).FirstOrDefault();
										}

										// If no parent line is found, the sub-product is not added
										// at all.
										if (parentDetail != null)
										{
											bool found = false;

											// A product already on the order is never added a
											// second time, whether as parent or sub-product.
											for (int i = 0; i < master.Details.Count; i++)
											{
														if (master.Details[i].ProductId == item.ProductId)
														{
															found = true;
															break;
														}
											}
											if (!found)
											{
														master.AddSubProduct(item.ProductId, parentDetail.OrderLineNumber);
														// The new sub-product line is located again by
														// product id so badges can be attached to it.
														IOrderDetail subDetail = (from IOrderDetail dtl in master.Details where dtl.ProductId == item.ProductId select dtl).FirstOrDefault();

														if (item.ShoppingCartBadges != null && item.ShoppingCartBadges.Count > 0)
														{
															for (int n = 0, loopTo = item.ShoppingCartBadges.Count - 1; n <= loopTo; n++)
															{
																// Only badges tagged with this cart item's id are
																// copied; a badge is added only while the line still
																// has free or paid badges remaining.
																if (item.WebShoppingCartItemId == item.ShoppingCartBadges[n].WebShoppingCartItemId)
																{
																	if (subDetail.TotalFreeBadgeRemaining + subDetail.TotalPaidBadgesRemaining > 0 && subDetail.Badges != null)
																	{
																			IOrderDetailBadge badge = subDetail.Badges.AddNew();
																			// Lines whose product type is BADGE get GUEST
																			// badges; all other product types get SELF badges.
																			badge.BadgeTypeCodeString = subDetail.ProductTypeCodeString != "BADGE" ? "SELF" : "GUEST";
																			badge.OrderLineNumber = subDetail.OrderLineNumber;
																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].CompanyName))
																			{
																				badge.CompanyName = Convert.ToString(item.ShoppingCartBadges[n].CompanyName);
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].FullName))
																			{
																				badge.FullName = item.ShoppingCartBadges[n].FullName;
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].FirstName))
																			{
																				badge.FirstName = item.ShoppingCartBadges[n].FirstName;
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].LastName))
																			{
																				badge.LastName = item.ShoppingCartBadges[n].LastName;
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].NickName))
																			{
																				badge.Nickname = item.ShoppingCartBadges[n].NickName;
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].City))
																			{
																				badge.City = item.ShoppingCartBadges[n].City;
																			}

																			if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].State))
																			{
																				badge.State = item.ShoppingCartBadges[n].State;
																			}
																	}
																}
															}
														}
											}
										}
								}
								else
								{
										//Add parent product.
										bool found = false;
										int j = 0;
										IOrderDetail detailObj = null;

										// j keeps the index of an existing line with the same
										// product so its badges can still be added.
										for (int i = 0; i < master.Details.Count; i++)
										{
											if (master.Details[i].ProductId == item.ProductId)
											{
														found = true;
														j = i;
														break;
											}
										}

										if (!found)
										{
											try
											{
														// A failure in AddProduct is only written to debug
														// output, and processing goes on; the count check
														// below then decides whether a line exists.
														master.AddProduct(item.ProductId);
											}
											catch (Exception ex)
											{
														System.Diagnostics.Debug.WriteLine("AddProductsToOrder:" + ex.Message);
											}

											// GetMostRecentItemIndex is used only when the detail
											// count grew, so a failed add leaves detailObj null
											// and no badges are attached.
											detailObj = master.Details.Count > detailsCount ? master.Details[master.Details.GetMostRecentItemIndex] : null;
										}
										else
										{
											detailObj = master.Details[j];
										}

										if (detailObj != null && item.ShoppingCartBadges != null && item.ShoppingCartBadges.Count > 0)
										{
											for (int n = 0, loopTo1 = item.ShoppingCartBadges.Count - 1; n <= loopTo1; n++)
											{
														if (item.WebShoppingCartItemId == item.ShoppingCartBadges[n].WebShoppingCartItemId)
														{
															if (detailObj.TotalFreeBadgeRemaining + detailObj.TotalPaidBadgesRemaining > 0 && detailObj.Badges != null)
															{
																	IOrderDetailBadge badge = detailObj.Badges.AddNew();

																	badge.BadgeTypeCodeString = detailObj.ProductTypeCodeString != "BADGE" ? "SELF" : "GUEST";

																	badge.OrderLineNumber = detailObj.OrderLineNumber;
																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].CompanyName))
																	{
																		badge.CompanyName = Convert.ToString(item.ShoppingCartBadges[n].CompanyName);
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].FullName))
																	{
																		badge.FullName = item.ShoppingCartBadges[n].FullName;
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].FirstName))
																	{
																		badge.FirstName = item.ShoppingCartBadges[n].FirstName;
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].LastName))
																	{
																		badge.LastName = item.ShoppingCartBadges[n].LastName;
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].NickName))
																	{
																		badge.Nickname = item.ShoppingCartBadges[n].NickName;
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].City))
																	{
																		badge.City = item.ShoppingCartBadges[n].City;
																	}

																	if (!string.IsNullOrEmpty(item.ShoppingCartBadges[n].State))
																	{
																		badge.State = item.ShoppingCartBadges[n].State;
																	}
															}
														}
											}
										}
								}

								// Issues are moved to the master before RemoveDirtyOrderLines,
								// because afterwards the dirty lines and their issues are gone.
								if (master.IsDirtyLineExists)
								{
										//Remove the Dirty lines, Transfer the issues for the lines
										transferValidationIssuesFromDeletingLinesToMaster(master);
										master.RemoveDirtyOrderLines();
								}

								// Example: with 3 lines before and 1 added, Details[3] is the new
								// line. If removing dirty lines brought the count back to 3 or
								// fewer, no line settings are applied.
								if (master.Details.Count > detailsCount )
								{
										detail = master.Details[detailsCount];
										if (detail.IsLineValid)
										{
											// The item's ship-to replaces the line's only when set
											// and different from it; the currency check is
											// repeated here for this case.
											if (!string.IsNullOrEmpty(item.ShipMasterCustomerId) && (item.ShipMasterCustomerId != detail.ShipMasterCustomerId || item.ShipSubCustomerId != detail.ShipSubCustomerId))
											{
														detail.ShipMasterCustomerId = item.ShipMasterCustomerId;
														detail.ShipSubCustomerId = item.ShipSubCustomerId;

														if (!string.IsNullOrEmpty(item.PreferredCurrency) && master.CurrencyCodeString != item.PreferredCurrency.ToUpper())
														{
															if (master.CurrencyCode.List.Contains(item.PreferredCurrency.ToUpper()))
															{
																master.CurrencyCodeString = item.PreferredCurrency.ToUpper();
															}
														}
											}

											// Quantity, rate structure and rate code are changed
											// only when they differ from the line's values, and
											// rates only when the value is in the line's allowed
											// list.
											if (item.Quantity > 0 && item.Quantity != detail.OrderQuantity)
											{
														detail.OrderQuantity = item.Quantity;
											}

											if (!string.IsNullOrEmpty(item.RateStructure) && detail.RateStructureString != item.RateStructure)
											{
														if (detail.RateStructure.List.Contains(item.RateStructure))
														{
															detail.RateStructureString = item.RateStructure;
														}
											}
											if (!string.IsNullOrEmpty(item.RateCode) && detail.RateCodeString != item.RateCode)
											{
														if (detail.RateCode.List.Contains(item.RateCode))
														{
															detail.RateCodeString = item.RateCode;
														}
											}
											
											// A zero or negative amount keeps the price the order
											// computed.
											if (item.Amount > 0)
											{
													detail.DisplayUnitPrice = item.Amount;
											}

											// An "anonymous" workflow (any case) marks the
											// fund-raising detail anonymous when one exists, and
											// tags the line with the ANON_DONATION coupon.
											if (item.WorkflowId.ToLower() == "anonymous")
											{
														if (detail.OrderFundRaisingDetail != null)
														{
															detail.OrderFundRaisingDetail.AnonymousFlag = true;
														}

														detail.CouponCode = "ANON_DONATION";
											}
											detail.RenewToCCFlag = item.AlwaysRenewFlag;
											// Storing the cart item id on the line is what lets
											// later sub-products for a new order find this line as
											// their parent.
											detail.WebShoppingCartItemId = item.WebShoppingCartItemId;

											//Add DCD files
											addDCDFiles(detail);

											//Ship Via.
											//Check if ship via code is passed from cart item, if yes set it into order line.
											if (item.ShippableFlag)
											{
														new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder 11:" + Convert.ToString(shipPostalCode) + "\n");
														if (!string.IsNullOrEmpty(item.DeliveryMethodCode))
														{
															// A delivery code found in the ship-via list is set
															// as both code object and string; an unlisted code
															// is still stored as a string.
															if (detail.ShipViaCode.List[item.DeliveryMethodCode] != null)
															{
																	detail.ShipViaCode = detail.ShipViaCode.List[item.DeliveryMethodCode].ToCodeObject();
																	detail.ShipViaCodeString = item.DeliveryMethodCode;
															}
															else
															{
																detail.ShipViaCodeString = item.DeliveryMethodCode;
																new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder 13:" + Convert.ToString(shipPostalCode) + "\n");
															}
														}
														new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder 13-2:" + Convert.ToString(detail.ShipViaCodeString) + "\n");

														//Check if ship via code is not set into order line, if yes set it into order line.
														if (string.IsNullOrWhiteSpace(detail.ShipViaCodeString))
														{
															//Check if ShipviaCode is defined at Rate.
															string strShipViaForWebOrder = IsShipViaCodeDefinedAtProductRate(detail) ? detail.RateCodeItem.DefaultShipViaCodeString : ShipViaForWeb(detail);

															new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder strShipViaForWebOrder:" + Convert.ToString(strShipViaForWebOrder) + "\n");

															if (!string.IsNullOrWhiteSpace(strShipViaForWebOrder))
															{
																new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder 14:" + Convert.ToString(shipPostalCode) + "\n");
																// The fallback ship-via is applied only if it exists
																// as an ORD/SHIP_VIA application code flagged as
																// available to web.
																IApplicationCode iAppCode = ApplicationDataCache.get_ApplicationCode("ORD", "SHIP_VIA", strShipViaForWebOrder);
																//Check the ship via code exists and is available to web.
																if (iAppCode != null && iAppCode.AvailableToWebFlag)
																{
																	detail.ShipViaCodeString = strShipViaForWebOrder;
																	new LogWriter(LogWriter.Level.Debug, "AddProductsToOrder 14-2:" + Convert.ToString(detail.ShipViaCodeString) + "\n");
																}
															}
														}
											} //ShippableFlag
										}
								}
						}
					}
				}
			}

		/// <summary>
		/// True only when the line has a rate item whose default ship-via code is non-blank.
		/// </summary>
		private static bool IsShipViaCodeDefinedAtProductRate(IOrderDetail oDetail)
		{
			return oDetail.RateCodeItem != null && !string.IsNullOrWhiteSpace(oDetail.RateCodeItem.DefaultShipViaCodeString);
		}

		/// <summary>
		/// Adds the product's DCD file ids to event lines (subsystem ECD), and only when the line
		/// has no DCD info yet, so a line that already has DCD info gets none added.
		/// </summary>
		private static void addDCDFiles(IOrderDetail detail)
		{
			//Add event DCDs.
			if (detail.Subsystem == "ECD" && detail.Product != null && detail.Product.DCDFiles.Count > 0 && detail.DCDInfoList.Count == 0)
			{
				// The array holds one file id per product DCD file, in the same order.
				long[] dcds = new long[detail.Product.DCDFiles.Count];
				for (int i = 0; i < detail.Product.DCDFiles.Count; i++)
				{
					dcds[i] = detail.Product.DCDFiles[i].FileId;
				}

				detail.AddDCDFiles(dcds);
			}
		}

		/// <summary>
		/// Reports each issue raised on a dirty line as a generic web warning on the master, so the
		/// issue is still reported after the line is removed.
		/// </summary>
		private static void transferValidationIssuesFromDeletingLinesToMaster(IOrderMaster master)
			{
				//Remove the Dirty lines, Transfer the issues for the lines
				foreach (IOrderDetail detail in master.Details)
				{
					if (detail.IsLineDirty)
					{
						foreach (IIssue issue in detail.ValidationIssuesForMe)
						{
							string nodeKey = string.Empty;

							// The warning is keyed by product id when one is set; otherwise by the
							// line's Guid.
							if (detail.ProductId > 0)
							{
									nodeKey = detail.ProductId.ToString();
							}
							else
							{
									nodeKey = detail.Guid;
							}

							GenericWarningForWeb.Assert(true, master, nodeKey, issue.Message, string.Empty);
						}
					}
				}
			}

		/// <summary>
		/// Returns an empty string when no organization unit is found or the line has no ship
		/// address.
		/// </summary>
		private static string ShipViaForWeb(IOrderDetail oDetail)
			{
				/* Summary for ShipViaForWeb
				 1. International/foreign order - Return WEB_FOREIGN_SHIP_VIA defined in the ORD/ORGANIZATION_CODE/ATA org
				 2. Domestic order - Return WEB_DOMESTIC_SHIP_VIA defined in the ORD/ORGANIZATION_CODE/ATA org
				 */
				string orderLineShipVia = string.Empty;
				IApplicationOrganizationUnits iOrgUnits = ApplicationDataCache.get_ApplicationOrganizationUnits("ATA", "ATA");

				if (iOrgUnits.Count > 0 && oDetail.ShipAddress != null)
				{
					// The order counts as domestic when the line's ship country appears in the
					// first organization unit's domestic ship country list; any other country gets
					// the foreign web ship-via.
					IOrderDomesticShipCountry domesticShipCountry = (from IOrderDomesticShipCountry c in iOrgUnits[0].OrderDomesticShipCountries where c.CountryCode == oDetail.ShipAddress.CountryCodeString select c).FirstOrDefault();
					orderLineShipVia = domesticShipCountry != null ? iOrgUnits[0].WebDomesticShipViaString : iOrgUnits[0].WebForeignShipViaString;
				}
				return orderLineShipVia;
			}
			#endregion //Order Processing
		}

}
