/*
 * Checks the messages DeviceRpcException builds from a code alone and from a function name with a
 * code, including codes it has no name for.
 */
using Xunit;
using XlDeviceAccess.Shared;

public class DeviceRpcExceptionTests {
    [Fact]
    public void MessagesNameTheCodesConstant() {
        Assert.Equal("ObjectNotFound", new DeviceRpcException(-13).Message);
        Assert.Equal("Unknown Error Code: 7", new DeviceRpcException(7).Message);
        Assert.Equal("Function Call failed with error code: [-20 - kInvalidReturnCode]", new DeviceRpcException("Call", -20).Message);
        Assert.Equal("Function Call failed with error code: [7 - kUnknown Error Code: 7]", new DeviceRpcException("Call", 7).Message);
    }
}
