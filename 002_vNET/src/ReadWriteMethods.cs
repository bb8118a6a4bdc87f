/*
 * Registers a reader and a writer with RPCManager for each supported value type, its array and its
 * List, so RPC arguments can be turned into Lidgren message bits and back. Scalars map straight
 * onto Lidgren's own Read and Write calls. Arrays are sent as an Int32 count followed by each
 * element, and lists reuse the array path through ToArray and ToList, so lists and arrays share
 * one wire layout. Readers return boxed objects and writers take object, so each casts to its
 * exact type. ReadCount checks every count against the bits left before anything is allocated.
 */
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;

namespace vNET
{
    /// <summary>
    /// Static serializer pairs in which each reader mirrors its writer bit for bit.
    /// </summary>
    internal class ReadWriteMethods
    {
        /// <summary>
        /// Each call pairs a reader and a writer for one exact type, so List&lt;int&gt; and int[]
        /// are registered separately even though they share a wire format. Adding a type means
        /// adding both methods here. Changing one side of a pair without the other misaligns every
        /// field that follows in the message.
        /// </summary>
        internal static void RegisterReadWriteMethods()
        {
            RPCManager.AddReadAndWriteMethods<Vector3>(ReadVector3, WriteVector3);
            RPCManager.AddReadAndWriteMethods<Vector3[]>(ReadVector3Array, WriteVector3Array);
            RPCManager.AddReadAndWriteMethods<List<Vector3>>(ReadVector3List, WriteVector3List);
            RPCManager.AddReadAndWriteMethods<Quaternion>(ReadQuaternion, WriteQuaternion);
            RPCManager.AddReadAndWriteMethods<Quaternion[]>(ReadQuaternionArray, WriteQuaternionArray);
            RPCManager.AddReadAndWriteMethods<List<Quaternion>>(ReadQuaternionList, WriteQuaternionList);
            RPCManager.AddReadAndWriteMethods<bool>(ReadBoolean, WriteBoolean);
            RPCManager.AddReadAndWriteMethods<bool[]>(ReadBooleanArray, WriteBooleanArray);
            RPCManager.AddReadAndWriteMethods<List<bool>>(ReadBooleanList, WriteBooleanList);
            RPCManager.AddReadAndWriteMethods<byte>(ReadByte, WriteByte);
            RPCManager.AddReadAndWriteMethods<byte[]>(ReadByteArray, WriteByteArray);
            RPCManager.AddReadAndWriteMethods<List<byte>>(ReadByteList, WriteByteList);
            RPCManager.AddReadAndWriteMethods<sbyte>(ReadSByte, WriteSByte);
            RPCManager.AddReadAndWriteMethods<sbyte[]>(ReadSByteArray, WriteSByteArray);
            RPCManager.AddReadAndWriteMethods<List<sbyte>>(ReadSByteList, WriteSByteList);
            RPCManager.AddReadAndWriteMethods<short>(ReadInt16, WriteInt16);
            RPCManager.AddReadAndWriteMethods<short[]>(ReadInt16Array, WriteInt16Array);
            RPCManager.AddReadAndWriteMethods<List<short>>(ReadInt16List, WriteInt16List);
            RPCManager.AddReadAndWriteMethods<ushort>(ReadUInt16, WriteUInt16);
            RPCManager.AddReadAndWriteMethods<ushort[]>(ReadUInt16Array, WriteUInt16Array);
            RPCManager.AddReadAndWriteMethods<List<ushort>>(ReadUInt16List, WriteUInt16List);
            RPCManager.AddReadAndWriteMethods<int>(ReadInt32, WriteInt32);
            RPCManager.AddReadAndWriteMethods<int[]>(ReadInt32Array, WriteInt32Array);
            RPCManager.AddReadAndWriteMethods<List<int>>(ReadInt32List, WriteInt32List);
            RPCManager.AddReadAndWriteMethods<uint>(ReadUInt32, WriteUInt32);
            RPCManager.AddReadAndWriteMethods<uint[]>(ReadUInt32Array, WriteUInt32Array);
            RPCManager.AddReadAndWriteMethods<List<uint>>(ReadUInt32List, WriteUInt32List);
            RPCManager.AddReadAndWriteMethods<Int64>(ReadInt64, WriteInt64);
            RPCManager.AddReadAndWriteMethods<Int64[]>(ReadInt64Array, WriteInt64Array);
            RPCManager.AddReadAndWriteMethods<List<Int64>>(ReadInt64List, WriteInt64List);
            RPCManager.AddReadAndWriteMethods<UInt64>(ReadUInt64, WriteUInt64);
            RPCManager.AddReadAndWriteMethods<UInt64[]>(ReadUInt64Array, WriteUInt64Array);
            RPCManager.AddReadAndWriteMethods<List<UInt64>>(ReadUInt64List, WriteUInt64List);
            RPCManager.AddReadAndWriteMethods<float>(Readfloat, Writefloat);
            RPCManager.AddReadAndWriteMethods<float[]>(ReadFloatArray, WriteFloatArray);
            RPCManager.AddReadAndWriteMethods<List<float>>(ReadFloatList, WriteFloatList);
            RPCManager.AddReadAndWriteMethods<double>(ReadDouble, WriteDouble);
            RPCManager.AddReadAndWriteMethods<double[]>(ReadDoubleArray, WriteDoubleArray);
            RPCManager.AddReadAndWriteMethods<List<double>>(ReadDoubleList, WriteDoubleList);
            RPCManager.AddReadAndWriteMethods<string>(ReadString, WriteString);
            RPCManager.AddReadAndWriteMethods<string[]>(ReadStringArray, WriteStringArray);
            RPCManager.AddReadAndWriteMethods<List<string>>(ReadStringList, WriteStringList);
            RPCManager.AddReadAndWriteMethods<IPEndPoint>(ReadIPEndPoint, WriteIPEndPoint);
            RPCManager.AddReadAndWriteMethods<IPEndPoint[]>(ReadIPEndPointArray, WriteIPEndPointArray);
            RPCManager.AddReadAndWriteMethods<List<IPEndPoint>>(ReadIPEndPointList, WriteIPEndPointList);
        }

        /// <summary>
        /// Reads the Int32 length prefix written by the array writers. It rejects the count when it
        /// is negative, or when even the smallest encoding of that many items could not fit in the
        /// bits still unread. For example, a Vector3 array claiming 1000 items needs at least 96000
        /// bits; with 800 bits left it throws instead of allocating 1000 elements. minBitsPerItem
        /// must be a true lower bound, or valid messages would be rejected.
        /// </summary>
        private static int ReadCount(NetIncomingMessage im, int minBitsPerItem)
        {
            // The four prefix bytes are consumed even when the count is then rejected.
            int count = im.ReadInt32();
            // The long cast keeps the product from overflowing. For example, 30,000,000 items at
            // 96 bits is 2,880,000,000, which is past Int32.MaxValue; in int arithmetic it would
            // wrap negative and pass the check.
            if (count < 0 || (long)count * minBitsPerItem > im.LengthBits - im.Position)
                throw new NetException("Array length " + count + " exceeds message size");
            return count;
        }

        /// <summary>
        /// Reads x, y, z as three 32-bit floats, 96 bits in all, in the order WriteVector3 writes
        /// them. The same layout also carries a Quaternion.
        /// </summary>
        internal static object ReadVector3(NetIncomingMessage im)
        {
            float x = im.ReadFloat();
            float y = im.ReadFloat();
            float z = im.ReadFloat();
            return new Vector3(x, y, z);
        }

        internal static void WriteVector3(NetOutgoingMessage om, object obj)
        {
            // Unboxes; anything other than a boxed Vector3 throws InvalidCastException.
            Vector3 v = (Vector3)obj;
            om.Write(v.x);
            om.Write(v.y);
            om.Write(v.z);
        }

        internal static object ReadVector3Array(NetIncomingMessage im)
        {
            // 96 bits per item: three floats of 32 bits each.
            int count = ReadCount(im, 96);
            Vector3[] array = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = (Vector3)ReadVector3(im);
            }
            return array;
        }

        internal static void WriteVector3Array(NetOutgoingMessage om, object obj)
        {
            Vector3[] v = (Vector3[])obj;
            // The count goes out first as a 32-bit Int32, matching the ReadInt32 in ReadCount. v
            // must be non-null because v.Length is read here.
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                // Each element is boxed again to fit WriteVector3's object parameter.
                WriteVector3(om, v[i]);
            }
        }

        internal static object ReadVector3List(NetIncomingMessage im)
        {
            // Lists share the array layout, so the value is decoded as an array and then copied
            // into a new List.
            return ((Vector3[])ReadVector3Array(im)).ToList();
        }

        internal static void WriteVector3List(NetOutgoingMessage om, object obj)
        {
            List<Vector3> v = (List<Vector3>)obj;
            // ToArray copies the list so the array writer can be reused. The bits sent are
            // identical to those of a Vector3[] holding the same items.
            WriteVector3Array(om, v.ToArray());
        }

        /// <summary>
        /// A rotation travels as its Euler angles, three floats, instead of four quaternion
        /// components, and is rebuilt with Quaternion.Euler. The received components can therefore
        /// differ slightly from the sender's, while describing approximately the same orientation.
        /// </summary>
        internal static object ReadQuaternion(NetIncomingMessage im)
        {
            return Quaternion.Euler((Vector3)ReadVector3(im));
        }

        internal static void WriteQuaternion(NetOutgoingMessage om, object obj)
        {
            Quaternion q = (Quaternion)obj;
            // eulerAngles yields degrees, the unit Quaternion.Euler expects on the reading side.
            WriteVector3(om, q.eulerAngles);
        }

        internal static object ReadQuaternionArray(NetIncomingMessage im)
        {
            // A quaternion costs the same 96 bits as a Vector3 because only its three Euler angles
            // are sent.
            int count = ReadCount(im, 96);
            Quaternion[] array = new Quaternion[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = (Quaternion)ReadQuaternion(im);
            }
            return array;
        }

        internal static void WriteQuaternionArray(NetOutgoingMessage om, object obj)
        {
            Quaternion[] v = (Quaternion[])obj;
            // Each element goes through WriteQuaternion, so each item is converted to Euler angles
            // before it is written.
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                WriteQuaternion(om, v[i]);
            }
        }

        internal static object ReadQuaternionList(NetIncomingMessage im)
        {
            return ((Quaternion[])ReadQuaternionArray(im)).ToList();
        }

        internal static void WriteQuaternionList(NetOutgoingMessage om, object obj)
        {
            List<Quaternion> v = (List<Quaternion>)obj;
            WriteQuaternionArray(om, v.ToArray());
        }

        /// <summary>
        /// Lidgren packs a bool into a single bit, so the fields after it need not start on a byte
        /// boundary.
        /// </summary>
        internal static object ReadBoolean(NetIncomingMessage im)
        {
            return im.ReadBoolean();
        }

        internal static void WriteBoolean(NetOutgoingMessage om, object obj)
        {
            om.Write((bool)obj);
        }

        internal static object ReadBooleanArray(NetIncomingMessage im)
        {
            // One bit per item: a claimed count of 100 needs only 100 bits, about 13 bytes, left
            // in the message.
            int count = ReadCount(im, 1);
            bool[] array = new bool[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadBoolean();
            }
            return array;
        }

        internal static void WriteBooleanArray(NetOutgoingMessage om, object obj)
        {
            bool[] v = (bool[])obj;
            // Count prefix first, then one bit per value.
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadBooleanList(NetIncomingMessage im)
        {
            return ((bool[])ReadBooleanArray(im)).ToList();
        }

        internal static void WriteBooleanList(NetOutgoingMessage om, object obj)
        {
            List<bool> v = (List<bool>)obj;
            WriteBooleanArray(om, v.ToArray());
        }

        internal static object ReadByte(NetIncomingMessage im)
        {
            return im.ReadByte();
        }

        internal static void WriteByte(NetOutgoingMessage om, object obj)
        {
            om.Write((byte)obj);
        }

        internal static object ReadByteArray(NetIncomingMessage im)
        {
            // Eight bits per byte. Elements are read one at a time, matching the per-byte writes
            // in WriteByteArray.
            int count = ReadCount(im, 8);
            byte[] array = new byte[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadByte();
            }
            return array;
        }

        internal static void WriteByteArray(NetOutgoingMessage om, object obj)
        {
            byte[] v = (byte[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadByteList(NetIncomingMessage im)
        {
            return ((byte[])ReadByteArray(im)).ToList();
        }

        internal static void WriteByteList(NetOutgoingMessage om, object obj)
        {
            List<byte> v = (List<byte>)obj;
            WriteByteArray(om, v.ToArray());
        }

        internal static object ReadSByte(NetIncomingMessage im)
        {
            return im.ReadSByte();
        }

        internal static void WriteSByte(NetOutgoingMessage om, object obj)
        {
            om.Write((sbyte)obj);
        }

        internal static object ReadSByteArray(NetIncomingMessage im)
        {
            // sbyte takes the same 8 bits as byte.
            int count = ReadCount(im, 8);
            sbyte[] array = new sbyte[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadSByte();
            }
            return array;
        }

        internal static void WriteSByteArray(NetOutgoingMessage om, object obj)
        {
            sbyte[] v = (sbyte[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadSByteList(NetIncomingMessage im)
        {
            return ((sbyte[])ReadSByteArray(im)).ToList();
        }

        internal static void WriteSByteList(NetOutgoingMessage om, object obj)
        {
            List<sbyte> v = (List<sbyte>)obj;
            WriteSByteArray(om, v.ToArray());
        }

        internal static object ReadInt16(NetIncomingMessage im)
        {
            return im.ReadInt16();
        }

        internal static void WriteInt16(NetOutgoingMessage om, object obj)
        {
            om.Write((short)obj);
        }

        internal static object ReadInt16Array(NetIncomingMessage im)
        {
            // 16 bits per short; a count of 10 needs 160 bits remaining.
            int count = ReadCount(im, 16);
            short[] array = new short[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadInt16();
            }
            return array;
        }

        internal static void WriteInt16Array(NetOutgoingMessage om, object obj)
        {
            short[] v = (short[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadInt16List(NetIncomingMessage im)
        {
            return ((short[])ReadInt16Array(im)).ToList();
        }

        internal static void WriteInt16List(NetOutgoingMessage om, object obj)
        {
            List<short> v = (List<short>)obj;
            WriteInt16Array(om, v.ToArray());
        }

        internal static object ReadUInt16(NetIncomingMessage im)
        {
            return im.ReadUInt16();
        }

        internal static void WriteUInt16(NetOutgoingMessage om, object obj)
        {
            om.Write((ushort)obj);
        }

        internal static object ReadUInt16Array(NetIncomingMessage im)
        {
            // ushort uses the same 16-bit minimum as short.
            int count = ReadCount(im, 16);
            ushort[] array = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadUInt16();
            }
            return array;
        }

        internal static void WriteUInt16Array(NetOutgoingMessage om, object obj)
        {
            ushort[] v = (ushort[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadUInt16List(NetIncomingMessage im)
        {
            return ((ushort[])ReadUInt16Array(im)).ToList();
        }

        internal static void WriteUInt16List(NetOutgoingMessage om, object obj)
        {
            List<ushort> v = (List<ushort>)obj;
            WriteUInt16Array(om, v.ToArray());
        }

        internal static object ReadInt32(NetIncomingMessage im)
        {
            return im.ReadInt32();
        }

        internal static void WriteInt32(NetOutgoingMessage om, object obj)
        {
            om.Write((int)obj);
        }

        internal static object ReadInt32Array(NetIncomingMessage im)
        {
            // 32 bits per int. With 64 bits unread, a count of 2 passes and a count of 3 throws.
            int count = ReadCount(im, 32);
            int[] array = new int[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadInt32();
            }
            return array;
        }

        internal static void WriteInt32Array(NetOutgoingMessage om, object obj)
        {
            int[] v = (int[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadInt32List(NetIncomingMessage im)
        {
            return ((int[])ReadInt32Array(im)).ToList();
        }

        internal static void WriteInt32List(NetOutgoingMessage om, object obj)
        {
            List<int> v = (List<int>)obj;
            WriteInt32Array(om, v.ToArray());
        }

        internal static object ReadUInt32(NetIncomingMessage im)
        {
            return im.ReadUInt32();
        }

        internal static void WriteUInt32(NetOutgoingMessage om, object obj)
        {
            om.Write((uint)obj);
        }

        internal static object ReadUInt32Array(NetIncomingMessage im)
        {
            // 32 bits per uint.
            int count = ReadCount(im, 32);
            uint[] array = new uint[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadUInt32();
            }
            return array;
        }

        internal static void WriteUInt32Array(NetOutgoingMessage om, object obj)
        {
            uint[] v = (uint[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadUInt32List(NetIncomingMessage im)
        {
            return ((uint[])ReadUInt32Array(im)).ToList();
        }

        internal static void WriteUInt32List(NetOutgoingMessage om, object obj)
        {
            List<uint> v = (List<uint>)obj;
            WriteUInt32Array(om, v.ToArray());
        }

        internal static object ReadInt64(NetIncomingMessage im)
        {
            return im.ReadInt64();
        }

        internal static void WriteInt64(NetOutgoingMessage om, object obj)
        {
            om.Write((Int64)obj);
        }

        internal static object ReadInt64Array(NetIncomingMessage im)
        {
            // 64 bits per Int64.
            int count = ReadCount(im, 64);
            Int64[] array = new Int64[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadInt64();
            }
            return array;
        }

        internal static void WriteInt64Array(NetOutgoingMessage om, object obj)
        {
            Int64[] v = (Int64[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadInt64List(NetIncomingMessage im)
        {
            return ((Int64[])ReadInt64Array(im)).ToList();
        }

        internal static void WriteInt64List(NetOutgoingMessage om, object obj)
        {
            List<Int64> v = (List<Int64>)obj;
            WriteInt64Array(om, v.ToArray());
        }

        internal static object ReadUInt64(NetIncomingMessage im)
        {
            return im.ReadUInt64();
        }

        internal static void WriteUInt64(NetOutgoingMessage om, object obj)
        {
            om.Write((UInt64)obj);
        }

        internal static object ReadUInt64Array(NetIncomingMessage im)
        {
            // 64 bits per UInt64.
            int count = ReadCount(im, 64);
            UInt64[] array = new UInt64[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadUInt64();
            }
            return array;
        }

        internal static void WriteUInt64Array(NetOutgoingMessage om, object obj)
        {
            UInt64[] v = (UInt64[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadUInt64List(NetIncomingMessage im)
        {
            return ((UInt64[])ReadUInt64Array(im)).ToList();
        }

        internal static void WriteUInt64List(NetOutgoingMessage om, object obj)
        {
            List<UInt64> v = (List<UInt64>)obj;
            WriteUInt64Array(om, v.ToArray());
        }

        /// <summary>
        /// One 32-bit float, the same unit ReadVector3 uses for each axis.
        /// </summary>
        internal static object Readfloat(NetIncomingMessage im)
        {
            return im.ReadFloat();
        }

        internal static void Writefloat(NetOutgoingMessage om, object obj)
        {
            om.Write((float)obj);
        }

        internal static object ReadFloatArray(NetIncomingMessage im)
        {
            // 32 bits per float.
            int count = ReadCount(im, 32);
            float[] array = new float[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadFloat();
            }
            return array;
        }

        internal static void WriteFloatArray(NetOutgoingMessage om, object obj)
        {
            float[] v = (float[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadFloatList(NetIncomingMessage im)
        {
            return ((float[])ReadFloatArray(im)).ToList();
        }

        internal static void WriteFloatList(NetOutgoingMessage om, object obj)
        {
            List<float> v = (List<float>)obj;
            WriteFloatArray(om, v.ToArray());
        }

        internal static object ReadDouble(NetIncomingMessage im)
        {
            return im.ReadDouble();
        }

        internal static void WriteDouble(NetOutgoingMessage om, object obj)
        {
            om.Write((double)obj);
        }

        internal static object ReadDoubleArray(NetIncomingMessage im)
        {
            // 64 bits per double.
            int count = ReadCount(im, 64);
            double[] array = new double[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadDouble();
            }
            return array;
        }

        internal static void WriteDoubleArray(NetOutgoingMessage om, object obj)
        {
            double[] v = (double[])obj;
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadDoubleList(NetIncomingMessage im)
        {
            return ((double[])ReadDoubleArray(im)).ToList();
        }

        internal static void WriteDoubleList(NetOutgoingMessage om, object obj)
        {
            List<double> v = (List<double>)obj;
            WriteDoubleArray(om, v.ToArray());
        }

        internal static object ReadString(NetIncomingMessage im)
        {
            // Lidgren strings carry their own length prefix, so no separate count is written for a
            // single string.
            return im.ReadString();
        }

        internal static void WriteString(NetOutgoingMessage om, object obj)
        {
            om.Write((string)obj);
        }

        internal static object ReadStringArray(NetIncomingMessage im)
        {
            // Eight bits is the floor per string, because even an empty string carries its length
            // prefix. Longer strings simply use more, so the bound only rejects counts that cannot
            // possibly fit.
            int count = ReadCount(im, 8);
            string[] array = new string[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadString();
            }
            return array;
        }

        internal static void WriteStringArray(NetOutgoingMessage om, object obj)
        {
            string[] v = (string[])obj;
            // Count first, then each string with its own length prefix.
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadStringList(NetIncomingMessage im)
        {
            return ((string[])ReadStringArray(im)).ToList();
        }

        internal static void WriteStringList(NetOutgoingMessage om, object obj)
        {
            List<string> v = (List<string>)obj;
            // Same wire format as string[], so a list sent here can be read back as either type.
            WriteStringArray(om, v.ToArray());
        }

        internal static object ReadIPEndPoint(NetIncomingMessage im)
        {
            // Address and port are decoded by Lidgren's ReadIPEndPoint, which must mirror the
            // Write(IPEndPoint) used in WriteIPEndPoint.
            return im.ReadIPEndPoint();
        }

        internal static void WriteIPEndPoint(NetOutgoingMessage om, object obj)
        {
            om.Write((IPEndPoint)obj);
        }

        internal static object ReadIPEndPointArray(NetIncomingMessage im)
        {
            // 24 bits is used as the per-endpoint lower bound. Real endpoints take more, so this
            // check only rejects counts that could not fit at all.
            int count = ReadCount(im, 24);
            IPEndPoint[] array = new IPEndPoint[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = im.ReadIPEndPoint();
            }
            return array;
        }

        internal static void WriteIPEndPointArray(NetOutgoingMessage om, object obj)
        {
            IPEndPoint[] v = (IPEndPoint[])obj;
            // Count prefix, then each endpoint in Lidgren's own endpoint encoding.
            om.Write(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                om.Write(v[i]);
            }
        }

        internal static object ReadIPEndPointList(NetIncomingMessage im)
        {
            // Decoded as IPEndPoint[] and copied into a new List, since both share one layout.
            return ((IPEndPoint[])ReadIPEndPointArray(im)).ToList();
        }

        internal static void WriteIPEndPointList(NetOutgoingMessage om, object obj)
        {
            List<IPEndPoint> v = (List<IPEndPoint>)obj;
            WriteIPEndPointArray(om, v.ToArray());
        }
    }
}
