/*
 * Exposes a remote device-access interface of seven calls over the VectorLightRPCNet ORB, with a
 * server side and a client side that share one wire format. On the server, Globals.ActivateServant
 * wraps an XlApi implementation in XlApiObjectAdapter, which dispatches incoming method ids to
 * invoker methods. Each invoker reads the arguments, calls the servant and writes a response
 * header plus any out value. On the client, XlApiMgr and Globals.CreateProxy look up the named
 * object and build an XlApiProxy. Each proxy method writes a request with a fixed method id and
 * the arguments, makes a synchronous call and reads the result back. The ids 0 to 6, the argument
 * order and the type name and version must match on both sides.
 */
using System.Runtime.InteropServices;
using VectorLightRPCNet;
using static VectorLightRPCNet.Marshalling;
using UInt32 = System.UInt32;
using IntPtr = System.IntPtr;


namespace XlDeviceAccess {

/// <summary>
/// Each method returns an int status code, and results travel in out parameters. Their declaration
/// order matches the method ids used by the adapter's table and the proxy's requests.
/// </summary>
public abstract class XlApi : ServantProxy {
    /// <summary>
    /// XlApiMgr.CreateProxy compares both major and minor parts of this with the version reported
    /// by the lookup, and any difference is rejected as kWrongVersion.
    /// </summary>
    internal static Version kInterfaceVersion = new Version(1, 0);

    public abstract int DiscoverDevices(out string data);
    public abstract int GetDeviceDetails(out string data);
    public abstract int GetGpbModel(string deviceUid, out Blob data);
    public abstract int WriteGpbModel(string deviceUid, Blob data);
    public abstract int BackupVasetCount(out uint count);
    public abstract int GetVaset(uint index, out string fileContent);
    public abstract int ExecuteCommand(string command);

    protected XlApi(): base() {}
}

/// <summary>
/// Server-side dispatcher: the ORB calls CallMethod with a method id and the request and response
/// buffers, and the adapter routes the call to the invoker for that id.
/// </summary>
public class XlApiObjectAdapter: ObjectAdapter {
    public delegate int InvokeMethod(Buffer request, Buffer response, ProtocolEngine protocolEngine);
    private const int kNumberOfMethods = 7;
    /// <summary>
    /// Indexed by method id, so slot order is part of the wire protocol shared with the proxy's
    /// WriteMsgCallRequest ids.
    /// </summary>
    private InvokeMethod[] mMethodTable = new InvokeMethod[kNumberOfMethods];

    /// <summary>
    /// The GCHandle keeps the servant alive while the adapter exists, and its pointer is stored on
    /// the servant so Object() can hand it to the ORB. The handle is released in Dispose.
    /// </summary>
    public XlApiObjectAdapter(XlApi servant): base() {
        hServant = GCHandle.Alloc(servant);
        servant.HandlePtr = GCHandle.ToIntPtr(hServant);
        mServant = servant;
        mMethodTable[0] = Call_DiscoverDevices;
        mMethodTable[1] = Call_GetDeviceDetails;
        mMethodTable[2] = Call_GetGpbModel;
        mMethodTable[3] = Call_WriteGpbModel;
        mMethodTable[4] = Call_BackupVasetCount;
        mMethodTable[5] = Call_GetVaset;
        mMethodTable[6] = Call_ExecuteCommand;
    }

    /// <summary>
    /// For example, id 3 runs Call_WriteGpbModel, while id 7 or above returns kNotImplemented
    /// without touching the buffers. The range check happens before the cast, so the cast to int
    /// always yields 0 to 6.
    /// </summary>
    public override int CallMethod(UInt32 methodID, Buffer request,
        Buffer response, ProtocolEngine protocolEngine) {
        unchecked {
            return methodID >= mMethodTable.Length
                ? VectorLightRPCWrapper.kNotImplemented
                : mMethodTable[(int)methodID](request, response, protocolEngine);
        }
    }

    public override void Type(out string typeName,
        out int majorVersion,
        out int minorVersion) {

        // Must equal the ObjectType and version that Globals.CreateProxy puts into its lookup
        // request.
        typeName = "XlDeviceAccess::XlApi";
        majorVersion = 1;
        minorVersion = 0;
    }

    public override System.IntPtr Object() {
        return mServant.HandlePtr;
    }

    /// <summary>
    /// Frees the handle through Dispose(true) and suppresses finalization, since nothing is left
    /// for a finalizer to do.
    /// </summary>
    public override void Delete() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The mIsDisposed flag makes the handle free happen at most once. HandlePtr is reset to Zero
    /// afterwards, so Object() no longer returns a freed handle. The base class is disposed on
    /// every call.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (!mIsDisposed) {
            if (disposing) {
                hServant.Free();
                mServant.HandlePtr = System.IntPtr.Zero;
            }
            mIsDisposed = true;
        }
        base.Dispose(disposing);
    }

#region Invokers
    /// <summary>
    /// Every invoker follows the same steps: read the arguments after the request header, call the
    /// servant, clamp its code, size the response, reserve it, then write the header followed by
    /// the out value. This call has no arguments, so nothing is read from the request.
    /// </summary>
    private int Call_DiscoverDevices(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        string retval;
        int fixup = mServant.DiscoverDevices(out retval);
        // Any code below kNotImplemented is replaced by kInvalidReturnCode. Servant-defined codes
        // below that value therefore never reach the client unchanged.
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        // The response holds the fixed header plus the marshalled string. The string's size
        // depends on its contents, so it is measured before reserving.
        uint bytesToWrite = MsgCallResponseMarshaller.Size();
        bytesToWrite += StringMarshaller.Size(retval);

        // If reserving fails, the invoker returns at once and writes nothing into the response.
        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        // Size covers the header and the payload together. The proxy pops exactly this many bytes
        // from its receive buffer.
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);
        StringMarshaller.Marshal(ref responsePtr, retval);

        // The clamped servant code is returned to the ORB as well as being written into the
        // header.
        return fixup;
    }

    private int Call_GetDeviceDetails(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        string retval;
        int fixup = mServant.GetDeviceDetails(out retval);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        uint bytesToWrite = MsgCallResponseMarshaller.Size();
        bytesToWrite += StringMarshaller.Size(retval);

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);
        StringMarshaller.Marshal(ref responsePtr, retval);

        return fixup;
    }

    /// <summary>
    /// Request layout is the ORB's call-request header, whose size comes from the protocol engine,
    /// followed by the marshalled device uid string.
    /// </summary>
    private int Call_GetGpbModel(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        string param_deviceUid = default(string);
        Blob retval;
        IntPtr requestPtr = request.Ptr();
        uint requestIdSize = protocolEngine.GetMsgCallRequestSize();
        // Moves past the header so the pointer sits on the first argument. Without this skip, the
        // header bytes would be read as the uid.
        Marshalling.Skip(ref requestPtr, requestIdSize);
        StringMarshaller.Demarshal(ref requestPtr, ref param_deviceUid);

        int fixup = mServant.GetGpbModel(param_deviceUid, out retval);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        uint bytesToWrite = MsgCallResponseMarshaller.Size();
        // The blob's marshalled size is added to the header size before reserving, just as the
        // string size is in the string-returning invokers.
        bytesToWrite += BlobMarshaller.Size(retval);

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);
        BlobMarshaller.Marshal(ref responsePtr, retval);

        return fixup;
    }

    /// <summary>
    /// Arguments are read in the order the proxy writes them: uid string first, then the blob.
    /// Changing the order on one side only would misread both.
    /// </summary>
    private int Call_WriteGpbModel(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        string param_deviceUid = default(string);
        Blob param_data = default(Blob);
        IntPtr requestPtr = request.Ptr();
        uint requestIdSize = protocolEngine.GetMsgCallRequestSize();
        Marshalling.Skip(ref requestPtr, requestIdSize);
        StringMarshaller.Demarshal(ref requestPtr, ref param_deviceUid);
        BlobMarshaller.Demarshal(ref requestPtr, ref param_data);

        int fixup = mServant.WriteGpbModel(param_deviceUid, param_data);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        // This method has no out value, so the response is the header alone.
        uint bytesToWrite = MsgCallResponseMarshaller.Size();

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);

        return fixup;
    }

    /// <summary>
    /// The count is a fixed-size uint, so the response size does not depend on the value.
    /// </summary>
    private int Call_BackupVasetCount(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        uint retval;
        int fixup = mServant.BackupVasetCount(out retval);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        uint bytesToWrite = MsgCallResponseMarshaller.Size();
        bytesToWrite += UIntMarshaller.Size();

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);
        UIntMarshaller.Marshal(ref responsePtr, retval);

        return fixup;
    }

    /// <summary>
    /// The single argument is a uint index that follows the request header.
    /// </summary>
    private int Call_GetVaset(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        uint param_index = default(uint);
        string retval;
        IntPtr requestPtr = request.Ptr();
        uint requestIdSize = protocolEngine.GetMsgCallRequestSize();
        Marshalling.Skip(ref requestPtr, requestIdSize);
        UIntMarshaller.Demarshal(ref requestPtr, ref param_index);

        int fixup = mServant.GetVaset(param_index, out retval);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        uint bytesToWrite = MsgCallResponseMarshaller.Size();
        bytesToWrite += StringMarshaller.Size(retval);

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);
        StringMarshaller.Marshal(ref responsePtr, retval);

        return fixup;
    }

    /// <summary>
    /// Reads the command string, passes it to the servant and replies with the header alone.
    /// </summary>
    private int Call_ExecuteCommand(Buffer request, Buffer response, ProtocolEngine protocolEngine) {
        string param_command = default(string);
        IntPtr requestPtr = request.Ptr();
        uint requestIdSize = protocolEngine.GetMsgCallRequestSize();
        Marshalling.Skip(ref requestPtr, requestIdSize);
        StringMarshaller.Demarshal(ref requestPtr, ref param_command);

        int fixup = mServant.ExecuteCommand(param_command);
        if (fixup < VectorLightRPCWrapper.kNotImplemented) fixup = VectorLightRPCWrapper.kInvalidReturnCode;

        var resp = new MsgCallResponse();
        uint bytesToWrite = MsgCallResponseMarshaller.Size();

        int rv = response.ReserveCapacity(bytesToWrite);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        response.SetSize(bytesToWrite);
        IntPtr responsePtr = response.Ptr();

        resp.Tag = (uint)MsgID.kCallResponse;
        resp.Size = bytesToWrite;
        resp.ReturnCode = fixup;

        MsgCallResponseMarshaller.Marshal(ref responsePtr, resp);

        return fixup;
    }

#endregion Invokers

#region Member variables
    private bool mIsDisposed = false;
    /// <summary>
    /// Servant that every invoker calls. Its HandlePtr is set in the constructor and cleared in
    /// Dispose.
    /// </summary>
    private XlApi mServant;
    private GCHandle hServant;
#endregion

}

/// <summary>
/// Client-side stub that turns each XlApi call into a synchronous request on one connection and
/// object.
/// </summary>
public class XlApiProxy: XlApi, IProxy {
    /// <summary>
    /// Object id and UUID come from the lookup info filled by orb.LookupObject, and they address
    /// every request this proxy sends.
    /// </summary>
    public XlApiProxy(ORB orb, UInt32 h, LookupInfo info): base() {
        mORB = orb;
        mConnectionHandle = h;
        mObjectId = info.ObjectId;
        mObjectUuid = info.ObjectUuid;
    }

    /// <summary>
    /// Every proxy method follows the same steps: get the connection's buffers, size and reserve
    /// the request, write the header with the method id, marshal the arguments after it, then call
    /// synchronously. On success it reads the response header, takes its return code, reads the out
    /// value and pops the message.
    /// </summary>
    public override int DiscoverDevices(out string param_data) {
        // The out value is set first, so it stays empty whenever the method returns early or the
        // call fails.
        param_data = "";
        Buffer transBuf, revBuf;

        // If the buffers cannot be obtained, the method returns that code and sends nothing.
        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        // With no arguments, the request is just the ORB's call-request header.
        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        // Method id 0 selects Call_DiscoverDevices in the adapter's table.
        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 0);

        rv = mORB.SynchronousCall(mConnectionHandle);
        // The response is parsed only when the ORB reports the call succeeded. Otherwise rv is the
        // transport error, and the out value keeps its default.
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            // From here on, rv is the servant's code as clamped by the adapter, not the transport
            // result.
            rv = resp.ReturnCode;
            // When the remote code is kOutOfMemory, the payload is not read and the out value
            // keeps its default.
            if (rv != VectorLightRPCWrapper.kOutOfMemory) {
                StringMarshaller.Demarshal(ref responsePtr, ref param_data);
            }
            // Removes this response, header and payload together, from the receive buffer, using
            // the size the server wrote into the header.
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    public override int GetDeviceDetails(out string param_data) {
        param_data = "";
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        // Method id 1 matches Call_GetDeviceDetails.
        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 1);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            if (rv != VectorLightRPCWrapper.kOutOfMemory) {
                StringMarshaller.Demarshal(ref responsePtr, ref param_data);
            }
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    public override int GetGpbModel(string param_deviceUid, out Blob param_data) {
        // The blob defaults to null rather than empty, so callers see null after any failure or a
        // kOutOfMemory reply.
        param_data = null;
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);
        // For example, the request size is the header size plus the uid's marshalled size. The
        // arguments must fit behind the header in one reservation.
        bytesToAllocate += StringMarshaller.Size(param_deviceUid);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        // Method id 2 matches Call_GetGpbModel. WriteMsgCallRequest fills only the header, so the
        // arguments are written afterwards.
        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 2);
        IntPtr requestPtr = transBuf.Ptr();
        // Skips the same header size the server skips, so the uid lands where Call_GetGpbModel
        // reads it.
        Marshalling.Skip(ref requestPtr, mORB.GetMsgCallRequestSize(mConnectionHandle));
        StringMarshaller.Marshal(ref requestPtr, param_deviceUid);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            if (rv != VectorLightRPCWrapper.kOutOfMemory) {
                BlobMarshaller.Demarshal(ref responsePtr, ref param_data);
            }
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    /// <summary>
    /// Method id 3. The uid is written before the blob, matching the demarshal order in
    /// Call_WriteGpbModel. The response carries only a return code.
    /// </summary>
    public override int WriteGpbModel(string param_deviceUid, Blob param_data) {
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);
        bytesToAllocate += StringMarshaller.Size(param_deviceUid);
        bytesToAllocate += BlobMarshaller.Size(param_data);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 3);
        IntPtr requestPtr = transBuf.Ptr();
        Marshalling.Skip(ref requestPtr, mORB.GetMsgCallRequestSize(mConnectionHandle));
        StringMarshaller.Marshal(ref requestPtr, param_deviceUid);
        BlobMarshaller.Marshal(ref requestPtr, param_data);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    /// <summary>
    /// Method id 4. The count defaults to 0 when the call fails or the reply is kOutOfMemory.
    /// </summary>
    public override int BackupVasetCount(out uint param_count) {
        param_count = 0;
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 4);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            if (rv != VectorLightRPCWrapper.kOutOfMemory) {
                UIntMarshaller.Demarshal(ref responsePtr, ref param_count);
            }
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    /// <summary>
    /// Method id 5. The request carries one fixed-size uint after the header, and the reply carries
    /// the file content string.
    /// </summary>
    public override int GetVaset(uint param_index, out string param_fileContent) {
        param_fileContent = "";
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);
        bytesToAllocate += UIntMarshaller.Size();

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 5);
        IntPtr requestPtr = transBuf.Ptr();
        Marshalling.Skip(ref requestPtr, mORB.GetMsgCallRequestSize(mConnectionHandle));
        UIntMarshaller.Marshal(ref requestPtr, param_index);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            if (rv != VectorLightRPCWrapper.kOutOfMemory) {
                StringMarshaller.Demarshal(ref responsePtr, ref param_fileContent);
            }
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

    /// <summary>
    /// Method id 6. The command string is sent, and only the remote return code comes back.
    /// </summary>
    public override int ExecuteCommand(string param_command) {
        Buffer transBuf, revBuf;

        int rv = mORB.GetTransmissionBuffers(mConnectionHandle, out transBuf, out revBuf);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;

        uint bytesToAllocate = mORB.GetMsgCallRequestSize(mConnectionHandle);
        bytesToAllocate += StringMarshaller.Size(param_command);

        rv = transBuf.ReserveCapacity(bytesToAllocate);
        if (rv != VectorLightRPCWrapper.kSuccess) return rv;
        transBuf.SetSize(bytesToAllocate);

        mORB.WriteMsgCallRequest(mConnectionHandle, transBuf, bytesToAllocate, mObjectId, mObjectUuid, 6);
        IntPtr requestPtr = transBuf.Ptr();
        Marshalling.Skip(ref requestPtr, mORB.GetMsgCallRequestSize(mConnectionHandle));
        StringMarshaller.Marshal(ref requestPtr, param_command);

        rv = mORB.SynchronousCall(mConnectionHandle);
        if (VectorLightRPCWrapper.CallSucceeded(rv)) {
            MsgCallResponse resp = new MsgCallResponse();
            IntPtr responsePtr = revBuf.Ptr();
            MsgCallResponseMarshaller.Demarshal(ref responsePtr, ref resp);
            rv = resp.ReturnCode;
            revBuf.PopFront(resp.Size);
        }

        return rv;
    }

#region Member variables
    private ORB mORB;
    /// <summary>
    /// Connection on which every call of this proxy gets its buffers and makes its synchronous
    /// call.
    /// </summary>
    private UInt32 mConnectionHandle;
    private UInt32 mObjectId;
    private byte[] mObjectUuid;
#endregion
}

/// <summary>
/// Factory that the ORB uses to create and delete XlApi proxies by object name.
/// </summary>
public class XlApiMgr: IProxyMgr {
    public XlApiMgr(): base() {}

    public int CreateProxy(ORB orb, UInt32 h, string objectName, out IProxy proxy) {
        XlApi p;
        Version v;
        int rv = Globals.CreateProxy(orb, h, objectName, out p, out v);
        if (rv != VectorLightRPCWrapper.kSuccess) {
            proxy = null;
            return rv;
        }

        // A proxy is created only when the looked-up type version equals kInterfaceVersion
        // exactly. Otherwise no proxy is returned and kWrongVersion is reported.
        if (v.MajorVersion != XlApi.kInterfaceVersion.MajorVersion ||
            v.MinorVersion != XlApi.kInterfaceVersion.MinorVersion) {
            proxy = null;
            return VectorLightRPCWrapper.kWrongVersion;
        }

        // Globals.CreateProxy always builds an XlApiProxy on success, so this cast holds.
        proxy = (XlApiProxy)p;
        return VectorLightRPCWrapper.kSuccess;
    }

    public int DeleteProxy(ORB orb, IProxy proxy) {
        return Globals.DeleteProxy(orb, (XlApiProxy)proxy);
    }
}

/// <summary>
/// Base class for server implementations. It registers itself with an ORB under a name and
/// remembers that ORB for the servant's own use.
/// </summary>
public abstract class XlApiServant: XlApi, IServant, System.IDisposable {
    public int ActivateServant(ORB orb, string objectName) {
        int rv = Globals.ActivateServant(orb, this, objectName);
        if (rv == VectorLightRPCWrapper.kSuccess) {
            // ORB is set only after a successful activation, so it stays null if activation fails.
            ORB = orb;
        }
        return rv;
    }

    public int DeactivateServant(ORB orb) {
        return Globals.DeactivateServant(orb, this);
    }

    protected ORB ORB { get; private set; }
}

/// <summary>
/// Static helpers shared by the servant base class and the proxy manager. Each one checks for null
/// arguments and returns kParameterIsNull.
/// </summary>
public class Globals {
    public static int ActivateServant(ORB orb, XlApi servant, string objectName) {
        if (orb == null || servant == null || string.IsNullOrEmpty(objectName)) {
            return VectorLightRPCWrapper.kParameterIsNull;
        }

        // A new adapter is built on each activation. It pins the servant and sets its HandlePtr
        // before the ORB registers it.
        ObjectAdapter oa = new XlApiObjectAdapter(servant);

        return orb.ActivateServant(objectName, oa);
    }

    public static int DeactivateServant(ORB orb, XlApi servant) {
        if (orb == null || servant == null) {
            return VectorLightRPCWrapper.kParameterIsNull;
        }

        return orb.DeactivateServant(servant);
    }

    /// <summary>
    /// Looks up the named object on connection h as type XlDeviceAccess::XlApi 1.0. On success,
    /// returns a proxy bound to the found object and the version reported back in the lookup info.
    /// </summary>
    public static int CreateProxy(ORB orb, UInt32 h, string objectName, out XlApi proxy, out Version v) {
        LookupInfo info = new LookupInfo();
        v = new Version();
        proxy = null;

        if (orb == null || string.IsNullOrEmpty(objectName)) {
            return VectorLightRPCWrapper.kParameterIsNull;
        }

        info.ObjectName = objectName;
        info.ObjectType = "XlDeviceAccess::XlApi";
        info.TypeMajorVersion = 1;
        info.TypeMinorVersion = 0;
        // Set before the lookup. The proxy then uses whatever ObjectId the lookup leaves in info.
        info.ObjectId = 0xFFFFFFFF;

        // On a failed lookup, the proxy stays null and v stays default, and the ORB's code is
        // returned.
        int rv = orb.LookupObject(h, info);
        if (rv != VectorLightRPCWrapper.kSuccess) {
            return rv;
        }

        proxy = new XlApiProxy(orb, h, info);
        v.MajorVersion = info.TypeMajorVersion;
        v.MinorVersion = info.TypeMinorVersion;

        return VectorLightRPCWrapper.kSuccess;
    }

    /// <summary>
    /// The orb argument is only null-checked. The proxy is disposed directly.
    /// </summary>
    public static int DeleteProxy(ORB orb, XlApi proxy) {
        if (orb == null || proxy == null) {
            return VectorLightRPCWrapper.kParameterIsNull;
        }

        proxy.Dispose();

        return VectorLightRPCWrapper.kSuccess;
    }
}

}
