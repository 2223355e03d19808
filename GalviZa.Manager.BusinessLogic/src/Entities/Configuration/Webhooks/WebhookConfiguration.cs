/*
 * Configuration holding a client id and secret plus one Webhook entry per WebhookNames value. It
 * is exposed as an authorization resource keyed by ClientId. Webhook itself holds a URL, a scope
 * name and an enabled flag.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks
{
    public class WebhookConfiguration : IAuthorizationResource
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Dictionary<WebhookNames, Webhook> Webhooks { get; set; }

        /// <summary>
        /// Seeds an entry for every enum value, each disabled with an empty URL and scope name. A
        /// lookup by any WebhookNames value therefore finds an entry unless Webhooks is later
        /// replaced.
        /// </summary>
        public WebhookConfiguration()
        {
            var webhooks = new Dictionary<WebhookNames, Webhook>();

            foreach (WebhookNames value in Enum.GetValues(typeof(WebhookNames)))
            {
                webhooks.Add(value, new Webhook
                {
                    Enabled = false,
                    ScopeName = string.Empty,
                    Url = string.Empty,
                });
            }
            
            Webhooks = webhooks;
        }
        public string ResourceType => "webhookConfiguration";
        public string ResourceIdentifier => ClientId;
    }

    public class Webhook
    {
        public string Url { get; set; }
        public string ScopeName { get; set; }
        
        
        public bool Enabled { get; set; }

    }
}
