// Frame-real foco&traer-al-frente, estricto.
// Busca FRAME-real (no toolwindow, no hijo) por pid (Win32_Process marker) o clase
// (Chrome_WidgetWin_1/MozillaWindowClass), des-minimiza con ShowWindow
// si IsIconic; foco por 2 vías: SetForeground directo, si no AttachThreadInput
// +BringWindowToTop+SetForeground con la entrada RESTAURADA al terminar.
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Brings a browser's main top-level window to the foreground, given a command-line marker, a
/// process id and an optional log path. Run first looks for frames of the given pid, then falls
/// back to processes whose command line contains the marker. It restores every minimized frame and
/// hands the first one to Focus. Focus tries a plain foreground request, then retries while
/// attached to the current foreground thread's input, and Settled polls to confirm the result. Exit
/// codes: 0 focused, 1 exception, 2 too few args, 3 no frame, 4 focus refused.
/// </summary>
static class Program {
    const int SW_RESTORE = 9, GWL_EXSTYLE = -20, WS_EX_TOOLWINDOW = 0x80;
    static string logFile;
    /// <summary>
    /// Logging is off unless a third argument set logFile, and write failures are swallowed, so
    /// logging never changes the exit code.
    /// </summary>
    static void Log(string m) {
        if (string.IsNullOrEmpty(logFile)) return;
        try { System.IO.File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss") + " " + m + "\r\n"); }
        catch { }
    }

    static int Main(string[] args) {
        if (args.Length >= 3) logFile = args[2];
        if (args.Length < 2) { Log("too few args"); return 2; }
        try {
            // An unparsable pid leaves 0, which skips the pid lookup and goes straight to the
            // marker search.
            uint pid; uint.TryParse(args[1], out pid);
            return Run(args[0], pid);
        } catch (Exception e) { Log("FATAL " + e); return 1; }
    }

    static int Run(string marker, uint pid) {
        var pids = new HashSet<uint>();
        var frames = new List<IntPtr>();
        if (pid != 0) { pids.Add(pid); frames = Frames(pids); }
        // The marker search replaces the pid set, so Settled later accepts windows of any matching
        // process.
        if (frames.Count == 0) { pids = FindPids(marker); frames = Frames(pids); }
        if (frames.Count == 0) { Log("no window for pid " + pid); return 3; }

        // Every minimized frame is restored, not just the one that gets focus.
        foreach (var f in frames) if (Native.IsIconic(f)) Native.ShowWindow(f, SW_RESTORE);
        // The target is the first frame found in enumeration order.
        var h = frames[0];
        bool focused = Focus(h, pids);
        Log((focused ? "shown" : "shown, focus refused") + " hwnd=" + h + " of " + frames.Count);
        return focused ? 0 : 4;
    }

    static bool Focus(IntPtr h, HashSet<uint> pids) {
        Native.SetForegroundWindow(h);
        // A direct request is enough when the system lets this process take the foreground.
        if (Settled(h, pids)) return true;
        var fg = Native.GetForegroundWindow();
        uint fgPid; uint fgTid = fg == IntPtr.Zero ? 0 : Native.GetWindowThreadProcessId(fg, out fgPid);
        uint me = Native.GetCurrentThreadId();
        // There is no attach to our own thread or when there is no foreground window, and attached
        // records whether a detach is needed.
        bool attached = fgTid != 0 && fgTid != me && Native.AttachThreadInput(me, fgTid, true);
        try { Native.BringWindowToTop(h); Native.SetForegroundWindow(h); }
        finally { if (attached) Native.AttachThreadInput(me, fgTid, false); }
        return Settled(h, pids);
    }

    /// <summary>
    /// Polls the foreground up to 10 times, 20 ms apart (about 200 ms). Success is the target
    /// itself or any window of a process in pids, such as a dialog.
    /// </summary>
    static bool Settled(IntPtr h, HashSet<uint> pids) {
        for (int i = 0; i < 10; i++) {
            var fg = Native.GetForegroundWindow();
            if (fg == h) return true;
            if (fg != IntPtr.Zero) {
                uint p; Native.GetWindowThreadProcessId(fg, out p);
                if (pids.Contains(p)) return true; // otra ventana de la misma app (popup)
            }
            System.Threading.Thread.Sleep(20);
        }
        return false;
    }

    /// <summary>
    /// Keeps visible, unowned, non-tool top-level windows whose class starts with one of the two
    /// accepted prefixes and whose process is in pids. An empty set returns an empty list without
    /// enumerating.
    /// </summary>
    static List<IntPtr> Frames(HashSet<uint> pids) {
        var found = new List<IntPtr>();
        if (pids.Count == 0) return found;
        Native.EnumWindows((h, l) => {
            if (!Native.IsWindowVisible(h)) return true;
            // GetWindow command 4 returns the owner, and owned windows are popups rather than
            // frames.
            if (Native.GetWindow(h, 4) != IntPtr.Zero) return true; // owned (popup)
            if ((Native.GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) != 0) return true;
            var cls = new StringBuilder(64); Native.GetClassName(h, cls, 64);
            string c = cls.ToString();
            if (!c.StartsWith("Chrome_WidgetWin_1") && !c.StartsWith("MozillaWindowClass")) return true;
            uint p; Native.GetWindowThreadProcessId(h, out p);
            if (pids.Contains(p)) found.Add(h);
            // Returning true keeps enumeration going so every matching frame is found.
            return true;
        }, IntPtr.Zero);
        return found;
    }

    /// <summary>
    /// Queries WMI for a fixed list of executable names and keeps the ids whose command line
    /// contains marker. Processes with a null command line are skipped.
    /// </summary>
    static HashSet<uint> FindPids(string marker) {
        var pids = new HashSet<uint>();
        using (var s = new ManagementObjectSearcher(
            "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name='chrome.exe' OR Name='logindeck.exe' OR Name='antiorbit.exe' OR Name='camoufox.exe' OR Name='firefox.exe'")) {
            foreach (ManagementObject o in s.Get()) {
                var cl = o["CommandLine"] as string;
                if (cl != null && cl.Contains(marker)) pids.Add((uint)o["ProcessId"]);
            }
        }
        return pids;
    }
}

/// <summary>
/// P/Invoke declarations for the user32 and kernel32 calls used above.
/// </summary>
static class Native {
    public delegate bool EnumProc(IntPtr h, IntPtr l);
    [DllImport("user32.dll")] public static extern bool EnumWindows(EnumProc cb, IntPtr l);
    [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll")] public static extern bool IsIconic(IntPtr h);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] public static extern int GetClassName(IntPtr h, StringBuilder s, int n);
    [DllImport("user32.dll")] public static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
    [DllImport("user32.dll")] public static extern IntPtr GetWindow(IntPtr h, uint cmd);
    [DllImport("user32.dll")] public static extern int GetWindowLong(IntPtr h, int index);
    [DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr h, int cmd);
    [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr h);
    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] public static extern bool BringWindowToTop(IntPtr h);
    [DllImport("user32.dll")] public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);
    [DllImport("kernel32.dll")] public static extern uint GetCurrentThreadId();
}
