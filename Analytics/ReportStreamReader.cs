using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Analytics
{
	/// <summary>
	/// A wrapper class around a BinaryReader
	/// that lets you read primitive C# types (such as int, float, double, and string)
	/// in binary from the stream.
	/// </summary>
	internal class ReportStreamReader
	{
		private BinaryReader reader;

		/// <summary>
		/// Creates a new reader over the input stream given.
		/// </summary>
		/// <param name="stream">The input stream what you wish to read in binary format.</param>
		public ReportStreamReader(Stream stream)
		{
			reader = new BinaryReader(stream);
		}

		/// <summary>
		/// Reads a signed byte from the stream.
		/// </summary>
		/// <returns>The signed byte value</returns>
		public sbyte ReadSByte()
		{
			sbyte value = reader.ReadSByte();

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480)
							   + value.GetType() + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a boolean from the stream.
		/// </summary>
		/// <returns>The boolean value</returns>
		public bool ReadBoolean()
		{
			// Reads a single byte; any nonzero value is true.
			bool value = System.BitConverter.ToBoolean(reader.ReadBytes(1), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a unsigned 16-bit integer (UInt16) from the stream.
		/// </summary>
		/// <returns>The unsigned 16-bit value</returns>
		public ushort ReadUInt16()
		{
			// If the stream ends early, ReadBytes returns fewer bytes and BitConverter throws.
			ushort value = System.BitConverter.ToUInt16(SwapBytes(reader.ReadBytes(2),
			                                        System.BitConverter.IsLittleEndian), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a signed 32-bit integer (Int32) from the stream.
		/// </summary>
		/// <returns>The signed 32-bit value</returns>
		public int ReadInt32()
		{
			// Example: the stream bytes 00 00 01 00 read as 256 on any host.
			int value = System.BitConverter.ToInt32(SwapBytes(reader.ReadBytes(4),
			                                    System.BitConverter.IsLittleEndian), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a signed 32-bit float (single) from the stream.
		/// </summary>
		/// <returns>The signed 32-bit value</returns>
		public float ReadSingle()
		{
			float value = System.BitConverter.ToSingle(SwapBytes(reader.ReadBytes(4),
			                                       System.BitConverter.IsLittleEndian), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a signed 64-bit integer (Int64) from the stream.
		/// </summary>
		/// <returns>The signed 64-bit value</returns>
		public long ReadInt64()
		{
			long value = System.BitConverter.ToInt64(SwapBytes(reader.ReadBytes(8),
			                                     System.BitConverter.IsLittleEndian), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a signed 64-bit float (double) from the stream.
		/// </summary>
		/// <returns>The signed 64-bit value</returns>
		public double ReadDouble()
		{
			double value = System.BitConverter.ToDouble(SwapBytes(reader.ReadBytes(8), System.BitConverter.IsLittleEndian), 0);

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2480) + value.GetType()
							   + StringLookup.GetString(2483)));

			return value;
		}

		/// <summary>
		/// Reads a 2-byte unsigned short value representing the amount of bytes that is to be read from the stream in a string of UTF8 bytes.
		/// </summary>
		/// <returns>The string representation in UTF8 encoding.</returns>
		public string ReadString()
		{
			string value = null;
			UTF8Encoding encoding = new UTF8Encoding();
			// The prefix counts UTF-8 bytes, not characters. For example, "hé" has a prefix of 3.
			ushort length = ReadUInt16();

			// A length of 0 gives null, so both null and empty strings read back as null.
			if (length > 0)
				value = new string(encoding.GetChars(reader.ReadBytes(length)));

			Logger.Log(Logger.LogLevel.Debug, (value + StringLookup.GetString(2486)));

			return value;
		}

		/// <summary>
		/// Reads a signed 64-bit value from the stream and converts it to a C# DateTime in local time.
		/// </summary>
		public System.DateTime ReadDateTime()
		{
			long milliseconds = ReadInt64();

			// the value is the number of milliseconds since January 1st, 1970
			System.DateTime epoch = new System.DateTime(1970, 1, 1);
			System.DateTime universalTime = epoch.Add(System.TimeSpan.FromMilliseconds(milliseconds));
			System.DateTime localTime = universalTime.ToLocalTime();

			return localTime;
		}

		/// <summary>
		/// Reads an object that is able to be serialized (type provided as a generic). A boolean read first
		/// tells whether an object follows in the stream.
		/// </summary>
		/// <typeparam name="T">The serializable type.</typeparam>
		/// <returns>The object read from the stream, or the default value if nothing was read from the stream.</returns>
		public T ReadObject<T>() where T : IReportSerializable
		{
			// The leading flag must mirror WriteObject: false means nothing else was written for
			// this object.
			if (ReadBoolean())
			{
				T item = System.Activator.CreateInstance<T>();
				item.ReadFromStream(this);
				return item;
			}

			return default(T);
		}

		/// <summary>
		/// Reads a list of objects that are capable of being serialized (type provided as a generic) from the
		/// input stream, and deserializes them from the stream.
		/// </summary>
		/// <typeparam name="T">The serializable type.</typeparam>
		/// <returns>The list of deserialized objects that were read from the stream.</returns>
		public List<T> ReadList<T>() where T : IReportSerializable
		{
			List<T> list = new List<T>();

			// The count is 16 bits and items carry no null flag, unlike ReadObject.
			for (int count = ReadUInt16(), i = 0; i < count; i++)
			{
				T item = System.Activator.CreateInstance<T>();
				item.ReadFromStream(this);

				list.Add(item);
			}

			return list;
		}

		/// <summary>
		/// Reads a List of events (type provided as a generic) from the stream provided by the constructor.
		/// 
		/// The sessionStartTime parameter is passed to each event read, as it identifies the session the events belong to.
		/// </summary>
		/// <typeparam name="T">The event type.</typeparam>
		/// <param name="sessionStartTime">The start time of the session the events belong to.</param>
		/// <returns>The list of objects read from the input stream.</returns>
		public List<T> ReadEventLogs<T>(System.DateTime sessionStartTime) where T : EventLog
		{
			List<T> list = new List<T>();

			int count = ReadUInt16();
			for (int i = 0; i < count; i++)
			{
				T item = System.Activator.CreateInstance<T>();
				// Set before ReadFromStream, so the value is already present while the event reads
				// itself.
				item.SessionStartTime = sessionStartTime;
				item.ReadFromStream(this);

				list.Add(item);
			}

			return list;
		}

		/// <summary>
		/// If the system is little endian, byte ordering is reversed, as values in the stream
		/// are stored in big endian byte order.
		/// </summary>
		/// <param name="bytes">The bytes to order.</param>
		/// <param name="reverse">Whether to reverse the bytes.</param>
		/// <returns>The ordered bytes.</returns>
		private byte[] SwapBytes(byte[] bytes, bool reverse)
		{
			// Reverses the array in place. Callers pass the fresh array from ReadBytes, so nothing
			// else shares it.
			if (reverse)
				System.Array.Reverse(bytes);

			return bytes;
		}
	}
}
