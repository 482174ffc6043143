/*
 * Creates one COM instance from a CLSID when the type initializes and reads its internet-connected
 * flag on each IsConnected access.
 */
using NETWORKLIST;
using System;
using System.Runtime.InteropServices;

namespace Win32Library {
  public static class InternetConnectionChecker {
    private static readonly INetworkListManager s_networkListManager = (NetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
    public static bool IsConnected => s_networkListManager.IsConnectedToInternet;
  }
}
