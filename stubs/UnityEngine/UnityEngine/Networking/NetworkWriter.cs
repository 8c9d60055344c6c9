// Stand-in for Unity's UnityEngine.Networking.NetworkWriter (the old networking layer): writes
// numbers little-endian into a byte buffer that grows as needed, framed as a message behind a
// 4-byte header (the payload's length, then the message type, two bytes each). Only what
// src/NorneFen/CryptionManager.cs calls is here: it reads each value back from offset 4.
using System;
using System.Buffers.Binary;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		const int HeaderSize = 4;

		byte[] mBuffer = new byte[64];
		int mPosition;

		/// <summary>
		/// Starts over at the front of the buffer with a message header; the length in it is
		/// filled in by FinishMessage.
		/// </summary>
		public void StartMessage(short msgType)
		{
			mPosition = 0;
			Write((ushort)0);
			Write(msgType);
		}

		/// <summary>
		/// Writes the length of what was written since StartMessage into the header.
		/// </summary>
		public void FinishMessage()
		{
			BinaryPrimitives.WriteUInt16LittleEndian(mBuffer.AsSpan(0, 2), (ushort)(mPosition - HeaderSize));
		}

		/// <summary>
		/// The writer's own buffer, not a copy: it holds the last message from offset 0 and may be
		/// longer than what was written, and the next write changes it.
		/// </summary>
		public byte[] AsArray()
		{
			return mBuffer;
		}

		/// <summary>
		/// A char takes one byte, its low 8 bits.
		/// </summary>
		public void Write(char value)
		{
			Reserve(1)[0] = (byte)value;
		}

		public void Write(short value)
		{
			BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), value);
		}

		public void Write(ushort value)
		{
			BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);
		}

		public void Write(int value)
		{
			BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
		}

		public void Write(uint value)
		{
			BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);
		}

		public void Write(long value)
		{
			BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), value);
		}

		public void Write(ulong value)
		{
			BinaryPrimitives.WriteUInt64LittleEndian(Reserve(8), value);
		}

		public void Write(float value)
		{
			BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
		}

		public void Write(double value)
		{
			BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), value);
		}

		// The next count bytes at the write position, growing the buffer if they do not fit.
		Span<byte> Reserve(int count)
		{
			if (mPosition + count > mBuffer.Length)
			{
				Array.Resize(ref mBuffer, Math.Max(mBuffer.Length * 2, mPosition + count));
			}
			Span<byte> span = mBuffer.AsSpan(mPosition, count);
			mPosition += count;
			return span;
		}
	}
}
