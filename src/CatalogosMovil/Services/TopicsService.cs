/*
 * Manages push-notification topic subscriptions for the current user through the IFirebaseTopic
 * service from DependencyService, and records subscribed topics in a local SQLite table. On
 * "login" it fetches the user's topic list from the API, unsubscribes every stored topic and
 * subscribes to the new ones. On "logout" it unsubscribes the stored topics plus three fixed
 * names. Exceptions inside SetTopics set state to "error" instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CatalogosMovil.Models;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json.Linq;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Interfaces;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls;

namespace CatalogosMovil.Services
{
    public class TopicsService
    {
        /// <summary>
        /// This class sets state only to "error", so after any failed SetTopics call it stays
        /// "error" for the rest of the instance's life.
        /// </summary>
        public string state { get; set; } = "ok";
        public void SetTopics(string typeAction, bool isDebug = false)
        {
            System.Diagnostics.Debug.WriteLine("TopicsService-SetTopics");
            
            var sqliteTopics = new SqliteServiceTopicsSubscribes();

            try
            {
                string user = string.Empty;
                // A failure reading settings leaves user empty. The login branch then turns that
                // into "public".
                try
                {
                    var db = new SqliteServiceSettings();
                    user = db.GetSettingText("User");
                }
                catch (Exception ex)
                {
                    user = string.Empty;
                }

                switch (typeAction)
                {
                    case "login":
                        // Login needs internet access and does nothing offline. The logout branch
                        // makes no connectivity check.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            if (user == null || user == "")
                            {
                                user = "public";
                            }                            
                            System.Diagnostics.Debug.WriteLine("Set Topics: " + user);
                            var result = getTopics(user, isDebug);
                            // getTopics returns ["catalogos"] after a failure, so a failed fetch
                            // still replaces the subscriptions with that one topic. An empty
                            // server array leaves the current subscriptions untouched.
                            if (result.Count > 0)
                            {
                                foreach (var item in sqliteTopics.GetAll())
                                {
                                    DependencyService.Get<IFirebaseTopic>().UnSubscribeToTopic(item.Topic);
                                }
                                foreach (var topic in result)
                                {
                                    DependencyService.Get<IFirebaseTopic>().SubscribeToTopic(topic.Trim());
                                    // Topics are subscribed and stored trimmed, so logout unsubscribes
                                    // the same names. Stored rows are never cleared here, so duplicates
                                    // can build up over repeated logins.
                                    sqliteTopics.Insert(new TopicsSubscribes() { Topic = topic.Trim() });
                                }
                            }
                        }
                        break;

                    case "logout":
                        foreach (var item in sqliteTopics.GetAll())
                        {
                            DependencyService.Get<IFirebaseTopic>().UnSubscribeToTopic(item.Topic);
                        }

                        DependencyService.Get<IFirebaseTopic>().UnSubscribeToTopic("afiliada");
                        DependencyService.Get<IFirebaseTopic>().UnSubscribeToTopic("Distribuidora");
                        // In this branch user is the raw settings value, which may be empty,
                        // because only the login branch substitutes "public".
                        DependencyService.Get<IFirebaseTopic>().UnSubscribeToTopic(user);
                        break;

                    default:
                        break;
                }
                    
            }
            catch (Exception ex)
            {
                this.state = "error";
            }
        }
       
        /// <summary>
        /// Each element's ToString becomes a topic name. For JSON strings that is the bare text
        /// without quotes.
        /// </summary>
        List<string> getTopics(string user, bool isDebug)
        {
            List<string> topics = new List<string>();
            try
            {
                using (var webClient = new System.Net.WebClient())
                {                    
                    webClient.Headers.Remove("X-App-API-Key");
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("X-App-API-Key", new Helpers.HelperFunctions().APP_KEY);
                    var result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/profile/getTopicsByAfiliado?afiliado="+user));
                    var topicsArray = JArray.Parse(result);
                    foreach (var item in topicsArray)
                    {
                        topics.Add(item.ToString());
                    }
                }
                return topics;
            }
            catch (Exception ex)
            {
                // On any exception "catalogos" is appended to whatever was collected before the
                // failure, so the list is never empty after a failure.
                topics.Add("catalogos");
                return topics;
            }
        }
    }
}
