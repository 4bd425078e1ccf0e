/*
 * Static helper that reports economy events to the analytics service: spends and earnings, store
 * and offer funnel steps, revenue, and a one-time first purchase. Initialize must run first; it
 * fetches the analytics and persistence services once, and later calls return early. Each tracking
 * method builds a string dictionary of parameters, turns numbers into text with ToString under the
 * current culture, and hands it to IAnalyticsService.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Data;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Tracker {
    public static class EconomyTracker {

        /// <summary>
        /// Until this runs, analytics and dataStore are null, so every Track method needs it to
        /// have been called first.
        /// </summary>
        public static void Initialize() {
            if (initialized) return;
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
            initialized = true;
		}

        /// <summary>
        /// One string serves both as the persistence key and as the analytics event name.
        /// </summary>
        public const string FIRST_TIME_PURCHASE = "First_Time_Purchase";

        static IAnalyticsService analytics = null;
        static IPersistencyService dataStore;
        static bool initialized = false;

        #region Tracking economy spend

        public static void TrackSpend(string currency, string purchaseType, double spentAmount, string familyName, string itemId, int itemLevel) {
            string eventText = "econ_spend";
            var param = new Dictionary<string, string>();
            param.Add("currency", currency);
            param.Add("type", purchaseType);
            param.Add("amount ", spentAmount.ToString());
            param.Add("item_fid", familyName);
            param.Add("item", itemId);
            param.Add("item_level", itemLevel.ToString());

            analytics.TrackEvent(eventText, param);
        }

        #endregion

        #region Tracking economy earn

        public static void TrackEarn(string currency, string earnedType, double amount, string familyName, string itemId, int itemLevel, int dayLeft = -1) {
            string eventText = "econ_earn";
            var param = new Dictionary<string, string>();
            param.Add("currency", currency);
            param.Add("type", earnedType);
            param.Add("amount ", amount.ToString());
            param.Add("item_fid ", familyName);
            param.Add("item ", itemId);
            param.Add("level ", itemLevel.ToString());

            // gemPackDayLeft is sent only for a dayLeft of zero or more, so the default of -1
            // leaves it out.
            if(dayLeft >= 0)
                param.Add("gemPackDayLeft", dayLeft.ToString());

            analytics.TrackEvent(eventText, param);
        }

        #endregion

        #region Tracking store funnel

        public static void TrackStoreFunnel(string type, string item, string screen, int time_left = -1) {
            string eventText = "store_funnel";
            var param = new Dictionary<string, string>();
            param.Add("type", type);
            param.Add("item", item);
            param.Add("screen ", screen);
			// time_left is always sent, as "-1" when the caller gives none.
			param.Add("time_left ", time_left.ToString());

            analytics.TrackEvent(eventText, param);
		}

		public static void TrackOfferFunnel(string type, string item, float offerCooldown) {
			string eventText = "offers";
			var param = new Dictionary<string, string>();
			param.Add("type", type);
			param.Add("state", item);
            // cooldown is sent only when it is positive, so zero or a negative value leaves it
            // out.
            if(offerCooldown > 0)
			    param.Add("cooldown  ", offerCooldown.ToString());
			analytics.TrackEvent(eventText, param);
		}

		#endregion

		#region Tracking revenue

		/// <summary>
		/// Revenue goes through TrackRevenue with the amount as its own argument, and the product
		/// id is read from storeItemData, which therefore must not be null.
		/// </summary>
		public static void TrackRevenue(int amount, StoreItemData storeItemData, string transactionId, string receipt) {
            var param = new Dictionary<string, string>();
            param.Add("transactionID", transactionId);
            param.Add("productId", storeItemData.id);
            param.Add("receipt", receipt);

            analytics.TrackRevenue(amount, param);
        }

        #endregion

        #region Tracking first time purchase

        public static void TrackFirstTimePurchase() {
            // The stored flag defaults to false, so the first call stores true and sends the
            // event, and every later call finds the flag set and sends nothing.
            bool firstTimePurchase = dataStore.GetBool(FIRST_TIME_PURCHASE, false);

            if(!firstTimePurchase) {
                dataStore.SetBool(FIRST_TIME_PURCHASE, true, true);
                analytics.TrackEvent(FIRST_TIME_PURCHASE);
            }
        }

		#endregion

	}

}
