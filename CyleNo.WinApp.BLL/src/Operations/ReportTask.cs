/*
 * Posts a JSON summary of a scheduled task and its property (ids, attempts, last error, state,
 * revision, size and name) to a fixed notify endpoint, together with the machine's IPv4 address
 * and the account id. Any failure during the send or the response read is swallowed. The response
 * body is read and discarded, so the caller gets no result.
 */
using CyleNo.WinApp.BLL.Repository;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CyleNo.WinApp.BLL.Operations
{
    public static class ReportTask
    {
        /// <summary>
        /// A null task throws from the Properties access before the try, so that exception reaches
        /// the caller.
        /// </summary>
        public static void SendTaskDataToServer(ScheduleTask task, long accountID)
        {
            HttpWebRequest request = WebRequest.Create("http://192.168.1.103:8080/NotifyAPI/webapi/messages") as HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/json";
            var property = task.Properties;
            try
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string iPAddress = string.Empty;
                    try
                    {
                        // Takes the first IPv4 address of this host. If there is none,
                        // FirstOrDefault returns null and ToString throws. The catch then leaves
                        // the address empty and the report is still sent.
                        iPAddress = System.Net.Dns.GetHostEntry(Dns.GetHostName()).AddressList
                            .Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault().ToString();
                    }
                    catch(Exception)
                    {
                    }


                    // The JSON is built by string joining; the file name is escaped as a JSON
                    // string. Every value, numbers included, is sent as a string.
                    string json = "{ \"ip\":" + "\"" + iPAddress + "\"" +
                        ",\"accid\":\"" + accountID + "\"" +
                        ",\"uid\":\"" + task.UId + "\"" +
                        ",\"subjectUid\":\"" + task.PropertyUId + "\"" +
                        ",\"tried\":" + "\"" + task.Attempts.ToString() + "\"" +
                        ",\"error\":" + "\"" + task.LastErrorCode.ToString() + "\"" +
                        ",\"verify\":" + "\"" + task.IsVerficationPurpose.ToString() + "\"" +
                        ",\"state\":" + "\"" + property.StateId.ToString() + "\"" +
                        ",\"revision\":" + "\"" + property.Revision.ToString() + "\"" +
                        ",\"time\":" + "\"" + task.CreatedOn.ToString() + "\"" +
                        ",\"name_id\":" + "\"" + property.GlobalId.ToString() + "\"" +
                        ",\"file_name\":" + Newtonsoft.Json.JsonConvert.ToString(property.Name) +
                        ",\"folder\":" + "\"" + property.IsFolder.ToString() + "\"" +
                        ",\"size\":" + "\"" + property.Size.ToString() + "\"" +
                        ",\"pid\":" + "\"" + property.GlobalPId.ToString() + "\" }";



                    // Disposing the writer at the end of the using block also closes the request
                    // stream, which must happen before GetResponse.
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }


                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The body is read only to finish the exchange; its content is ignored.
                    streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
