/*
 * Builds sign-in and sign-out URLs for a browser and extracts the access token and e-mail address
 * from the page the browser lands on after sign-in. A caller opens the Login_FB URL and passes
 * each navigated URI to Check_Login_Status. On the success page, that method stores the token on
 * the shared client and fills FB_email. Logout_FB then uses the stored token. The owner list is a
 * multi-string registry value under one fixed machine-wide key, read by Get_OEM_Key and appended
 * to by Set_OEM_Key.
 */
using System;
using System.Collections.Generic;
using Facebook;
using Microsoft.Win32;

namespace FB
{
    public class FB_Auth
    {
        /// <summary>
        /// Shared by every method: Login_FB sets the app credentials on it, Check_Login_Status
        /// stores the token, and Logout_FB reads that token back.
        /// </summary>
        public FacebookClient service = new FacebookClient();
        /// <summary>
        /// Stays empty until Check_Login_Status has found a non-empty address.
        /// </summary>
        public string FB_email = "";

        public Uri Logout_FB()
        {
            var logoutParameters = new Dictionary<string, object>();
            logoutParameters["next"] = "https://www.facebook.com/connect/login_success.html";
            // Holds the token stored by the last successful Check_Login_Status; call that first so
            // the sign-out URL carries a real token.
            logoutParameters["access_token"] = service.AccessToken;
            Uri logoutUri = service.GetLogoutUrl(logoutParameters);
            
            return logoutUri;
        }


        public Uri Login_FB()
        {
            service.AppId = "YOUR_APP_ID";
            service.AppSecret = Environment.GetEnvironmentVariable("FACEBOOK_APP_SECRET");

            var loginParameters = new Dictionary<string, object>();
            loginParameters["client_id"] = service.AppId;
            loginParameters["redirect_uri"] = "https://www.facebook.com/connect/login_success.html";
            // Asking for a token response makes the token arrive in the URL fragment, which is
            // what Get_AccessToken parses.
            loginParameters["response_type"] = "token";
            loginParameters["display"] = "popup";
            loginParameters["scope"] = "email";

            Uri loginUrl = service.GetLoginUrl(loginParameters);

            return loginUrl;

        }

        public bool Check_Login_Status(Uri Login_Uri)
        {
            bool ret = false;
            // Any other page returns false, so this can be called on every navigation until the
            // success page appears.
            if (Login_Uri.LocalPath.IndexOf("login_success.html") != -1)
            {
                service.AccessToken = Get_AccessToken(Login_Uri.Fragment);
                // An empty token skips the Graph "me" request entirely and leaves FB_email
                // unchanged.
                if (service.AccessToken.Length != 0)
                {
                    FB_email = Get_User_email(service.Get("me").ToString());
                    if (FB_email.Length != 0)
                        ret = true;
                }

            }

            return ret;
            
        }


        public void Add_to_Own_List(string Owner)
        {
            string[] own = Get_OEM_Key("Owner");

            // Get_OEM_Key returns a one-element "N/A" array when the value is absent, so this
            // search always has an array to look in.
            if (Array.IndexOf(own, Owner) == -1)
            {
                Set_OEM_Key(Owner, "Owner");
            }

        }


        private string Get_User_email(string Info_str)
        {
            string ret = "";

            char[] delim = new char[] { ',' };
            string[] words = Info_str.Split(delim);
            foreach (string w in words)
            {
                if (w.IndexOf("email") != -1)
                {
                    delim[0] = ':';
                    string[] pair = w.Split(delim);
                    // Requiring exactly two parts skips any piece whose value itself contains a
                    // colon; "\"email\":\"x\"" splits into two parts and yields x once the quotes,
                    // and the object's closing brace when email is its last field, are stripped.
                    if (pair.Length == 2)
                    {
                        ret = pair[1];
                        ret = ret.Replace("\"", "").TrimEnd('}');
                        break;
                    }
                }
            }

            return ret;
        }


        private string Get_AccessToken(string Uri_Fragment)
        {
            string ret = "";
            // For "#access_token=abc&expires_in=60", s is 13 and e is 17, so the substring after
            // s++ is "abc"; a fragment with no '&' yields an empty token.
            int s = Uri_Fragment.IndexOf("=");
            int e = Uri_Fragment.IndexOf("&");

            if (s != -1 && e != -1)
            {
                s++;
                ret = Uri_Fragment.Substring(s, e - s);
            }

            return ret;
        }

        private void Set_OEM_Key(string Program_name, string Key_name)
        {
            string[] ret;
            RegistryKey login_key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\NORRANO\\AppCenter\\ApInfo\\CloudStation_Server\\HOMECLOUD", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (login_key.GetValue(Key_name) != null)
            {
                ret = (string[])login_key.GetValue(Key_name);

                // An existing name is not appended again, but the value is still rewritten below.
                if (Array.IndexOf(ret, Program_name) == -1)
                {
                    Array.Resize(ref ret, ret.Length + 1);
                    ret[ret.Length - 1] = Program_name;
                }
            }
            else
            {
                ret = new string[1];
                ret[0] = Program_name;
            }

            login_key.SetValue(Key_name, ret, RegistryValueKind.MultiString);
            login_key.Close();
        }
 
        private void Remove_OEM_Key(string Program_name, string Key_name)
        {
            string[] ret;
            RegistryKey login_key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\NORRANO\\AppCenter\\ApInfo\\CloudStation_Server\\HOMECLOUD");
            if (login_key.GetValue(Key_name) != null)
            {
                ret = (string[])login_key.GetValue(Key_name);
                // The value is deleted first so the survivors can be rebuilt one at a time through
                // Set_OEM_Key.
                login_key.DeleteValue(Key_name);
                foreach (string i in ret)
                {
                    // This is a substring match, so every entry that contains Program_name
                    // anywhere is dropped, not only exact matches.
                    if (i.IndexOf(Program_name) == -1)
                        Set_OEM_Key(i, Key_name);
                }
            }
            else
            {
                ret = new string[1];
                ret[0] = "N/A";
            }
            
            login_key.Close();
        }

        private string[] Get_OEM_Key(string Key_name)
        {
            string[] ret;
            RegistryKey login_key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\NORRANO\\AppCenter\\ApInfo\\CloudStation_Server\\HOMECLOUD");
            if (login_key.GetValue(Key_name) != null)
                ret = (string[])login_key.GetValue(Key_name);
            else
            {
                ret = new string[1];
                ret[0] = "N/A";
            }
            login_key.Close();

            return ret;
        }

    }
}
