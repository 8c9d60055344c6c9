/*
 * Declares string encryption and decryption as a pair of string-to-string calls.
 */
namespace NorneFen
{
    public interface IStringCryptor
    {
        string Encrypt(string value);
        string Decrypt(string value);
    }
}
