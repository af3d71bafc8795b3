/*
 * Fetches a purchased digital-content file from a configured web service and records the download
 * against the order kept in session. DownLoadFile opens the remote stream through
 * DownloadFileStream, buffers it with ReadFully, then calls UpdateDownloadsCount. That method
 * finds the matching order line and file in the session's "OrderMasters" collection, raises its
 * download count, recomputes its availability status and saves the collection. Any exception
 * inside DownLoadFile is swallowed and reported to the caller as a null result. The file also
 * holds a Response shape, a helper that turns receipt-type app codes into card types and caches
 * them in session, and static settings read from configuration.
 */
#region using ...

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;


using App.BO;
using TIMSS.API.Core;
using TIMSS.API.DigitalContentDeliveryInfo;

#endregion

namespace EVROLIN.Data
{
    public partial class AppProvider
    {
        /// <summary>
        /// Passes productId to the service as the additional path segment under the "DCDFiles"
        /// resource type. Returns null on any failure, including a fileid or orderlinenumber that
        /// can't be converted.
        /// </summary>
        public byte[] DownLoadFile(string fileName, string productId, string fileid, string ordernumber, string orderlinenumber)
        {
            try
            {
                using (Stream stream = DownloadFileStream("DCDFiles", fileName, productId))
                {
                    byte[] file = ReadFully(stream);
                    // Runs only after the whole stream has been read, so a failed download never
                    // changes the count.
                    this.UpdateDownloadsCount(Convert.ToInt64(fileid), ordernumber, Convert.ToDecimal(orderlinenumber), 1);
                    return file;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public Stream DownloadFileStream(string downloadResourceType, string fileName, string additionalPathExtension)
        {
            string _svcUri = ConfigurationManager.AppSettings["svcUri_Base"];
            // Each value is escaped and wrapped in single quotes. Trimming the trailing slash
            // means a base address with or without a final "/" yields the same URL.
            String url =
                String.Format("{0}/FileDownload?downloadResourceType='{1}'&fileName='{2}'&additionalPathExtension='{3}'",
                    _svcUri.TrimEnd('/'),
                    Uri.EscapeDataString(downloadResourceType)
                    , Uri.EscapeDataString(fileName)
                    , Uri.EscapeDataString(additionalPathExtension));

            System.Net.HttpWebRequest wReq = (System.Net.HttpWebRequest)WebRequest.Create(url);

            String user = ConfigurationManager.AppSettings["UserName_Base"];
            String pass = ConfigurationManager.AppSettings["Password_Base"];

            wReq.Credentials = new NetworkCredential(user, pass);
            wReq.Method = "GET";

            wReq.Timeout = 1200000; // 20 minutes
            try
            {
                System.Net.HttpWebResponse wResp = (System.Net.HttpWebResponse)wReq.GetResponse();
                // The caller owns the returned stream and must dispose it, as DownLoadFile does
                // with its using block, to release the response.
                return wResp.GetResponseStream();
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the stream in 16 KB chunks until Read returns 0, so an empty stream yields an
        /// empty array. The input stream is left open.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Only the first order master in session is examined. If the session holds none, the
        /// method returns without saving or throwing.
        /// </summary>
        public void UpdateDownloadsCount(long fileid, string ordernumber, decimal orderlinenumber, int downloadsCountDelta)
        {
            try
            {
                TIMSS.API.OrderInfo.IOrderMasters oMasters;
                TIMSS.API.OrderInfo.IOrderMaster oMaster = null;
                oMasters = HttpContext.Current.Session["OrderMasters"] as TIMSS.API.OrderInfo.IOrderMasters;
                if (oMasters != null && ((IBusinessObjectCollection)oMasters).Count > 0)
                {
                    oMaster = oMasters[0];
                }

                if (oMaster != null && oMaster.Details != null)
                {
                    // Every detail whose order number and line number both match is processed, not
                    // just the first one.
                    for (int x = 0; x < ((IBusinessObjectCollection)oMaster.Details).Count; x++)
                    {
                        if (oMaster.Details[x].OrderNumber == ordernumber && oMaster.Details[x].OrderLineNumber == orderlinenumber)
                        {
                            TIMSS.API.OrderInfo.IOrderDetailECDInfoList dcdFileInfos = oMaster.Details[x].DCDInfoList;
                            // A matching line with no digital-content entries is treated as an
                            // error. A file id missing from a non-empty list changes nothing but
                            // still reaches Save.
                            if (dcdFileInfos != null && ((IBusinessObjectCollection)dcdFileInfos).Count > 0)
                            {
                                for (int i = 0; i < ((IBusinessObjectCollection)dcdFileInfos).Count; i++)
                                {
                                    if (dcdFileInfos[i].FileId == fileid)
                                    {
                                        // Update the count only if the file exists in the order
                                        oMaster.Details[x].DCDInfoList[i].DownloadCount += 1;
                                        oMaster.Details[x].DCDInfoList[i].StatusDate = DateTime.Now;

                                        // The limit flag comes from the first file detail.
                                        // Example: limited, 3 purchased, count now 3, so the
                                        // result is NOT_AVAILABLE. A purchased value of 0 always
                                        // leaves the file AVAILABLE.
                                        bool isNotAvailable = (oMaster.Details[x].DCDInfoList[i].DCDFileDetails[0].LimitedDownloadsFlag && oMaster.Details[x].DCDInfoList[i].NumberOfDownloadsPurchased != 0 && oMaster.Details[x].DCDInfoList[i].DownloadCount >= oMaster.Details[x].DCDInfoList[i].NumberOfDownloadsPurchased);
                                        oMaster.Details[x].DCDInfoList[i].StatusString = (isNotAvailable) ? "NOT_AVAILABLE" : "AVAILABLE";
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("FileNotFoundErrorMsg {0}", fileid));
                            }
                        }
                    }
                    // Called whenever an order master was found, even if no line or file matched.
                    oMasters.Save();
                }
            }
            catch (System.Exception ex)
            {
                // Logs the exception with line-break separators, then rethrows it to the caller.
                AppLog.Write(System.Convert.ToChar(10).ToString() + System.Convert.ToChar(13).ToString() + "Date :" + System.Convert.ToChar(10).ToString() + System.Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());

                throw ex;
            }
        }

        /// <summary>
        /// Generic result envelope. Data and StaticData are untyped, so consumers must cast them.
        /// </summary>
        public class Response
        {
            public Boolean Success { get; set; }
            public string ErrorMessage { get; set; }
            public Object Data { get; set; }
            public Object StaticData { get; set; }
            public string membershipEndDate { get; set; }

        }

        /// <summary>
        /// Gets the available CCType codes
        /// </summary>
        public static List<CCType> GetCCTypes()
        {
            // Maps each "FAR"/"RECEIPT_TYPE" app code to a CCType. The session cache is written
            // only when at least one code exists; otherwise an empty list is returned and the
            // session is untouched.
            List<App.BO.CCType> cardTypeLst = new List<CCType>();
            try
            {
                var appcodes = APIGetAppCodes("FAR", "RECEIPT_TYPE");
                if (appcodes != null && appcodes.Count > 0)
                {
                    foreach (var appcode in appcodes)
                    {
                        cardTypeLst.Add(new CCType() { Code = appcode.Code, Description = appcode.Description });
                    }

                    HttpContext.Current.Session["CCTypes"] = cardTypeLst;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return cardTypeLst;
        }

        /// <summary>
        /// Read once, when the class's static fields are initialized, so configuration changes
        /// after that point are not picked up.
        /// </summary>
        private static string OrgId = ConfigurationManager.AppSettings["OrgId"];
        private static string OrgUnitId = ConfigurationManager.AppSettings["OrgUnitId"];
        private static string GenericMessage = "We are not able to process your request. Please call Example Society at 555-0100.";

        public static string stateAssociation = string.Empty;

    }
}
