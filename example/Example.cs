/*
 * Dispatches a command line to one library function: args[0] names the function and the remaining
 * arguments are parsed into its parameters. It returns 0 after the call and 1 for an unknown name.
 */
using System;
using Win32Library;
using static Win32Library.Win32;

// Does Inno Setup's part: calls one of the library's functions with the arguments an installer script would pass.
public static class Example {
  public static int Main(string[] args) {
    // Handles arrive as decimal integers, so "4660" becomes handle 0x1234. A missing or unparsable
    // argument throws rather than returning 1.
    IntPtr Handle(int i) => new IntPtr(long.Parse(args[i]));
    int Int(int i) => int.Parse(args[i]);
    switch (args[0]) {
      case "ConvertToIco": InnoWin32Library.ConvertToIco(args[1], args[2]); break;
      case "ConvertToBitmap": InnoWin32Library.ConvertToBitmap(args[1], args[2], Int(3)); break;
      case "ExtractButtonStates": InnoWin32Library.ExtractButtonStates(args[1], args[2], args[3], Int(4)); break;
      case "SetWindowPos": InnoWin32Library.SetWindowPos(Handle(1), Handle(2), Int(3), Int(4), Int(5), Int(6), uint.Parse(args[7])); break;
      case "RoundWindowCorners": InnoWin32Library.RoundWindowCorners(Handle(1)); break;
      case "RoundCorners": WindowEffects.RoundCorners(Handle(1)); break;
      case "ModifyAcrylicState": WindowEffects.ModifyAcrylicState(Handle(1), (AccentState)Enum.Parse(typeof(AccentState), args[2])); break;
      case "ApplyMicra": WindowEffects.ApplyMicra(Handle(1), bool.Parse(args[2])); break;
      default: Console.Error.WriteLine("Unknown function " + args[0]); return 1;
    }
    return 0;
  }
}
