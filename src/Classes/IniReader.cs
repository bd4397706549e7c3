/*
 * Reads single values from an INI file through the Win32 GetPrivateProfileString call and converts
 * them to string, bool, int or double. Each ReadIniValue overload gets the raw text and a success
 * flag from GetIniString and returns the caller's default when nothing was read. Otherwise it
 * parses the text, so text that does not parse throws rather than falling back to the default.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace OSDiag.Classes
{
    public static class IniReader
    {
        #region private methodes
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDefault,
                                                          StringBuilder retVal, int iSize, string strFilepath);
        #endregion

        #region public methodes
        public static string ReadIniValue(string strFilepath, string strSection, string strKey, string strDefault)
        {
            bool bReadSuccess = false;
            string strResult = GetIniString(strFilepath, strSection, strKey, ref bReadSuccess);

            if (bReadSuccess == false)
                return strDefault;

            return strResult;
        }
        public static bool ReadIniValue(string strFilepath, string strSection, string strKey, bool bDefault)
        {
            bool bReadSuccess = false;
            string strResult = GetIniString(strFilepath, strSection, strKey, ref bReadSuccess);

            if (bReadSuccess == false)
                return bDefault;

            // Only text that parses to 1 gives true; 0 or 2 gives false, and text such as "true"
            // makes int.Parse throw.
            if (int.Parse(strResult) == 1)
                return true;
            else
                return false;
        }
        public static int ReadIniValue(string strFilepath, string strSection, string strKey, int iDefault)
        {
            bool bReadSuccess = false;
            string strResult = GetIniString(strFilepath, strSection, strKey, ref bReadSuccess);

            if (bReadSuccess == false)
                return iDefault;

            return int.Parse(strResult);
        }
        public static double ReadIniValue(string strFilepath, string strSection, string strKey, double dblDefault)
        {
            bool bReadSuccess = false;
            string strResult = GetIniString(strFilepath, strSection, strKey, ref bReadSuccess);

            if (bReadSuccess == false)
                return dblDefault;

            // double.Parse follows the current culture's decimal separator.
            return double.Parse(strResult);
        }
        private static string GetIniString(string strFilepath, string strSection, string strKey, ref bool bReadSuccess)
        {
            StringBuilder strRetval = new StringBuilder(255);
            // The call returns the number of characters copied. With an empty default, a missing
            // key and a key with an empty value both give 0 and so count as not read, and longer
            // values are cut to fit the buffer.
            int iRetval = GetPrivateProfileString(strSection, strKey, "", strRetval, 255, strFilepath);

            if (iRetval == 0)
                bReadSuccess = false;
            else
                bReadSuccess = true;

            return strRetval.ToString();
        }
        #endregion
    }
}
