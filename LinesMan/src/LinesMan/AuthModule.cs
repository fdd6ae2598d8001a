/*
 * Licenses this machine against a remote HTTP service. Regist encrypts the entered key and a
 * network adapter's MAC, saves both in the user settings and sends them; startCheck reads those
 * saved values back, first confirms the saved MAC belongs to an adapter here, and then queries the
 * server. Each request carries the encrypted current time, and a reply counts only if it decrypts
 * to "NowTime:" followed by that same time. startCheck therefore depends on the settings that
 * Regist writes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using LinesMan;
using System.Windows;
using CalviBex.Crypt;

namespace LinesMan
{
    class AuthModule
    {
        // startCheck の戻り値
        public const int REG_HWNG = -1;     // MACアドレス不一致
        public const int REG_NOLIC = -2;    // 認証NG
        public const int ERR_PRINT = -3;    // 例外（メッセージ表示済み）
        public const int AUTH = 1;          // 認証OK
        public const int REG_NODATA = 2;    // Timeout（登録済みだが応答なし）
        public const int UPD_AVAL = 3;      // アップデートあり（startCheck は返さない）

        /// <summary>
        /// Base URL; each request appends a handler name and query string to it.
        /// </summary>
        private string connStr = "http://authserver.example/authmgr/";

        public AuthModule()
        {
        }

        //認証
        // -1 ... MACアドレス不一致
        // -2 ... 認証NG
        // -3 ... 例外
        // 1 ... 認証OK 
        // 2 ... Timeout
        public int startCheck()
        {
            string authKey = Properties.Settings.Default.KEY;
            string authMac = Properties.Settings.Default.MAC;

            try {
                // A MAC mismatch returns -1 before any network traffic; an unreadable saved MAC
                // also fails here, because Decrypt yields "" and "" lacks the "MAC:" prefix.
                if (!CmpEncMac(authMac))
                    return -1;

                try
                {
                    // Six digits, for example 9:05:07 gives "090507", so the expected reply
                    // decrypts to "NowTime:090507".
                    string nowTime = DateTime.Now.ToString("hhmmss");

                    WebClient httpClient = new WebClient();
                    string httpRes = httpClient.DownloadString(connStr + "CheckAccount.ashx?A=" +
                        Uri.EscapeDataString(authMac) +
                        "&B=" + Uri.EscapeDataString(authKey) + "&C=" +
                        Uri.EscapeDataString(CalviBex.Crypt.Crypt.Encrypt(nowTime)));

                    httpClient.Dispose();

                    // A reply that is not valid ciphertext decrypts to "", so it counts as NG
                    // (-2), not as a timeout.
                    if (("NowTime:" + nowTime) != CalviBex.Crypt.Crypt.Decrypt(httpRes))
                    {
                        return -2;
                    }
                }
                catch (Exception e)
                {
                    // Any failure of the request itself gives 2, so callers can tell "registered
                    // but unreachable" apart from -3.
                    return 2;
                }

                return 1;
            }
            catch(Exception e)
            {
                // Only exceptions from the MAC check reach this catch, because the inner catch
                // absorbs request errors.
                MessageBox.Show(e.Message);
                return -3;
            }
        }

        //認証
        // 0.... 認証処理受付完了
        // -2 ... 認証NG
        // 1 ... 通信エラー
        public int Regist(string AKEY)
        {
            // GetEncMac returns "" when no adapter qualifies, and that empty value is saved and
            // sent as-is.
            string authMac = GetEncMac();
            // The key is encrypted once, and this same ciphertext is both stored and sent;
            // startCheck later sends the stored value unchanged.
            string authKey = CalviBex.Crypt.Crypt.Encrypt(AKEY);

            //Mac情報保存
            Properties.Settings.Default.MAC = authMac;
            Properties.Settings.Default.KEY = authKey;
            // The settings are saved before contacting the server, so they persist even when the
            // result is 1 or -2.
            Properties.Settings.Default.Save();

            try
            {
                string nowTime = DateTime.Now.ToString("hhmmss");

                WebClient httpClient = new WebClient();
                string httpRes = httpClient.DownloadString(connStr + "UpdateAccount.ashx?A=" +
                    Uri.EscapeDataString(authMac) + 
                    "&B=" + Uri.EscapeDataString(authKey) + "&C=" +
                    Uri.EscapeDataString(CalviBex.Crypt.Crypt.Encrypt(nowTime)));

                httpClient.Dispose();

                if (("NowTime:" + nowTime) != CalviBex.Crypt.Crypt.Decrypt(httpRes))
                {
                    return -2;
                }
            }catch( Exception e){
                // Unlike startCheck, a request failure here returns 1.
                return 1;
            }

            return 0;
        }

        // デバイスMACを暗号化して返す
        public string GetEncMac()
        {
            // Takes the first adapter, in the order GetAllNetworkInterfaces returns them, whose
            // address text does not contain "Virtual". The Console lines only print diagnostics.
            NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface nif in nifs)
            {
                Console.WriteLine(nif.Name);
                Console.WriteLine(nif.Description);
                PhysicalAddress pa = nif.GetPhysicalAddress();
                Console.WriteLine(pa.ToString());

                if (pa.ToString().IndexOf("Virtual") == -1)
                {
                    // PhysicalAddress.ToString gives hex digits without separators, so the
                    // plaintext looks like "MAC:001122334455".
                    return CalviBex.Crypt.Crypt.Encrypt("MAC:"+pa.ToString());
                }
            }
            return "";
        }

        // 暗号化MACとデバイスMACを比較する
        public bool CmpEncMac(string EncMac)
        {
            // Unlike GetEncMac, this accepts a match on any qualifying adapter, so the check still
            // passes if adapter order changes.
            string authMac = CalviBex.Crypt.Crypt.Decrypt(EncMac);

            // The prefix must sit at index 0; a failed decrypt returns "", which gives -1 here and
            // is rejected.
            if (0 != authMac.IndexOf("MAC:"))
            {
                return false;
            }

            NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface nif in nifs)
            {
                Console.WriteLine(nif.Name);
                Console.WriteLine(nif.Description);
                PhysicalAddress pa = nif.GetPhysicalAddress();
                Console.WriteLine(pa.ToString());

                if (pa.ToString().IndexOf("Virtual") == -1)
                {
                    if (authMac == "MAC:" + pa.ToString())
                        return true;
                }
            }
            return false;
        }


    }
}
