// A small working replacement for the Lidgren.Network library (not Lidgren itself): the bit-packed message
// buffer. Values are written least significant bit first; a bool takes one bit, a string a 7-bit variable
// length then its UTF-8 bytes, an IPEndPoint its address length, address bytes and a 16-bit port.
using System;
using System.Net;
using System.Text;

namespace Lidgren.Network
{
    public class NetException : Exception
    {
        public NetException(string message) : base(message) { }
    }

    public class NetBuffer
    {
        byte[] _data = new byte[16];
        int _lengthBits;

        public NetBuffer() { }

        internal NetBuffer(byte[] data, int lengthBits)
        {
            _data = data;
            _lengthBits = lengthBits;
        }

        /// <summary>
        /// Data is internal here, whereas Lidgren's NetBuffer exposes Data as a public property
        /// with a setter.
        /// </summary>
        internal byte[] Data { get { return _data; } }
        public int LengthBits { get { return _lengthBits; } }
        public int LengthBytes { get { return (_lengthBits + 7) / 8; } }
        /// <summary>The read position, in bits.</summary>
        public int Position { get; set; }

        void WriteBits(ulong value, int count)
        {
            int needed = (_lengthBits + count + 7) / 8;
            if (needed > _data.Length)
                Array.Resize(ref _data, Math.Max(needed, _data.Length * 2));
            for (int i = 0; i < count; i++, _lengthBits++)
            {
                int mask = 1 << (_lengthBits & 7);
                if ((value >> i & 1) != 0) _data[_lengthBits >> 3] |= (byte)mask;
                else _data[_lengthBits >> 3] &= (byte)~mask;
            }
        }

        ulong PeekBits(int count)
        {
            if (Position + count > _lengthBits)
                throw new NetException("Trying to read past the buffer size");
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                int bit = Position + i;
                value |= (ulong)(_data[bit >> 3] >> (bit & 7) & 1) << i;
            }
            return value;
        }

        ulong ReadBits(int count)
        {
            ulong value = PeekBits(count);
            Position += count;
            return value;
        }

        public void Write(bool value) { WriteBits(value ? 1UL : 0UL, 1); }
        public void Write(byte value) { WriteBits(value, 8); }
        public void Write(sbyte value) { WriteBits((byte)value, 8); }
        public void Write(short value) { WriteBits((ushort)value, 16); }
        public void Write(ushort value) { WriteBits(value, 16); }
        public void Write(int value) { WriteBits((uint)value, 32); }
        public void Write(uint value) { WriteBits(value, 32); }
        public void Write(long value) { WriteBits((ulong)value, 64); }
        public void Write(ulong value) { WriteBits(value, 64); }
        public void Write(float value) { WriteBits((uint)BitConverter.SingleToInt32Bits(value), 32); }
        public void Write(double value) { WriteBits((ulong)BitConverter.DoubleToInt64Bits(value), 64); }

        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteVariableUInt32((uint)bytes.Length);
            foreach (var b in bytes) Write(b);
        }

        public void Write(IPEndPoint value)
        {
            var address = value.Address.GetAddressBytes();
            Write((byte)address.Length);
            foreach (var b in address) Write(b);
            Write((ushort)value.Port);
        }

        void WriteVariableUInt32(uint value)
        {
            do
            {
                byte part = (byte)(value & 0x7f);
                value >>= 7;
                Write((byte)(value != 0 ? part | 0x80 : part));
            } while (value != 0);
        }

        public bool ReadBoolean() { return ReadBits(1) != 0; }
        public byte ReadByte() { return (byte)ReadBits(8); }
        public sbyte ReadSByte() { return (sbyte)ReadBits(8); }
        public short ReadInt16() { return (short)ReadBits(16); }
        public short PeekInt16() { return (short)PeekBits(16); }
        public ushort ReadUInt16() { return (ushort)ReadBits(16); }
        public int ReadInt32() { return (int)ReadBits(32); }
        public uint ReadUInt32() { return (uint)ReadBits(32); }
        public long ReadInt64() { return (long)ReadBits(64); }
        public ulong ReadUInt64() { return ReadBits(64); }
        public float ReadFloat() { return BitConverter.Int32BitsToSingle((int)ReadBits(32)); }
        public double ReadDouble() { return BitConverter.Int64BitsToDouble((long)ReadBits(64)); }

        public string ReadString()
        {
            uint length = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (shift > 28) throw new NetException("Bad string length");
                byte part = ReadByte();
                length |= (uint)(part & 0x7f) << shift;
                if ((part & 0x80) == 0) break;
            }
            if ((long)length * 8 > LengthBits - Position)
                throw new NetException("String length " + length + " exceeds message size");
            var bytes = new byte[length];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = ReadByte();
            return Encoding.UTF8.GetString(bytes);
        }

        public IPEndPoint ReadIPEndPoint()
        {
            var address = new byte[ReadByte()];
            for (int i = 0; i < address.Length; i++) address[i] = ReadByte();
            return new IPEndPoint(new IPAddress(address), ReadUInt16());
        }
    }

    public enum NetMessageType { Connect, Data }

    /// <summary>
    /// Only three kinds of incoming message exist in this stub; Lidgren's enum has many more, such
    /// as ConnectionApproval, WarningMessage and DebugMessage, and this stub never produces them.
    /// </summary>
    public enum NetIncomingMessageType { ErrorMessage, StatusChanged, Data }

    public sealed class NetOutgoingMessage : NetBuffer
    {
        internal NetOutgoingMessage(NetMessageType type) { MessageType = type; }
        internal NetMessageType MessageType { get; private set; }
    }

    public sealed class NetIncomingMessage : NetBuffer
    {
        internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, int lengthBits, NetConnection sender) : base(data, lengthBits)
        {
            MessageType = type;
            SenderConnection = sender;
        }

        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }
    }
}
