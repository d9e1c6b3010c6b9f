// Stand-in for the control point of the player's host process. The real host is not part of
// this source; this one only keeps the state it was last asked for (running after Restart,
// stopped after Shutdown). It never restarts or closes the program.
namespace App.Player {
  public enum ControlCode {
    Restart,
    Shutdown
  }

  public static class PlayerHost {
    public static bool IsRunning { get; private set; }

    public static void Send( ControlCode code ) => IsRunning = code == ControlCode.Restart;
  }
}
