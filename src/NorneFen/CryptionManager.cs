/*
 * Hides numeric values by storing them as scrambled ulongs. Each value is serialized to bytes,
 * passed through a byte-level cryptor, and the first eight bytes of the cryptor's output are read
 * back as a ulong; reading a value runs the same steps in reverse. CryptionManager is the static
 * entry point and forwards every Encrypt/ToX call to one cryptor picked at random from those
 * registered. When none is registered it falls back to NumberCryptor_Pass, which copies bytes
 * unchanged. NumberCryptorExtension does the byte work, writing the value into a shared
 * NetworkWriter message and handing the cryptor the bytes from offset 4. NumberCryptor_Bit is a
 * MonoBehaviour that registers itself in Awake and permutes the bits of each byte with a random
 * key made per instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
    public static class CryptionManager
    {
        /// <summary>
        /// Number cryptors registered through AddCryptor; NumberCryptor_Bit adds itself here in
        /// Awake.
        /// </summary>
        static List<INumberCryptor> mNumberCryptors = new List<INumberCryptor>();
        static List<IStringCryptor> mStringCryptors = new List<IStringCryptor>();

        /// <summary>
        /// Cached choice, null until the first Encrypt or ToX call. Only SelectNumberCryptor sets
        /// it, and only while it is null, so every later encode and decode goes through this same
        /// cryptor.
        /// </summary>
        static INumberCryptor mCurrentNumberCryptor = null;
        /// <summary>
        /// Fallback used when no number cryptor has been registered by the time of first use; it
        /// stays selected after that.
        /// </summary>
        static NumberCryptor_Pass mPassNumberCryptor = new NumberCryptor_Pass();
        static INumberCryptor currentNumberCryptor
        {
            get
            {
                // Selection happens on first access, so a cryptor registered after that first call
                // is never picked.
                if (mCurrentNumberCryptor == null) SelectNumberCryptor();
                return mCurrentNumberCryptor;
            }
        }

        static IStringCryptor mCurrentStringCryptor = null;

        public static void AddCryptor(INumberCryptor cryptor)
        {
            mNumberCryptors.Add(cryptor);
        }
        public static void AddCryptor(IStringCryptor cryptor)
        {
            mStringCryptors.Add(cryptor);
        }

        static void SelectNumberCryptor()
        {
            // Random.Range with int arguments excludes the upper bound, so with 3 registered
            // cryptors the index is 0, 1 or 2.
            if (mNumberCryptors.Count == 0) mCurrentNumberCryptor = mPassNumberCryptor;
            else mCurrentNumberCryptor = mNumberCryptors[Random.Range(0, mNumberCryptors.Count)];
        }


        /// <summary>
        /// Each Encrypt must be paired with the To method of the same type: the ulong holds only
        /// the scrambled bytes of that type's width, so a value encrypted as char must be read back
        /// with ToChar.
        /// </summary>
        public static ulong Encrypt(char value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static char ToChar(ulong value)
        {
            return currentNumberCryptor.ToChar(value);
        }

        public static ulong Encrypt(System.Int16 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.Int16 ToInt16(ulong value)
        {
            return currentNumberCryptor.ToInt16(value);
        }

        public static ulong Encrypt(System.UInt16 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.UInt16 ToUInt16(ulong value)
        {
            return currentNumberCryptor.ToUInt16(value);
        }

        /// <summary>
        /// Declared with this, so callers can write value.Encrypt() on an int and value.ToInt32()
        /// on a ulong without naming the class.
        /// </summary>
        public static ulong Encrypt(this System.Int32 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.Int32 ToInt32(this ulong value)
        {
            return currentNumberCryptor.ToInt32(value);
        }

        public static ulong Encrypt(System.UInt32 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.UInt32 ToUInt32(ulong value)
        {
            return currentNumberCryptor.ToUInt32(value);
        }

        public static ulong Encrypt(System.Int64 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.Int64 ToInt64(ulong value)
        {
            return currentNumberCryptor.ToInt64(value);
        }

        public static ulong Encrypt(System.UInt64 value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static System.UInt64 ToUInt64(ulong value)
        {
            return currentNumberCryptor.ToUInt64(value);
        }

        /// <summary>
        /// A float fills 4 of the 8 bytes; the cryptor zeroes the other 4, so the encrypted ulong
        /// is below 2^32.
        /// </summary>
        public static ulong Encrypt(float value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static float ToSingle(ulong value)
        {
            return currentNumberCryptor.ToSingle(value);
        }

        public static ulong Encrypt(double value)
        {
            return currentNumberCryptor.Encrypt(value);
        }
        public static double ToDouble(ulong value)
        {
            return currentNumberCryptor.ToDouble(value);
        }
    }

    /// <summary>
    /// Converts typed values to byte arrays for a cryptor and back, and provides the typed
    /// Encrypt/ToX overloads that CryptionManager forwards to.
    /// </summary>
    public static class NumberCryptorExtension
    {
        /// <summary>
        /// One writer shared by every GetBytes overload; each call starts a new message from the
        /// beginning of this writer.
        /// </summary>
        static UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();

        public static byte[] GetBytes(char value)
        {
            // StartMessage writes a four-byte header (length and message type) ahead of the value,
            // which is why every Encrypt and ToX below passes a start index of 4. FinishMessage
            // then fills in the length.
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(short value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(System.UInt16 value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(int value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(uint value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(long value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(System.UInt64 value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(float value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }
        public static byte[] GetBytes(double value)
        {
            writer.StartMessage(1);
            writer.Write(value);
            writer.FinishMessage();
            return writer.AsArray();
        }


        /// <summary>
        /// Byte counts match the type size: 2 for char and 16-bit, 4 for 32-bit and float, 8 for
        /// 64-bit and double. The result is read back as 8 bytes because the cryptor zeroes the
        /// rest of its buffer.
        /// </summary>
        public static ulong  Encrypt(this INumberCryptor cryptor, char value)
        {
            // Widened to UInt16 so GetBytes writes the char as a two-byte value, matching the byte
            // count of 2.
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes((System.UInt16)value), 4, 2), 0);
        }
        public static char ToChar(this INumberCryptor cryptor, ulong value)
        {
            // Decrypt runs over all 8 bytes of the ulong. The zero padding added at encryption
            // decrypts back to zeros, and BitConverter reads only the first 2 bytes at offset 0.
            return System.BitConverter.ToChar(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.Int16 value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 2), 0);
        }
        public static System.Int16 ToInt16(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToInt16(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.UInt16 value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 2), 0);
        }
        public static System.UInt16 ToUInt16(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToUInt16(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.Int32 value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 4), 0);
        }
        public static System.Int32 ToInt32(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToInt32(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.UInt32 value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 4), 0);
        }
        public static System.UInt32 ToUInt32(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToUInt32(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.Int64 value)
        {
            // 64-bit values fill all 8 bytes, so the cryptor leaves no zero padding.
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 8), 0);
        }
        public static System.Int64 ToInt64(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToInt64(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, System.UInt64 value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 8), 0);
        }
        public static System.UInt64 ToUInt64(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToUInt64(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, float value)
        {
            // Worked example: 1.5f sits at offsets 4..7 of the message. The cryptor writes its
            // scrambled bytes to 0..3 of its buffer and zeroes 4..7, and the ulong is read from
            // offset 0.
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 4), 0);
        }
        public static float ToSingle(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToSingle(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }

        public static ulong Encrypt(this INumberCryptor cryptor, double value)
        {
            return System.BitConverter.ToUInt64(cryptor.Encrypt(GetBytes(value), 4, 8), 0);
        }
        public static double ToDouble(this INumberCryptor cryptor, ulong value)
        {
            return System.BitConverter.ToDouble(cryptor.Decrypt(GetBytes(value), 4, 8), 0);
        }
    }

    /// <summary>
    /// Scrambles each byte by permuting its bits with a key made per instance on first use. The key
    /// lives only in memory, so an encrypted ulong can be read back only by this same instance
    /// during the same run.
    /// </summary>
    public class NumberCryptor_Bit : MonoBehaviour, INumberCryptor
    {
        /// <summary>
        /// Eight permutations of 0..7, one per byte position; entry [b][i] names the input bit that
        /// becomes output bit i of byte b.
        /// </summary>
        System.Collections.Generic.List<int[]> mEncryptionKey;

        [EditorButton]
        public bool testCryption;
        public void TestCryption()
        {
            // test convert
            for (int i = 0; i < 100; ++i)
            {
                System.Int32 value1 = Random.Range(System.Int32.MinValue, System.Int32.MaxValue);
                byte[] bytes1 = System.BitConverter.GetBytes(value1);

                float value2 = System.BitConverter.ToSingle(bytes1, 0);
                byte[] bytes2 = System.BitConverter.GetBytes(value2);

                for(int j = 0; j < bytes1.Length; ++j)
                {
                    if(bytes1[j] != bytes2[j])
                    {
                        LogMon.LogError("NOT MATCH int/float bytes !!!");
                    }
                }
            }

            // test float
            for (int i = 0; i < 100; ++i)
            {
                float pre = Random.Range(float.MinValue, float.MaxValue);
                ulong encryptoed = this.Encrypt(pre);
                float resumed = this.ToSingle(encryptoed);

                if (pre != resumed)
                {
                    LogMon.LogError("NumberCryptor_Bit.TestCryption() error : float not match (" + pre + " != " + resumed + ")\n" +
                        System.Convert.ToString(System.BitConverter.ToInt32(System.BitConverter.GetBytes(pre), 0), 2) + "\n" +
                        System.Convert.ToString(System.BitConverter.ToInt32(System.BitConverter.GetBytes(encryptoed), 0), 2) + "\n" +
                        System.Convert.ToString(System.BitConverter.ToInt32(System.BitConverter.GetBytes(resumed), 0), 2));
                }
            }

            // test double
            for (int i = 0; i < 100; ++i)
            {
                // Multiplies two floats so the value can exceed float range and uses all 8 bytes
                // of the double.
                double pre = Random.Range(float.MinValue, float.MaxValue) * Random.Range(float.MinValue, float.MaxValue);
                ulong encryptoed = this.Encrypt(pre);
                double resumed = this.ToDouble(encryptoed);

                if (pre != resumed)
                {
                    LogMon.LogError("NumberCryptor_Bit.TestCryption() error : double not match (" + pre + " != " + resumed + ")\n" +
                        System.Convert.ToString(System.BitConverter.ToInt64(System.BitConverter.GetBytes(pre), 0), 2) + "\n" +
                        System.Convert.ToString(System.BitConverter.ToInt64(System.BitConverter.GetBytes(encryptoed), 0), 2) + "\n" +
                        System.Convert.ToString(System.BitConverter.ToInt64(System.BitConverter.GetBytes(resumed), 0), 2));
                }
            }
        }

        protected virtual void Awake()
        {
            // For this instance to be eligible, registration must happen before the manager's
            // first Encrypt or ToX call.
            CryptionManager.AddCryptor(this);
        }

        void CheckKey()
        {
            // The key is built once, lazily, on the first Encrypt or Decrypt.
            if (mEncryptionKey != null) return;

            // make random key (0~7) for bit encryption
            mEncryptionKey = new List<int[]>();
            for (int byteIndex = 0; byteIndex < 8; ++byteIndex)
            {
                List<int> temp = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };

                mEncryptionKey.Add(new int[8]);
                for (int bitIndex = 0; bitIndex < 8; ++bitIndex)
                {
                    // Drawing from the remaining positions and then removing the one drawn yields
                    // a permutation, so each input bit is used exactly once and Decrypt can invert
                    // it. For example, drawing 5 first leaves 7 choices for the next bit.
                    int index = Random.Range(0, temp.Count);
                    mEncryptionKey[byteIndex][bitIndex] = temp[index];
                    temp.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Output buffer shared by Encrypt and Decrypt and returned by both. The next call
        /// overwrites it, so the extension methods read it at once with BitConverter.
        /// </summary>
        byte[] mTempBytes = new byte[8];
        byte[] INumberCryptor.Encrypt(byte[] value, int startIndex, int byteCount)
        {
            CheckKey();

            for (int byteIndex = 0; byteIndex < byteCount; ++byteIndex)
            {
                mTempBytes[byteIndex] = 0;

                for (int bitIndex = 0; bitIndex < 8; ++bitIndex)
                {
                    // Output bit i takes input bit key[b][i], and because the bits are disjoint,
                    // += acts as OR. Example: with key[0][0]=3, input byte 0x08 (only bit 3 set)
                    // gives output bit 0, i.e. 0x01.
                    mTempBytes[byteIndex] += (byte)(((value[startIndex + byteIndex] >> mEncryptionKey[byteIndex][bitIndex]) & 0x01) << (bitIndex));
                }
            }

            // remainder
            for(int i = byteCount; i < mTempBytes.Length; ++i)
            {
                // Zeroes bytes past byteCount, so a 2- or 4-byte value reads back as a ulong whose
                // upper bytes are 0.
                mTempBytes[i] = 0;
            }

            return mTempBytes;
        }
        byte[] INumberCryptor.Decrypt(byte[] value, int startIndex, int byteCount)
        {
            CheckKey();

            for (int byteIndex = 0; byteIndex < byteCount; ++byteIndex)
            {
                mTempBytes[byteIndex] = 0;

                for (int bitIndex = 0; bitIndex < 8; ++bitIndex)
                {
                    // Inverse of Encrypt: input bit i goes back to bit key[b][i]. Continuing the
                    // example, 0x01 puts bit 0 back at bit 3, giving 0x08.
                    mTempBytes[byteIndex] += (byte)(((value[startIndex + byteIndex] >> bitIndex) & 0x01) << (mEncryptionKey[byteIndex][bitIndex]));
                }
            }

            return mTempBytes;
        }
    }

    /// <summary>
    /// Copies bytes unchanged into its own 8-byte buffer; CryptionManager uses it when no cryptor
    /// is registered.
    /// </summary>
    public class NumberCryptor_Pass : INumberCryptor
    {
        byte[] mTempBytes = new byte[8];
        byte[] INumberCryptor.Encrypt(byte[] value, int startIndex, int byteCount)
        {
            for (int byteIndex = 0; byteIndex < byteCount; ++byteIndex)
            {
                mTempBytes[byteIndex] = (value[startIndex + byteIndex]);
            }

            // remainder
            for (int i = byteCount; i < mTempBytes.Length; ++i)
            {
                mTempBytes[i] = 0;
            }

            return mTempBytes;
        }
        byte[] INumberCryptor.Decrypt(byte[] value, int startIndex, int byteCount)
        {
            for (int byteIndex = 0; byteIndex < byteCount; ++byteIndex)
            {
                mTempBytes[byteIndex] = (value[startIndex + byteIndex]);
            }

            // remainder
            for (int i = value.Length; i < mTempBytes.Length; ++i)
            {
                mTempBytes[i] = 0;
            }

            return mTempBytes;
        }
    }
}
