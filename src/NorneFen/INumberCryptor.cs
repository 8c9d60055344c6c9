/*
 * Declares paired byte encryption and decryption over a slice given by startIndex and byteCount.
 */
namespace NorneFen
{
    public interface INumberCryptor
    {
        byte[] Encrypt(byte[] value, int startIndex, int byteCount);
        byte[] Decrypt(byte[] value, int startIndex, int byteCount);
    }
}
