/*
 * Holds configuration fetched from the server. RefreshConfig sends one request chosen by opt, and
 * the matching callback stores the reply in gameConfig, priceConfig or advertsConfig. Each
 * callback then clears ConnectionChecker's m_configRequested flag. The fields stay at their
 * defaults until a reply arrives, and an opt outside 1–4 sends nothing.
 */
using PropHunt.Api;
using RSG;
using System;
using UnityEngine;

namespace PropHunt
{
    public static class Globals
    {
        public static PriceConfig priceConfig;

        public static AdvertConfig advertsConfig;

        static Action<CompleteConfig> overallConfigRetrieved = (CompleteConfig x) =>
        {
            gameConfig = x.gameplay;
            // The combined reply fills gameplay and prices only, so advertsConfig is set solely
            // through opt 4.
            priceConfig = new PriceConfig() { products = x.prices };

            Singleton<ConnectionChecker>.Instance.m_configRequested = false;
        };

        static Action<GameConfigServer> gameConfigRetrieved = (GameConfigServer x) =>
        {
            gameConfig = x;

            Singleton<ConnectionChecker>.Instance.m_configRequested = false;
        };

        static Action<Product[]> priceConfigRetrieved = (Product[] x) =>
        {
            priceConfig = new PriceConfig() { products = x };

            Singleton<ConnectionChecker>.Instance.m_configRequested = false;
        };

        static Action<EventAdverts[]> advertConfigRetrieved = (EventAdverts[] x) =>
        {
            advertsConfig = new AdvertConfig() { eventConfigs = x };

            Singleton<ConnectionChecker>.Instance.m_configRequested = false;
        };

        /// <summary>
        /// Always takes the default opt of 1, requesting the combined config.
        /// </summary>
        public static void RetreveConfigs()
        {
            RefreshConfig();
        }

        public static void RefreshConfig(int opt = 1)
        {
            switch (opt)
            {
                case 1:
                    ApiManager.SendRequest<CompleteConfig>(Request.overallConfig).Then(overallConfigRetrieved);
                    break;
                case 2:
                    ApiManager.SendRequest<GameConfigServer>(Request.gameConfig).Then(gameConfigRetrieved);
                    break;
                case 3:
                    ApiManager.SendRequest<Product[]>(Request.pricesConfig).Then(priceConfigRetrieved);
                    break;
                case 4:
                    ApiManager.SendRequest<EventAdverts[]>(Request.advertConfig).Then(advertConfigRetrieved);
                    break;
            }
        }

        /// <summary>
        /// Stays null until an opt 1 or opt 2 reply is handled.
        /// </summary>
        public static GameConfigServer gameConfig = null;
    }
}
