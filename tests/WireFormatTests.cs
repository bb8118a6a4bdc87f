/*
 * Tests that RPCManager's Write and its read delegates agree on the wire format. Each value is
 * written to a Lidgren outgoing message, whose bytes are wrapped as an incoming message and read
 * back with the delegate for the type. Cases cover scalars, strings, vectors and endpoints with
 * their arrays and lists, an enum, a quaternion, a type with no writer, and array counts the
 * message cannot hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lidgren.Network;
using UnityEngine;
using vNET;
using Xunit;

namespace Tests
{
    public class WireFormatTests
    {
        enum Small : byte { A, B = 7 }

        /// <summary>
        /// The client only creates the message; nothing is sent.
        /// </summary>
        static NetOutgoingMessage Message() { return new NetClient(null).CreateMessage(NetMessageType.Data); }

        static NetIncomingMessage Received(NetOutgoingMessage om)
        {
            // Wraps exactly the written bits, so reading starts at the first written value.
            return new NetIncomingMessage(NetIncomingMessageType.Data, om.Data, om.LengthBits, null);
        }

        static object Read(Type type, NetIncomingMessage im)
        {
            // A missing reader fails with the type's name instead of calling a null delegate.
            Assert.True(RPCManager.TryGetReadDelegate(type, out var read), "no read method for " + type);
            return read(im);
        }

        public static IEnumerable<object[]> Values()
        {
            // Each value becomes a one-element argument row; the set includes signed and unsigned
            // extremes, a non-ASCII string and a double beyond float range.
            return new object[]
            {
                new Vector3(1.5f, -2, 3), true, (byte)200, (sbyte)-5, (short)-300, (ushort)60000, -70000, 4000000000u,
                long.MinValue, ulong.MaxValue, 1.25f, -2.5e100, "héllo", new IPEndPoint(IPAddress.Loopback, 8080)
            }.Select(v => new[] { v });
        }

        [Theory]
        [MemberData(nameof(Values))]
        public void EachType_ItsArrayAndItsList_RoundTrip(object value)
        {
            var type = value.GetType();
            var array = Array.CreateInstance(type, 2);
            array.SetValue(value, 0);
            array.SetValue(value, 1);
            // List<T> is built by reflection so its runtime type lets Read find the reader for
            // that list type.
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            list.Add(value);

            // Writes the value, then the array (two copies), then the list (one copy), back to
            // back.
            var om = Message();
            RPCManager.Write(om, value);
            RPCManager.Write(om, array);
            RPCManager.Write(om, list);
            var im = Received(om);

            Assert.Equal(value, Read(type, im));
            // The reads are crossed: the array's bytes go through the list reader and the list's
            // through the array reader, so arrays and lists must share one wire form.
            Assert.Equal(array.Cast<object>(), ((IEnumerable)Read(list.GetType(), im)).Cast<object>());
            Assert.Equal(list.Cast<object>(), ((Array)Read(array.GetType(), im)).Cast<object>());
            // Position equal to LengthBits shows the three reads consumed every written bit, no
            // more and no less.
            Assert.Equal(im.LengthBits, im.Position);
        }

        [Fact]
        public void AnEnum_GoesAsItsUnderlyingType()
        {
            var om = Message();
            RPCManager.Write(om, Small.B);
            // Eight bits show Small.B went out as its byte underlying type.
            Assert.Equal(8, om.LengthBits);
            Assert.Equal((byte)7, Read(typeof(byte), Received(om)));
        }

        [Fact]
        public void ATypeWithNoWriteMethod_Throws()
        {
            Assert.Throws<NetException>(() => RPCManager.Write(Message(), new object()));
        }

        [Theory]
        [InlineData(typeof(int[]), -1)]
        [InlineData(typeof(int[]), 3)]
        [InlineData(typeof(bool[]), 65)]
        [InlineData(typeof(Vector3[]), 100000000)]
        public void ACountThatCannotFitInTheMessage_IsRefused(Type arrayType, int count)
        {
            // After the count come 64 bits; each count is negative or needs more, e.g. three ints
            // need 96 bits and 65 bools exceed 64 at one bit or more each.
            var om = Message();
            om.Write(count);
            om.Write(1);
            om.Write(2);
            Assert.Throws<NetException>(() => Read(arrayType, Received(om)));
        }

        [Fact]
        public void AQuaternion_ComesBackAsTheSameOrientation()
        {
            var rotation = Quaternion.Euler(30, 45, 60);
            var om = Message();
            RPCManager.Write(om, rotation);
            var back = (Quaternion)Read(typeof(Quaternion), Received(om));

            // Comparing rotated axes accepts q or -q, which are the same orientation; squared
            // error under 1e-8 keeps each axis within 1e-4.
            foreach (var axis in new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) })
                Assert.True(Vector3.SqrMagnitude(rotation * axis - back * axis) < 1e-8f);
            var euler = back.eulerAngles;
            // The Euler angles must also match 30, 45 and 60 to three decimal places.
            Assert.Equal(30, euler.x, 3);
            Assert.Equal(45, euler.y, 3);
            Assert.Equal(60, euler.z, 3);
        }
    }
}
