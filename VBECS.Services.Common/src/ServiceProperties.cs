/*
 * Holds the service's name, description and account values; only code in this assembly can create
 * it or set them.
 */
namespace VBECS.Services.Common {
    public class ServiceProperties {
        private string _name;
        private string _accountPValue;
        internal ServiceProperties() { }
        public string Name {
            get {
                return _name;
            }
            internal set {
                // Strips the "@Env@ " token, so "@Env@ Foo" is stored as "Foo"; a null value
                // throws here because Replace is called on it.
                _name = value.Replace("@Env@ ", "");
            }
        }
        public string Description { get; internal set; }
        public string AccountName { get; internal set; }
        public string AccountPValue {
            get {
                return _accountPValue;
            }
            internal set {
                _accountPValue = value;
            }
        }
    }
}
