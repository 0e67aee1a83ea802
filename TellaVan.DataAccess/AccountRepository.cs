/*
 * Registers and unregisters a device for push notifications through three HTTP POST endpoints on a
 * remote server. Each call sends the caller's cookie string as the Cookie header and a JSON body
 * labelled text/plain. RegisterId reads a registration id from the server's JSON reply.
 * RegisterDevice sends a registration id along with the device handle, platform and device id.
 * UnregisterDevice removes a device by its id. The class keeps no state besides the base address,
 * so the calls are linked only by what the caller passes in.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TellaVan.DataAccess
{
    public class AccountRepository : IAccountRepository
    {
        /// <summary>
        /// Each endpoint address is this base with a handler file name appended.
        /// </summary>
        private string BaseUrl = "https://secure.housingportal.example/_layouts/15/HousingPortal/PushNotifications";

        public async Task<string> RegisterId(string auth, string pmcId)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/CreateRegistrationId.ashx");

            request.Method = "POST";
            request.Headers["Cookie"] = auth;
            request.ContentType = "text/plain";
            // For pmcId "42" the body is {"pmcId":"42"}, and a null pmcId is written as null.
            var content = JsonConvert.SerializeObject(new { pmcId = pmcId });

            // The body is written and the stream closed before the response is requested.
            using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
            {
                streamWriter.Write(content);
                streamWriter.Flush();
            }

            string responseContent;
            using (var response = await request.GetResponseAsync())
            using (var responseStream = new StreamReader(response.GetResponseStream()))
            {
                responseContent = responseStream.ReadToEnd();
            }
            // A reply of {"registrationId":"abc"} yields "abc", and a reply without that property
            // yields null.
            string registrationId = JsonConvert.DeserializeObject<PushRegistration>(responseContent).registrationId;

            return registrationId;
        }

        public async Task RegisterDevice(string handle, string pmcId, string platform, string registrationId, string auth, string deviceId)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/RegisterForPushNotifications.ashx");

            request.Method = "POST";
            request.Headers["Cookie"] = auth;
            request.ContentType = "text/plain";
            // The key is sent as pmcID here, unlike pmcId in the other two bodies.
            var content = JsonConvert.SerializeObject(new { platform = platform, handle = handle, registrationId = registrationId, pmcID = pmcId, deviceId = deviceId });

            using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
            {
                streamWriter.Write(content);
                streamWriter.Flush();
            }

            // GetResponseAsync throws WebException on an error status, so a failure surfaces as an
            // exception.
            var response = await request.GetResponseAsync();

            using (var responseStream = new StreamReader(response.GetResponseStream()))
            {
                string responseContent = responseStream.ReadToEnd();
            }
        }

        public async Task UnregisterDevice(string deviceId, string auth, string pmcId)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/DeleteRegistrationId.ashx");
           
            request.Method = "POST";
            request.Headers["Cookie"] = auth;
            request.ContentType = "text/plain";
            var content = JsonConvert.SerializeObject(new { deviceId = deviceId, pmcId = pmcId });

            using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
            {
                streamWriter.Write(content);
                streamWriter.Flush();
            }

            var response = await request.GetResponseAsync();
            // Only success matters here, so the response is disposed unread.
            response.Dispose();
        }
    }
}
