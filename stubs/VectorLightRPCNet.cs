// Stand-in for the RPC library VectorLightRPCNet, which no registry serves: a small in-process
// replacement (no sockets) with the members that src/XlDeviceAccess/XlApi.cs uses. A connection
// opened on an ORB carries each call, framed in unmanaged buffers, from a proxy to the object
// adapter of a servant activated on the same ORB, and the response frame back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Native = System.Runtime.InteropServices.Marshal;

namespace VectorLightRPCNet {
    public static class VectorLightRPCWrapper {
        public const int kSuccess = 0;
        public const int kFailure = -1;
        public const int kNotImplemented = -2;
        public const int kConnectionHandleInvalid = -9;
        public const int kOutOfMemory = -11;
        public const int kParameterIsNull = -12;
        public const int kObjectNotFound = -13;
        public const int kWrongType = -14;
        public const int kWrongVersion = -15;
        public const int kInvalidReturnCode = -20;

        /// <summary>
        /// True when the transport delivered a response.
        /// </summary>
        public static bool CallSucceeded(int rv) => rv == kSuccess;
    }

    public enum MsgID : uint {
        kCallResponse = 2
    }

    public class Version {
        public Version() {}

        public Version(int majorVersion, int minorVersion) {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
    }

    public class Blob {
        public Blob(byte[] data) {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public class MsgCallResponse {
        public uint Tag { get; set; }
        public uint Size { get; set; }
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// What a lookup asks for (name, type) and what it answers (id, UUID, the type's version).
    /// </summary>
    public class LookupInfo {
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public int TypeMajorVersion { get; set; }
        public int TypeMinorVersion { get; set; }
        public uint ObjectId { get; set; }
        public byte[] ObjectUuid { get; set; }
    }

    /// <summary>
    /// Bytes in unmanaged memory; Ptr points at the first byte held, Size is how many are held.
    /// </summary>
    public class Buffer {
        private IntPtr mData = IntPtr.Zero;
        private uint mCapacity;

        ~Buffer() {
            Native.FreeHGlobal(mData);
        }

        public uint Size { get; private set; }

        public int ReserveCapacity(uint capacity) {
            if (capacity <= mCapacity) return VectorLightRPCWrapper.kSuccess;
            try {
                mData = mData == IntPtr.Zero ? Native.AllocHGlobal((int)capacity) : Native.ReAllocHGlobal(mData, (IntPtr)capacity);
            } catch (OutOfMemoryException) {
                return VectorLightRPCWrapper.kOutOfMemory;
            }
            mCapacity = capacity;
            return VectorLightRPCWrapper.kSuccess;
        }

        public void SetSize(uint size) => Size = size;

        public IntPtr Ptr() => mData;

        public void PopFront(uint count) {
            count = Math.Min(count, Size);
            var rest = new byte[Size - count];
            Native.Copy(mData + (int)count, rest, 0, rest.Length);
            Native.Copy(rest, 0, mData, rest.Length);
            Size = (uint)rest.Length;
        }
    }

    /// <summary>
    /// Little-endian wire format: a uint is 4 bytes, a string its UTF-8 bytes and a Blob its bytes,
    /// each after a uint length. Each call moves the pointer past what it read or wrote.
    /// </summary>
    public static class Marshalling {
        public static void Skip(ref IntPtr ptr, uint count) => ptr += (int)count;

        private static void WriteUInt(ref IntPtr ptr, uint value) {
            Native.WriteInt32(ptr, (int)value);
            ptr += 4;
        }

        private static uint ReadUInt(ref IntPtr ptr) {
            var value = (uint)Native.ReadInt32(ptr);
            ptr += 4;
            return value;
        }

        private static void WriteBytes(ref IntPtr ptr, byte[] bytes) {
            WriteUInt(ref ptr, (uint)bytes.Length);
            Native.Copy(bytes, 0, ptr, bytes.Length);
            ptr += bytes.Length;
        }

        private static byte[] ReadBytes(ref IntPtr ptr) {
            var bytes = new byte[ReadUInt(ref ptr)];
            Native.Copy(ptr, bytes, 0, bytes.Length);
            ptr += bytes.Length;
            return bytes;
        }

        public static class UIntMarshaller {
            public static uint Size() => 4;
            public static void Marshal(ref IntPtr ptr, uint value) => WriteUInt(ref ptr, value);
            public static void Demarshal(ref IntPtr ptr, ref uint value) => value = ReadUInt(ref ptr);
        }

        /// <summary>
        /// A null string goes as an empty one.
        /// </summary>
        public static class StringMarshaller {
            public static uint Size(string value) => 4 + (uint)Encoding.UTF8.GetByteCount(value ?? "");
            public static void Marshal(ref IntPtr ptr, string value) => WriteBytes(ref ptr, Encoding.UTF8.GetBytes(value ?? ""));
            public static void Demarshal(ref IntPtr ptr, ref string value) => value = Encoding.UTF8.GetString(ReadBytes(ref ptr));
        }

        /// <summary>
        /// A null Blob goes as an empty one.
        /// </summary>
        public static class BlobMarshaller {
            public static uint Size(Blob value) => 4 + (uint)(value?.Data?.Length ?? 0);
            public static void Marshal(ref IntPtr ptr, Blob value) => WriteBytes(ref ptr, value?.Data ?? Array.Empty<byte>());
            public static void Demarshal(ref IntPtr ptr, ref Blob value) => value = new Blob(ReadBytes(ref ptr));
        }

        public static class MsgCallResponseMarshaller {
            public static uint Size() => 12;

            public static void Marshal(ref IntPtr ptr, MsgCallResponse value) {
                WriteUInt(ref ptr, value.Tag);
                WriteUInt(ref ptr, value.Size);
                WriteUInt(ref ptr, (uint)value.ReturnCode);
            }

            public static void Demarshal(ref IntPtr ptr, ref MsgCallResponse value) {
                value = new MsgCallResponse { Tag = ReadUInt(ref ptr), Size = ReadUInt(ref ptr), ReturnCode = (int)ReadUInt(ref ptr) };
            }
        }
    }

    /// <summary>
    /// A call request starts with a header: the frame's size, the object id, the object's UUID and
    /// the method id.
    /// </summary>
    public class ProtocolEngine {
        internal const uint kUuidSize = 16;

        public uint GetMsgCallRequestSize() => 4 + 4 + kUuidSize + 4;
    }

    public interface IServant {}

    public interface IProxy {}

    public interface IProxyMgr {}

    /// <summary>
    /// Base of servants and proxies; HandlePtr is the servant's handle that its adapter hands out.
    /// </summary>
    public abstract class ServantProxy : IDisposable {
        public IntPtr HandlePtr { get; set; }

        /// <summary>
        /// An in-process proxy holds nothing that needs releasing.
        /// </summary>
        public void Dispose() {}
    }

    /// <summary>
    /// Server side of an activated object: dispatches the calls that reach it.
    /// </summary>
    public abstract class ObjectAdapter {
        ~ObjectAdapter() {
            Dispose(false);
        }

        public abstract int CallMethod(uint methodID, Buffer request, Buffer response, ProtocolEngine protocolEngine);
        public abstract void Type(out string typeName, out int majorVersion, out int minorVersion);
        public abstract IntPtr Object();
        public abstract void Delete();
        protected virtual void Dispose(bool disposing) {}
    }

    /// <summary>
    /// Object request broker: holds the activated objects by name and the open connections.
    /// </summary>
    public class ORB {
        private class ActiveObject {
            public uint Id;
            public byte[] Uuid;
            public ObjectAdapter Adapter;
        }

        private class Connection {
            public readonly Buffer Transmit = new Buffer();
            public readonly Buffer Receive = new Buffer();
        }

        private readonly Dictionary<string, ActiveObject> mObjects = new Dictionary<string, ActiveObject>();
        private readonly Dictionary<uint, Connection> mConnections = new Dictionary<uint, Connection>();
        private readonly ProtocolEngine mProtocolEngine = new ProtocolEngine();
        private uint mNextObjectId;
        private uint mNextHandle;

        public int ActivateServant(string objectName, ObjectAdapter adapter) {
            mObjects[objectName] = new ActiveObject { Id = mNextObjectId++, Uuid = Guid.NewGuid().ToByteArray(), Adapter = adapter };
            return VectorLightRPCWrapper.kSuccess;
        }

        public int DeactivateServant(ServantProxy servant) {
            var active = mObjects.FirstOrDefault(pair => pair.Value.Adapter.Object() == servant.HandlePtr);
            if (active.Key == null) return VectorLightRPCWrapper.kObjectNotFound;
            mObjects.Remove(active.Key);
            active.Value.Adapter.Delete();
            return VectorLightRPCWrapper.kSuccess;
        }

        /// <summary>
        /// Opens a connection to this ORB's objects; h is its handle.
        /// </summary>
        public int OpenConnection(out uint h) {
            h = ++mNextHandle;
            mConnections[h] = new Connection();
            return VectorLightRPCWrapper.kSuccess;
        }

        public int LookupObject(uint h, LookupInfo info) {
            if (!mObjects.TryGetValue(info.ObjectName, out var found)) return VectorLightRPCWrapper.kObjectNotFound;
            found.Adapter.Type(out var typeName, out var majorVersion, out var minorVersion);
            if (typeName != info.ObjectType) return VectorLightRPCWrapper.kWrongType;
            info.ObjectId = found.Id;
            info.ObjectUuid = found.Uuid;
            info.TypeMajorVersion = majorVersion;
            info.TypeMinorVersion = minorVersion;
            return VectorLightRPCWrapper.kSuccess;
        }

        public int GetTransmissionBuffers(uint h, out Buffer transmit, out Buffer receive) {
            transmit = receive = null;
            if (!mConnections.TryGetValue(h, out var connection)) return VectorLightRPCWrapper.kConnectionHandleInvalid;
            transmit = connection.Transmit;
            receive = connection.Receive;
            return VectorLightRPCWrapper.kSuccess;
        }

        public uint GetMsgCallRequestSize(uint h) => mProtocolEngine.GetMsgCallRequestSize();

        public void WriteMsgCallRequest(uint h, Buffer buffer, uint size, uint objectId, byte[] objectUuid, uint methodId) {
            IntPtr ptr = buffer.Ptr();
            Marshalling.UIntMarshaller.Marshal(ref ptr, size);
            Marshalling.UIntMarshaller.Marshal(ref ptr, objectId);
            Native.Copy(objectUuid, 0, ptr, (int)ProtocolEngine.kUuidSize);
            Marshalling.Skip(ref ptr, ProtocolEngine.kUuidSize);
            Marshalling.UIntMarshaller.Marshal(ref ptr, methodId);
        }

        /// <summary>
        /// Hands the request in the transmit buffer to the addressed object's adapter, whose
        /// response frame lands in the receive buffer. An unknown object, or a call that wrote no
        /// response, comes back as the transport's error.
        /// </summary>
        public int SynchronousCall(uint h) {
            if (!mConnections.TryGetValue(h, out var connection)) return VectorLightRPCWrapper.kConnectionHandleInvalid;
            IntPtr ptr = connection.Transmit.Ptr();
            uint objectId = 0, methodId = 0;
            var uuid = new byte[ProtocolEngine.kUuidSize];
            Marshalling.Skip(ref ptr, 4);
            Marshalling.UIntMarshaller.Demarshal(ref ptr, ref objectId);
            Native.Copy(ptr, uuid, 0, uuid.Length);
            Marshalling.Skip(ref ptr, ProtocolEngine.kUuidSize);
            Marshalling.UIntMarshaller.Demarshal(ref ptr, ref methodId);

            var target = mObjects.Values.FirstOrDefault(o => o.Id == objectId && o.Uuid.SequenceEqual(uuid));
            if (target == null) return VectorLightRPCWrapper.kObjectNotFound;
            connection.Receive.SetSize(0);
            int rv = target.Adapter.CallMethod(methodId, connection.Transmit, connection.Receive, mProtocolEngine);
            return connection.Receive.Size == 0 ? rv : VectorLightRPCWrapper.kSuccess;
        }
    }
}
