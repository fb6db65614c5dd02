/*
 * Sends one user message to the bot endpoint and returns the "QueryResult" part of the JSON reply.
 * The message travels escaped in the query string of a POST whose form body is empty, and the API
 * key goes in a header of a single static HttpClient shared by all instances. Without internet
 * access, or when the request or parsing throws, the caller gets null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CatalogosMovil.Services
{
    class BotService
    {
        private string APP_KEY = new Helpers.HelperFunctions().APP_KEY;
        private static readonly HttpClient client = new HttpClient();

        public async Task<JToken> GetBotResponseAsync(string message)
        {
            System.Diagnostics.Debug.WriteLine("GetBotResponseAsync");
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;

            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                try
                {
                    var values = new Dictionary<string, string>();                    
                    var content = new FormUrlEncodedContent(values);
                    // The client is static, so its default headers persist from call to call;
                    // removing the key first keeps one X-App-API-Key value instead of adding
                    // another on every call.
                    client.DefaultRequestHeaders.Remove("X-App-API-Key");
                    client.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
                    var response = await client.PostAsync("https://catalogs-api.example/api2/Bot?msg=" + Uri.EscapeDataString(message ?? ""), content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    responseString.Replace("Text_", "Text");
                    // Brackets around the body turn a single JSON object into a one-element array,
                    // so element 0 is that object.
                    var jsonArray = JArray.Parse("[" + responseString + "]");
                    return jsonArray[0]["QueryResult"];
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
