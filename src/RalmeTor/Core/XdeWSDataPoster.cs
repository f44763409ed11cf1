/*
 * Base for components that post a boolean topic value as JSON to a web service, gated by an
 * optional permission filter on the same GameObject. Awake looks the filter up once, and
 * CheckPermission consults the cached filter on every call.
 */
using UnityEngine;

namespace RalmeTor.Core {

    public abstract class XdeWSDataPoster : MonoBehaviour, IXdePermissionUser {
        public string topicName = "";
        public bool wrapInData = true;
        public XdeWebServicePost webservicePoster;

        [HideInInspector, System.Obsolete]
        public string clientId = "";

        private IXdePermissionFilter permissionFilter;

        protected virtual void Awake() {

            UpdatePermission();
        }

        public bool CheckPermission() {
            var perm = true;

            // With no filter component present, posting is allowed.
            if (permissionFilter != null) {
                perm = permissionFilter.HasPermission();
            }

            return perm;
        }

        public void UpdatePermission() {
            // Call again after adding or removing a filter component, because the lookup result is
            // cached.
            permissionFilter = GetComponent<IXdePermissionFilter>();

        }

        protected string JsonContent(bool value) {
            // The topic name is wrapped in escaped quotes, \"name\", so the object is meant to be
            // embedded as a string; the unwrapped form below uses plain quotes instead.
            var res = " { " + ToJson(topicName) + " : " + ToJson(value) + "}";

            // Example: topic door with value true gives { "data" : "  { \"door\" : true}" } when
            // wrapped, or  { "door" : true} when not.
            if (wrapInData) {
                return "{ \"data\" : \" " + res + "\" }";
            } else {
                return " { \"" + topicName + "\" : " + ToJson(value) + "}";
            }
        }
        protected string ToJson(string value) {
            return "\\\"" + value + "\\\"";
        }
        protected string ToJson(bool value) {
            if (value) return "true";
            else return "false";

        }
    }
}
