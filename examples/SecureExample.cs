/*
 * Prints the text, Secure's encryption of it, and the decryption of that encryption, so the first
 * and last lines can be compared.
 */
using System;
using meltaNo;

namespace Examples
{
    /// <summary>secure [TEXT]: Secure's EncryptString and DecryptString as a pair.</summary>
    static class SecureExample
    {
        public static void Run(string[] args)
        {
            string text = args.Length > 1 ? args[1] : "Printer Counters";
            string encrypted = Secure.EncryptString(text);
            Console.WriteLine("Text:      " + text);
            Console.WriteLine("Encrypted: " + encrypted);
            Console.WriteLine("Decrypted: " + Secure.DecryptString(encrypted));
        }
    }
}
