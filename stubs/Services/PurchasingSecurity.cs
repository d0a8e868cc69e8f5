// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): reads back the stand-in store's plain JSON receipts; holds no key, decodes nothing.
namespace UnityEngine.Purchasing.Security
{
    using System;
    using System.Text.Json;

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string _message, Exception _inner = null)
            : base(_message, _inner)
        {
        }
    }

    /// <summary>Where a real build keeps the obfuscated Google Play key: this one holds none.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>Where a real build keeps the obfuscated Apple root certificate: this one holds none.</summary>
    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>
    /// Reads a receipt of the stand-in store (a plain JSON object) back into its purchase; no
    /// signature to check, as there is no key. A receipt that does not parse, lacks a field or was
    /// made for another app throws IAPSecurityException.
    /// </summary>
    public class CrossPlatformValidator
    {
        private readonly string m_appBundleId;

        public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _appBundleId)
        {
            m_appBundleId = _appBundleId;
        }

        public IPurchaseReceipt[] Validate(string _unityIAPReceipt)
        {
            try
            {
                JsonElement receipt = JsonDocument.Parse(_unityIAPReceipt).RootElement;
                if (receipt.GetProperty("BundleId").GetString() != m_appBundleId)
                    throw new IAPSecurityException("Receipt is for another app: " + receipt.GetProperty("BundleId").GetString());

                return new IPurchaseReceipt[] { new PurchaseReceipt(receipt.GetProperty("ProductID").GetString()) };
            }
            catch (Exception e) when (!(e is IAPSecurityException))
            {
                throw new IAPSecurityException("Invalid receipt: " + e.Message, e);
            }
        }

        private sealed class PurchaseReceipt : IPurchaseReceipt
        {
            public PurchaseReceipt(string _productID)
            {
                productID = _productID;
            }

            public string productID { get; }
        }
    }
}
