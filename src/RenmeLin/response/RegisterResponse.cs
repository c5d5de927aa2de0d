/*
 * Holds the fields of a registration reply, with most flags kept as strings where "1" means true,
 * and accessors that turn those strings into booleans by exact comparison. Fields are public, so
 * they can be filled directly or through the setters. Bool setters always write "1" or "0", while
 * string setters store whatever text they receive.
 */
using System;

namespace RenmeLin.response {

    class RegisterResponse : AbstractResponse {

        /// <summary>
        /// No default, so getStatus returns null until a value is assigned.
        /// </summary>
        public string status;
        public string fullVersion = "0";
        public string message = "";
        /// <summary>
        /// Stays null until assigned; getCountryMap hands back this same array reference.
        /// </summary>
        public String[][] countryMap;
        /// <summary>
        /// Kept as decimal text: setDataAllowed(1024) stores "1024".
        /// </summary>
        public string dataAllowed = "0";
        public string twitterId = "";
        public string targetIp = "";
        public string targetPort = "";
        public string vpnProtocol = "0";
        public string emailConfirmed = "0";
        public string emailResendLink = "";
        public string templateTweet = "";
        public string twitterPromo = "0";
        /// <summary>
        /// Defaults to true and has no setter, so only a direct field write turns it off.
        /// </summary>
        public bool twitterPromoEnabled = true;
        public string facebookPromo = "0";
        public string facebookPromoUrl = "";
        public string showFacebookIcon = "0";
        public bool isYearly;

        public string fullRemainingTime = "";

        private static string TWITTER_PROMO_TRUE = "1";
        private static string TWITTER_PROMO_FALSE = "0";
        private static string FACEBOOK_PROMO_TRUE = "1";
        private static string FACEBOOK_PROMO_FALSE = "0";
        public static string EMAIL_CONFIRMED_TRUE = "1";

        public bool isTwitterPromoEnabled() {
            return twitterPromoEnabled;
        }
        public string getStatus() { return status; }
        public void setStatus(string status) { this.status = status; }

        public bool isFullVersion() {
            // Exact string match: "1" gives true, while "true", " 1" or null give false.
            if(fullVersion == "1") { return true; } return false;
        }
        public void setFullVersion(string fullVersion) { this.fullVersion = fullVersion; }

        public string getMessage() { return message; }
        public void setMessage(string message) { this.message = message; }

        public string getDataAllowed() { return dataAllowed; }
        /// <summary>
        /// Concatenating with an empty string formats the long, so -5 becomes "-5".
        /// </summary>
        public void setDataAllowed(long l) { dataAllowed = "" + l; }

        public string getTwitterId() { return twitterId; }
        public void setTwitterId(string twitterId) { this.twitterId = twitterId; }

        public string getTargetIp() { return targetIp; }
        public void setTargetIp(string targetIp) { this.targetIp = targetIp; }

        public string getTargetPort() { return targetPort; }
        public void setTargetPort(string targetPort) { this.targetPort = targetPort; }

        public string getVpnProtocol() { return vpnProtocol; }
        public void setVpnProtocol(string vpnProtocol) { this.vpnProtocol = vpnProtocol; }

        public bool getEmailConfirmed() {
            // True only when the field equals the public EMAIL_CONFIRMED_TRUE value, which is "1"
            // here.
            return emailConfirmed == EMAIL_CONFIRMED_TRUE;
        }
        public void setEmailConfirmed(bool b) {
            if(b) { emailConfirmed = EMAIL_CONFIRMED_TRUE; } else { emailConfirmed = "0"; }
        }

        public string getEmailResendLink() { return emailResendLink; }
        public void setEmailResendLink(string emailResendLink) { this.emailResendLink = emailResendLink; }

        public string getTemplateTweet() { return templateTweet; }
        public void setTemplateTweet(string templateTweet) { this.templateTweet = templateTweet; }

        public string getTwitterPromo() { return twitterPromo; }
        public void setTwitterPromo(string twitterPromo) { this.twitterPromo = twitterPromo; }

        /// <summary>
        /// Reads showFacebookIcon, not facebookPromo; whether the promo was completed is answered
        /// by hasDoneFacebookPromo instead.
        /// </summary>
        public bool isFacebookPromoEnabled() {
            if(showFacebookIcon == "1") { return true; } return false;
        }

        public bool hasDoneFacebookPromo() {
            if(facebookPromo == FACEBOOK_PROMO_TRUE) { return true; } return false;
        }

        public void setFacebookPromo(string facebookPromo) { this.facebookPromo = facebookPromo; }

        public string getFacebookPromoUrl() { return facebookPromoUrl; }
        public void setFacebookPromoUrl(string facebookPromoUrl) { this.facebookPromoUrl = facebookPromoUrl; }

        public string getShowFacebookIcon() { return showFacebookIcon; }
        public void setShowFacebookIcon(bool b) { if(b) { showFacebookIcon = "1"; } else { showFacebookIcon = "0"; } }

        /// <summary>
        /// Unlike the string overload, this always leaves twitterPromo as "1" or "0", so hasTweeted
        /// matches what was passed.
        /// </summary>
        public void setTwitterPromo(bool b) { if(b) { twitterPromo = TWITTER_PROMO_TRUE; } else { twitterPromo = TWITTER_PROMO_FALSE; } }
        public void setFacebookPromo(bool b) { if(b) { facebookPromo = FACEBOOK_PROMO_TRUE; } else { facebookPromo = FACEBOOK_PROMO_FALSE; } }

        public void setFullVersion(bool b) { if(b) { fullVersion = "1"; } else { fullVersion = "0"; } }

        /// <summary>
        /// Returns the raw text unparsed; empty by default.
        /// </summary>
        public string getRemainingFullVersionTime() {
            return fullRemainingTime;
        }

        /// <summary>
        /// setTwitterPromo("yes") would make this return false, since only "1" counts.
        /// </summary>
        public bool hasTweeted() {
            if(twitterPromo == TWITTER_PROMO_TRUE) { return true; } else { return false; }
        }

        public String[][] getCountryMap() { return countryMap; }

        /// <summary>
        /// Reports the isYearly field directly; no other member reads or writes it.
        /// </summary>
        public bool isGrizzly() { return isYearly; }
    }
}
