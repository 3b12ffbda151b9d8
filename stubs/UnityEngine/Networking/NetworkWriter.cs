// Stand-in for the engine's old multiplayer NetworkWriter/NetworkReader: little-endian binary, packed
// unsigned integers (one byte up to 240, growing to nine bytes), strings as a ushort byte count plus UTF-8,
// engine objects as their netId (resolved back through the local object table on read).
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public partial class NetworkWriter
	{
		byte[] m_Buffer;
		int m_Pos;

		public NetworkWriter() { m_Buffer = new byte[64]; }
		public NetworkWriter(byte[] buffer) { m_Buffer = buffer; }

		public short Position { get { return (short)m_Pos; } }
		public void SeekZero() { m_Pos = 0; }
		public byte[] ToArray() { byte[] r = new byte[m_Pos]; Array.Copy(m_Buffer, r, m_Pos); return r; }
		/// <summary>
		/// Returns a copy trimmed to the written bytes. The engine's AsArray hands back the whole
		/// internal buffer, whose length can exceed Position.
		/// </summary>
		public byte[] AsArray() { return ToArray(); }
		internal byte[] AsArraySegment() { return ToArray(); }

		void Put(byte b)
		{
			if (m_Pos == m_Buffer.Length) Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
			m_Buffer[m_Pos++] = b;
		}
		void PutLE(ulong v, int count) { for (int i = 0; i < count; i++) Put((byte)(v >> (8 * i))); }

		public void StartMessage(short msgType) { SeekZero(); Write((short)0); Write(msgType); }
		// Patches the leading ushort with the size of what follows the 4-byte header.
		public void FinishMessage()
		{
			ushort size = (ushort)(m_Pos - 4);
			m_Buffer[0] = (byte)size; m_Buffer[1] = (byte)(size >> 8);
		}

		public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }
		public void WritePackedUInt64(ulong value)
		{
			if (value <= 240) { Put((byte)value); return; }
			if (value <= 2287) { Put((byte)((value - 240) / 256 + 241)); Put((byte)((value - 240) % 256)); return; }
			if (value <= 67823) { Put(249); Put((byte)((value - 2288) / 256)); Put((byte)((value - 2288) % 256)); return; }
			int n = value <= 0xFFFFFF ? 3 : value <= 0xFFFFFFFF ? 4 : value <= 0xFFFFFFFFFF ? 5 : value <= 0xFFFFFFFFFFFF ? 6 : value <= 0xFFFFFFFFFFFFFF ? 7 : 8;
			Put((byte)(247 + n));
			PutLE(value, n);
		}

		public void Write(byte value) { Put(value); }
		public void Write(sbyte value) { Put((byte)value); }
		public void Write(bool value) { Put((byte)(value ? 1 : 0)); }
		public void Write(char value) { PutLE(value, 2); }
		public void Write(short value) { PutLE((ushort)value, 2); }
		public void Write(ushort value) { PutLE(value, 2); }
		public void Write(int value) { PutLE((uint)value, 4); }
		public void Write(uint value) { PutLE(value, 4); }
		public void Write(long value) { PutLE((ulong)value, 8); }
		public void Write(ulong value) { PutLE(value, 8); }
		public void Write(float value) { PutLE((uint)BitConverter.SingleToInt32Bits(value), 4); }
		public void Write(double value) { PutLE((ulong)BitConverter.DoubleToInt64Bits(value), 8); }
		public void Write(decimal value) { foreach (int b in decimal.GetBits(value)) Write(b); }
		public void Write(string value)
		{
			if (value == null) { Write((ushort)0); return; }
			byte[] b = Encoding.UTF8.GetBytes(value);
			if (b.Length >= 32768) throw new IndexOutOfRangeException("Serialize(string) too long: " + b.Length);
			Write((ushort)b.Length);
			foreach (byte x in b) Put(x);
		}
		public void Write(byte[] buffer, int count) { Write(buffer, 0, count); }
		public void Write(byte[] buffer, int offset, int count) { for (int i = 0; i < count; i++) Put(buffer[offset + i]); }
		public void WriteBytesAndSize(byte[] buffer, int count)
		{
			if (buffer == null || count == 0) { Write((ushort)0); return; }
			Write((ushort)count); Write(buffer, 0, count);
		}
		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null) { Write((ushort)0); return; }
			WriteBytesAndSize(buffer, buffer.Length);
		}

		public void Write(Vector2 v) { Write(v.x); Write(v.y); }
		public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
		public void Write(Vector4 v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
		public void Write(Quaternion q) { Write(q.x); Write(q.y); Write(q.z); Write(q.w); }
		public void Write(Color c) { Write(c.r); Write(c.g); Write(c.b); Write(c.a); }
		public void Write(Color32 c) { Put(c.r); Put(c.g); Put(c.b); Put(c.a); }
		public void Write(Rect r) { Write(r.x); Write(r.y); Write(r.width); Write(r.height); }
		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }
		public void Write(NetworkIdentity value) { Write(value != null ? value.netId : NetworkInstanceId.Zero); }
		public void Write(Transform value) { Write(value != null ? value.GetComponent<NetworkIdentity>() : null); }
		public void Write(GameObject value) { Write(value != null ? value.GetComponent<NetworkIdentity>() : null); }
		public void Write(MessageBase msg) { msg.Serialize(this); }
	}

	public partial class NetworkReader
	{
		readonly byte[] m_Buffer;
		int m_Pos;

		public NetworkReader() : this(new byte[0]) { }
		public NetworkReader(byte[] buffer) { m_Buffer = buffer; }
		public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

		public uint Position { get { return (uint)m_Pos; } }
		public int Length { get { return m_Buffer.Length; } }
		public void SeekZero() { m_Pos = 0; }

		public byte ReadByte()
		{
			if (m_Pos >= m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range");
			return m_Buffer[m_Pos++];
		}
		ulong GetLE(int count) { ulong v = 0; for (int i = 0; i < count; i++) v |= (ulong)ReadByte() << (8 * i); return v; }

		public uint ReadPackedUInt32()
		{
			ulong v = ReadPackedUInt64();
			if (v > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + v);
			return (uint)v;
		}
		public ulong ReadPackedUInt64()
		{
			byte a0 = ReadByte();
			if (a0 < 241) return a0;
			byte a1 = ReadByte();
			if (a0 <= 248) return 240 + 256 * (ulong)(a0 - 241) + a1;
			if (a0 == 249) return 2288 + 256 * (ulong)a1 + ReadByte();
			return a1 | (GetLE(a0 - 248) << 8);
		}

		public sbyte ReadSByte() { return (sbyte)ReadByte(); }
		public bool ReadBoolean() { return ReadByte() != 0; }
		public char ReadChar() { return (char)GetLE(2); }
		public short ReadInt16() { return (short)GetLE(2); }
		public ushort ReadUInt16() { return (ushort)GetLE(2); }
		public int ReadInt32() { return (int)GetLE(4); }
		public uint ReadUInt32() { return (uint)GetLE(4); }
		public long ReadInt64() { return (long)GetLE(8); }
		public ulong ReadUInt64() { return GetLE(8); }
		public float ReadSingle() { return BitConverter.Int32BitsToSingle((int)GetLE(4)); }
		public double ReadDouble() { return BitConverter.Int64BitsToDouble((long)GetLE(8)); }
		public decimal ReadDecimal() { return new decimal(new[] { ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32() }); }
		public string ReadString()
		{
			ushort n = ReadUInt16();
			if (n == 0) return "";
			string s = Encoding.UTF8.GetString(m_Buffer, m_Pos, n);
			m_Pos += n;
			return s;
		}
		public byte[] ReadBytes(int count)
		{
			byte[] r = new byte[count];
			for (int i = 0; i < count; i++) r[i] = ReadByte();
			return r;
		}
		public byte[] ReadBytesAndSize() { ushort n = ReadUInt16(); return n == 0 ? new byte[0] : ReadBytes(n); }

		public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }
		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public Vector4 ReadVector4() { return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public Color ReadColor() { return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public Color32 ReadColor32() { return new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte()); }
		public Rect ReadRect() { return new Rect(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }
		public GameObject ReadGameObject() { return NetworkIdentity.FindLocal(ReadNetworkId()); }
		public Transform ReadTransform() { GameObject go = ReadGameObject(); return go != null ? go.transform : null; }
		public NetworkIdentity ReadNetworkIdentity() { GameObject go = ReadGameObject(); return go != null ? go.GetComponent<NetworkIdentity>() : null; }
		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { TMsg m = new TMsg(); m.Deserialize(this); return m; }
	}
}
