// Stand-in for the deltaDNA analytics SDK: takes the events and sends nothing; engagement requests answer through their error callback, since no server is reached.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DeltaDNA
{
    public class DDNA
    {
        static readonly DDNA instance = new DDNA();

        public static DDNA Instance { get { return instance; } }

        public string ClientVersion { get; set; }

        /// <summary>
        /// Always false in this stub, whereas the SDK reports true while an upload is running.
        /// </summary>
        public bool IsUploading { get { return false; } }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID) { }

        public void RecordEvent(string eventName) { }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParams) { }

        public void RecordEvent(GameEvent gameEvent) { }

        public void Upload() { }

        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            // This stub never calls onCompleted; the SDK calls it when the engage server answers.
            if (onError != null) onError(new Exception("Engagement " + engagement.DecisionPoint + " not requested: no engage server"));
        }
    }

    public class Engagement
    {
        public Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
            JSON = new Dictionary<string, object>();
        }

        public string DecisionPoint { get; private set; }
        public string Error { get; private set; }
        public Dictionary<string, object> JSON { get; private set; }

        /// <summary>
        /// The key and value are dropped in this stub, whereas the SDK keeps them as parameters of
        /// the request.
        /// </summary>
        public Engagement AddParam(string key, object value) { return this; }
    }

    public abstract class GameEvent
    {
    }

    public class Product
    {
        public Product SetRealCurrency(string type, int amount) { return this; }

        // The amount in the currency's minor units (cents for USD, whole yen for JPY).
        public static int ConvertCurrency(string code, decimal value)
        {
            int digits = 2;
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    if (new RegionInfo(culture.Name).ISOCurrencySymbol == code)
                    {
                        digits = culture.NumberFormat.CurrencyDecimalDigits;
                        break;
                    }
                }
                catch (ArgumentException) { }
            }
            return (int)decimal.Round(value * (decimal)Math.Pow(10, digits));
        }
    }

    public class Transaction : GameEvent
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) { }

        public Transaction SetProductId(string productId) { return this; }
        public Transaction SetReceipt(string receipt) { return this; }
        public Transaction SetReceiptSignature(string receiptSignature) { return this; }
        public Transaction SetServer(string server) { return this; }
        public Transaction SetTransactionId(string transactionId) { return this; }
    }
}
