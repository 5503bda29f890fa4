// Stand-in for Unity's platform services that are not rebuilt here: Social (no sign-in service: Authenticate
// answers false), Advertisements (no ad network: not supported, never ready), Purchasing (types only; the
// store answers unpaid), Assertions and Profiling.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface IUserProfile {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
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

    /// <summary>A local user with no sign-in service behind it: authentication fails, no friends.</summary>
    public class LocalUser : ILocalUser {
        public string userName => "";
        public string id => "";
        public bool isFriend => false;
        public bool authenticated => false;
        public IUserProfile[] friends => new IUserProfile[0];
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        public void LoadFriends(Action<bool> callback) => callback?.Invoke(false);
        public override string ToString() => "Local user (not authenticated)";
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
        public string gamerSid { get; set; }
    }
    /// <summary>No ad network on this machine: ads are not supported and never ready.</summary>
    public static class Advertisement {
        public static bool isSupported => false;
        public static bool isInitialized { get; private set; }
        public static void Initialize(string gameId, bool testMode) => isInitialized = isSupported;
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
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }
}

namespace UnityEngine.Assertions {
    public static class Assert {
        public static void IsTrue(bool condition) { if (!condition) throw new Exception("Assertion failed"); }
    }
}

namespace Unity.Profiling {
    public struct ProfilerMarker {
        public ProfilerMarker(string name) { }
    }
}
