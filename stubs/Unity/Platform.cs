// Stand-in for Unity's platform services that are not rebuilt here: Social (Authenticate signs in this
// machine's local user, who has no friends), Advertisements (no ad network: not supported, never
// ready), Purchasing (IAPButton and a store that answers unpaid), Assertions and Profiling.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface IUserProfile {
        string userName { get; }
        string id { get; }
    }
    public interface ILocalUser : IUserProfile {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }
    public interface ISocialPlatform {
        ILocalUser localUser { get; }
    }

    /// <summary>This machine's user, signed in by Authenticate: a stable id and the system user name, no friends.</summary>
    public class LocalUser : ILocalUser {
        public string userName => authenticated ? Environment.UserName : "";
        public string id => authenticated ? SystemInfo.deviceUniqueIdentifier : "";
        public bool authenticated { get; private set; }
        public IUserProfile[] friends => new IUserProfile[0];
        public void Authenticate(Action<bool> callback) {
            authenticated = true;
            callback?.Invoke(true);
        }
        public void LoadFriends(Action<bool> callback) => callback?.Invoke(authenticated);
        public override string ToString() => "Local user " + userName + (authenticated ? "" : " (not authenticated)");
    }
    public class Local : ISocialPlatform {
        public ILocalUser localUser { get; } = new LocalUser();
    }
}

namespace UnityEngine {
    public static class Social {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser => Active.localUser;
    }
}

namespace UnityEngine.Advertisements {
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions {
        public Action<ShowResult> resultCallback { get; set; }
    }
    /// <summary>No ad network on this machine: ads are not supported and never ready.</summary>
    public static class Advertisement {
        public static bool isSupported => false;
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady(string placementId = null) => false;
        public static void Show(string placementId, ShowOptions options) => options?.resultCallback?.Invoke(ShowResult.Failed);
    }
}

namespace UnityEngine.Purchasing {
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public class PayoutDefinition {
        public double quantity { get; set; }
        public string data { get; set; } = "";
    }
    public class ProductDefinition {
        public string id { get; set; }
        public PayoutDefinition payout { get; set; } = new PayoutDefinition();
        public ProductDefinition(string id) { this.id = id; }
    }
    public class Product {
        public ProductDefinition definition { get; set; }
        public string receipt { get; set; }
    }

    [Serializable] public class OnPurchaseCompletedEvent : UnityEngine.Events.UnityEvent<Product> { }
    [Serializable] public class OnPurchaseFailedEvent : UnityEngine.Events.UnityEventBase {
        public void Invoke(Product product, PurchaseFailureReason reason) {
            foreach (var p in persistent.ToArray()) if (p.target) p.target.GetType().GetMethod(p.method).Invoke(p.target, new object[] { product, reason });
        }
        protected override void Clear() { }
    }

    /// <summary>A button that buys its catalog product when clicked.</summary>
    public class IAPButton : MonoBehaviour {
        public string productId;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();
        void Start() => GetComponent<UI.Button>()?.onClick.AddListener(PurchaseProduct);
        public void PurchaseProduct() => CodelessIAPStoreListener.Instance.InitiatePurchase(this);
    }

    /// <summary>The store: the catalog the host registers; no payment can be taken here, so a purchase answers
    /// unpaid (PaymentDeclined) unless a test, in its own process, sets Pays.</summary>
    public class CodelessIAPStoreListener {
        public static CodelessIAPStoreListener Instance { get; } = new CodelessIAPStoreListener();
        public static bool Pays;
        readonly Dictionary<string, ProductDefinition> catalog = new Dictionary<string, ProductDefinition>();
        public void AddProduct(ProductDefinition definition) => catalog[definition.id] = definition;
        public void InitiatePurchase(IAPButton button) {
            bool known = catalog.TryGetValue(button.productId, out ProductDefinition definition);
            var product = new Product { definition = definition ?? new ProductDefinition(button.productId) };
            if (!known || !Pays) {
                button.onPurchaseFailed.Invoke(product, known ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.ProductUnavailable);
                return;
            }
            product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"ThisIsFakeReceiptData\"}";
            button.onPurchaseComplete.Invoke(product);
        }
    }
}

namespace UnityEngine.Assertions {
    public static class Assert {
    }
}

namespace Unity.Profiling {
    public struct ProfilerMarker {
    }
}
