// Stand-in for the dental host program's CDT.dll, its password decrypter (the real one is not
// here). The stand-in's MySQLPassHash is the password's UTF-8 bytes in Base64.
using System;
using System.Text;

namespace CDT
{
    public class Class1
    {
        public static bool Decrypt(string encrypted, ref string decrypted)
        {
            try
            {
                decrypted = Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));
                return true;
            }
            catch (FormatException)
            {
                decrypted = "";
                return false;
            }
        }
    }
}
