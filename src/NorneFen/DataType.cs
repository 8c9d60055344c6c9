namespace NorneFen
{
	/// <summary>
	/// Network parameter codes named after the kind of value they carry, for classes that send
	/// one value of each kind ([NetworkData(DataType.OBJECT, true)]). They are bytes, as
	/// NetworkDataAttribute takes them, and start at 21 like the classes' own NetworkData codes,
	/// above the template instance codes 11 to 14 that every instance inherits.
	/// </summary>
	public static class DataType
	{
		public const byte OBJECT = 21;
		public const byte BOOLEAN = 22;
		public const byte BYTE = 23;
		public const byte FLAG = 24;
	}
}
