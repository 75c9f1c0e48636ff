/*
 * Reads the WCF binding size limits from the application's appSettings, falling back to a default
 * when a key is missing or empty. Each property re-reads its setting on every access, and a value
 * that is not an integer makes Convert.ToInt32 throw.
 */
using System;
using System.Configuration;

namespace ZENRIVAN.WSSDeploy.Client
{
    /// <summary>
    /// Helper class to dynamically configure WCF
    /// </summary>
    class Config
    {
        public static int MaxReceivedMessageSize
        {
            get
            {
                var numVal = ConfigurationManager.AppSettings["MaxReceivedMessageSize"];
                return string.IsNullOrEmpty(numVal) ? int.MaxValue : Convert.ToInt32(numVal);
            }
        }

        public static int MaxBufferSize
        {
            get
            {
                var numVal = ConfigurationManager.AppSettings["MaxBufferSize"];
                return string.IsNullOrEmpty(numVal) ? int.MaxValue : Convert.ToInt32(numVal);
            }
        }

        public static int MaxBufferPoolSize
        {
            get
            {
                var numVal = ConfigurationManager.AppSettings["MaxBufferPoolSize"];
                return string.IsNullOrEmpty(numVal) ? int.MaxValue : Convert.ToInt32(numVal);
            }
        }

        public static int ReaderQuotas_MaxArrayLength
        {
            get
            {
                var numVal = ConfigurationManager.AppSettings["ReaderQuotas_MaxArrayLength"];
                // Unlike the other limits, which fall back to int.MaxValue, a missing array-length
                // quota falls back to a fixed 50000000.
                return string.IsNullOrEmpty(numVal) ? 50000000 : Convert.ToInt32(numVal);
            }
        }
    }
}
