// Stands in for the interop of Windows' Network List Manager type library (NETWORKLIST), which no package serves.
// The four placeholders keep IsConnectedToInternet in its vtable slot.
using System.Runtime.InteropServices;

namespace NETWORKLIST {
  [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
  public interface INetworkListManager {
    void GetNetworks();
    void GetNetwork();
    void GetNetworkConnections();
    void GetNetworkConnection();
    bool IsConnectedToInternet { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
  }

  [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), CoClass(typeof(NetworkListManagerClass))]
  public interface NetworkListManager : INetworkListManager { }

  [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
  public class NetworkListManagerClass { }
}
