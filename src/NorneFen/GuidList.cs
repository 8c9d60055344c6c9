using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public struct GuidList
	{
		private Guid[] mGuids;

		/// <summary>
		/// guids 생성자, 구조체라서 초기화가 배열 생성이 되지 않아 constructor로 생성
		/// 배열이 필요없는 경우 constructor 호출하지 않음으로 필드 초기화가 없는 일반적인 형태로 생성가능
		/// </summary>
		/// <param name="guids">guid list</param>
		public GuidList(params Guid[] guids)
		{
			this.mGuids = new Guid[guids.Length];
			if (guids.Length > 0)
			{
				guids.CopyTo(this.guids, 0);
			}
		}
		/// <summary>
		/// byte array로 guids initialize;
		/// empty guid는 0으로 표시 되어 있으므로, 0을 만나면 empty guid 추가
		/// 1을 만나면 이어지는 16bytes를 GUID로 구성
		/// </summary>
		/// <param name="value">to change bytes representation</param>                
        public GuidList(byte[] value)
		{
			List<Guid> listGuids = new List<Guid>();

			for (int i = 0; i < value.Length; i++)
			{
				// Only byte 0 marks an empty guid; any other byte is read as the start of a
				// 16-byte guid.
				if (value[i] == 0)
					listGuids.Add(Guid.Empty);
				else
				{
					//다음 16바이트를 guid로
					i++;
					byte[] guidValue = new byte[16];
					// If fewer than 16 bytes remain, the rest of guidValue stays zero.
					for (int j = 0; j < 16 && i < value.Length; i++, j++)
						guidValue[j] = value[i];

					// The inner loop leaves i one past the last copied byte, and the outer loop
					// increments again, so step back one.
					i--;//loop에서 다시++을 함
					listGuids.Add(new Guid(guidValue));
				}
			}

			this.mGuids = listGuids.ToArray();
		}
        
        /// <summary>
        /// ':'로 구분된 guid 문자열로 guids initialize
        /// </summary>
		public GuidList(string value)
		{
			string[] vals = value.Split(":".ToCharArray());
			mGuids = new Guid[vals.Length];

			for (int i = 0; i < vals.Length; i++)
				guids[i] = new Guid(vals[i]);
		}

		public Guid[] guids
		{
			get
			{
				// A default struct has a null array; treating it as empty makes Empty equal to a
				// list built from zero guids.
				if (this.mGuids == null)
					this.mGuids = new Guid[0];
				return mGuids;
			}
		}

		public Guid guid1
		{
			get { return (guids.Length > 0) ? guids[0] : Guid.Empty; }
		}

		public Guid guid2
		{
			get { return (guids.Length > 1) ? guids[1] : Guid.Empty; }
		}

		public Guid guid3
		{
			get { return (guids.Length > 2) ? guids[2] : Guid.Empty; }
		}

		public static readonly GuidList Empty = default(GuidList);

		public static bool operator ==(GuidList me, GuidList other)
		{
			if (me.guids.Length != other.guids.Length)
				return false;

			for (int i = 0; i < me.guids.Length; i++)
				if (me.guids[i] != other.guids[i])
					return false;

			return true;
		}

		public static bool operator !=(GuidList me, GuidList other)
		{
			return !(me == other);
		}


		public override bool Equals(object obj)
		{
			if ((obj == null) ||
				 (obj.GetType() != typeof(GuidList)))
				return false;

			return (this == (GuidList)obj);
		}

		public override int GetHashCode()
		{
			int hash = 0;

			// Equal lists give equal sums, which keeps this consistent with the == operator.
			for (int i = 0; i < guids.Length; i++)
				hash += guids[i].GetHashCode();

			return hash;
		}

		//! Convert the GuidList to bytes
		public byte[] ToByteArray()
		{
			List<byte> buffer = new List<byte>();

			for (int i = 0; i < guids.Length; i++)
			{
				if (guids[i] == Guid.Empty)
					buffer.Add(0);
				else
				{
					buffer.Add(1);
					// A non-empty guid costs 17 bytes, so [Empty, g] encodes to 1 + 17 = 18 bytes.
					buffer.AddRange(guids[i].ToByteArray());
				}
			}

			return buffer.ToArray();
		}

		public override string ToString()
		{
			string result = string.Empty;

			for (int i = 0; i < guids.Length; i++)
			{
				if (result.Length > 0)
					result += ":";
				result += guids[i].ToString();
			}

			return result;
		}

	}
}
