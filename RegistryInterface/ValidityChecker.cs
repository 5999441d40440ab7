/*
 * Validates the parts of registry export file names and converts their key segment between two
 * forms. The names look like ip~key~ip~id.reg or .rbk, and the key's backslashes are written as
 * '='. changeFilenameWE encodes a key into that '=' form, while changeFilenameWB and
 * getKeyfromFileName decode it back. isValidFileName decodes first, then splits on '~' and checks
 * each piece with isValidIP, isKeyNameValid and isValidOperationID. Every member is static and no
 * state is shared.
 */
using System;

namespace RegistryInterface
{

    public class ValidityChecker
    {
        public ValidityChecker() { }

        /// <summary>
        /// Validates whether the input is a dotted address of four numeric parts.
        /// </summary>

        public static bool isValidIP(string ipaddr)
        {
            if (!isValidString(ipaddr))
                return false;
            string[] strArray = ipaddr.Split('.');
            if (strArray.Length != 4)
                return false;
            foreach (string str in strArray)
            {
                // Each part must be at most three characters and a number from 0 to 255.
                if (str.Length > 3)
                    return false;
                try
                {
                    // Convert.ToInt32 throws for an empty part, as in "1..2.3", and for
                    // non-digits; the catch turns that into false. A signed part such as "-1"
                    // parses and is then rejected by the range test.
                    int num = Convert.ToInt32(str);
                    if (num < 0 || num > 255)
                        return false;
                } catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool isValidString(string str)
        {
            // Only null, the empty string and a single space are rejected here.
            return str != null && str != "" && str != " ";
        }

        /// <summary>
        /// Checks whether repository is under same IP as the request
        /// </summary>
        public static bool isLocalOperation(string ip)
        {
            // The comparison is an exact string match, so ip must be in the same text form that
            // IPAddress.ToString produces.
            if (GetLocalIP() != ip)
                return false;
            return true;
        }

        private static string GetLocalIP()
        {
            String host = System.Net.Dns.GetHostName();
            System.Net.IPHostEntry ip = System.Net.Dns.GetHostByName(host);
            System.Net.IPAddress[] ips = ip.AddressList;

            // When the host resolves to zero or several addresses, no local address is chosen and
            // the empty string is returned, so isLocalOperation then reports false for any dotted
            // address.
            if (ips.Length != 1)
                return "";
            return ips[0].ToString();
        }

        /// <summary>
        /// Checks whether file name structure is valid.
        /// </summary>
        public static bool isValidFileName(string fileName)
        {
            // The cheap structural checks run first: three '~' separators giving four parts, and a
            // .reg or .rbk ending.
            if (fileName.IndexOf('~') == -1)
                return false;
            if (fileName.Split('~').Length != 4)
                return false;
            if (fileName.IndexOf('.') == -1)
                return false;

            if (!(fileName.EndsWith(".reg") || fileName.EndsWith(".rbk")))
                return false;

            //Hive key kay be part of file name
            string tempName = changeFilenameWB(fileName, getKeyfromFileName(fileName));
            string[] tokens = new string[5];

            tokens[0] = tempName.Split('~')[0];
            tokens[1] = tempName.Split('~')[1];
            tokens[2] = tempName.Split('~')[2];

            // The last segment is split at its final '.', so "42.reg" yields operation ID "42" and
            // extension ".reg".
            tokens[3] = tempName.Split('~')[3].Substring(0, tempName.Split('~')[3].LastIndexOf('.'));
            tokens[4] = tempName.Split('~')[3].Substring(
                                    tempName.Split('~')[3].LastIndexOf('.'),
                                    tempName.Split('~')[3].Length-tempName.Split('~')[3].LastIndexOf('.'));

            if (!isValidIP(tokens[0]))
                    return false;
            if (!isKeyNameValid(tokens[1]))
                return false;
            if (!isValidIP(tokens[2]))
                return false;
            if (!isValidOperationID(tokens[3]))
                    return false;
            if (tokens[4] != ".reg" && tokens[4] != ".rbk")
                    return false;
            return true;
        }

        public static bool isKeyNameValid(string keyName)
        {
            if (!isValidString(keyName))
                return false;
            // Only the first backslash-separated segment is checked, so HKEY_USERS followed by any
            // subkey path is accepted.
            if (isValidHiveName(keyName.Split('\\')[0]))
                return true;
            return false;
        }


        public static bool isValidHiveName(string hiveName)
        {
            if (!isValidString(hiveName))
                return false;
            if (hiveName == "HKEY_CLASSES_ROOT" || hiveName == "HKEY_CURRENT_CONFIG" || hiveName == "HKEY_CURRENT_USER"
                || hiveName == "HKEY_DYN_DATA" || hiveName == "HKEY_LOCAL_MACHINE" || hiveName == "HKEY_PERFORMANCE_DATA"
                || hiveName == "HKEY_PERFORMANCE_NLSTEXT" || hiveName == "HKEY_PERFORMANCE_TEXT" || hiveName == "HKEY_USERS")
                return true;
            return false;
        }

        public static bool isValidOperationID(string str)
        {
            if (!isValidString(str))
                return false;
            try
            {
                // Any parseable integer except zero passes, including negatives; text that is
                // non-numeric or too large for an int throws and is rejected.
                if (Convert.ToInt32(str) == 0)
                    return false;
            } catch (Exception)
            {
                return false;
            }
            return true;
        }
        public static bool isValidFileName(string fileName, string keyName)
        {
            // Any directory part is dropped, so callers may pass full paths.
            fileName = System.IO.Path.GetFileName(fileName);
            string temp = changeFilenameWB(fileName, keyName);

            if (!isValidFileName(temp))
                return false;
            // keyName must appear verbatim in the decoded name, which ties the file to that key.
            if (temp.IndexOf(keyName, 0) == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Writes the '='-encoded key in the second '~' segment back with backslashes. It
        /// overwrites hiveKey.Length characters, starting where hiveKey's hive name first occurs,
        /// so hiveKey must be the decoded form of that same segment; the two forms have equal
        /// length because '=' and '\' are single characters.
        /// </summary>
        public static string changeFilenameWB(string fileName, string hiveKey)
        {
            try
            {
                string fileNameRest = "";
                if (fileName.Split('~').Length > 1)
                    fileNameRest = fileName.Split('~')[1];

                string[] keyElements = fileNameRest.Split('=');
                int totalElements = keyElements.Length;

                // No '=' in the segment means a single-level key, or no segment at all, so the
                // name is returned unchanged.
                if (totalElements == 1)
                    return fileName;


                string originalKey = "";
                // Add '\\' to keyElements
                foreach (string str in keyElements)
                    originalKey = originalKey + str + "\\";

                originalKey = originalKey.Remove(originalKey.Length - 1, 1);

                // If the hive name is not found, IndexOf gives -1 and Remove throws; the catch
                // then prints the message and returns the empty string.
                int startIndex = fileName.IndexOf(hiveKey.Split('\\')[0]);
                int endIndex = startIndex + hiveKey.Length;
                //Remove original hivekey
                fileName = fileName.Remove(startIndex, hiveKey.Length);

                fileName = fileName.Insert(startIndex, originalKey);
                return fileName;
            }
            catch (Exception excp)
            {
                Console.WriteLine("\n {0}", excp.Message);
                return "";
            }
        }

        /// <summary>
        /// Extracts hive key from file name, converts '='  to '\'.
        /// Returns empty string if no key present in file name.
        /// </summary>
        public static string getKeyfromFileName(string fileName)
        {
            string key = "";
            // For example, a~HKEY_USERS=S-1=Software~b~1.reg yields HKEY_USERS\S-1\Software, while
            // a name without exactly four '~' parts yields the empty string.
            if (fileName.Split('~').Length != 4)
                return key;
            int keyPos = fileName.IndexOf("~", 0);
            if (keyPos == -1)
                return key;
            int keyPosEnd = fileName.IndexOf("~", keyPos + 1);
            if (keyPosEnd == -1)
                return key;
            if (fileName.Split('~').Length > 1)
            {
                key = fileName.Split('~')[1];
                // Add '\\' to keyElements
                string[] keyElements = key.Split('=');
                key = "";
                foreach (string str in keyElements)
                    key = key + str + "\\";

                if(key.Length >0)
                    key = key.Remove(key.Length - 1, 1);
            }
            return key;
        }

        /// <summary>
        /// Replaces the first occurrence of KeyName in fileName with its '='-joined form, which
        /// getKeyfromFileName reads back. For example, HKEY_CURRENT_USER\Software becomes
        /// HKEY_CURRENT_USER=Software.
        /// </summary>
        public static string changeFilenameWE(string fileName, string KeyName)
        {
            int endIndex;
            string fileKey;
            int startIndex;

            try
            {
                if (fileName.IndexOf(KeyName) == -1)
                    return fileName;

                string[] keys = KeyName.Split('\\');
                int keyCount = keys.Length;

                // A key with no backslash is already the same in both forms.
                if (keyCount == 1)
                    return fileName;

                fileKey = "";
                foreach (string str in keys)
                    fileKey = fileKey + str + "=";

                // Drops the trailing '=' added after the last element.
                fileKey = fileKey.Remove(fileKey.Length - 1, 1);

                startIndex = fileName.IndexOf(KeyName);
                endIndex = startIndex + KeyName.Length;
                fileName = fileName.Remove(startIndex, KeyName.Length);

                fileName = fileName.Insert(startIndex, fileKey);
                return fileName;
            }
            catch (Exception excp)
            {
                // On any exception the message is printed and the empty string is returned instead
                // of a name.
                Console.WriteLine("\n {0}", excp.Message);
                return "";
            }
        }
    }
}
