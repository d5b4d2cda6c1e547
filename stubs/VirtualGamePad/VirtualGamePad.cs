// Stands in for: a game pad (Xbox 360 controller) on a machine that has none.
//
// A .NET startup hook, loaded with DOTNET_STARTUP_HOOKS=<path to VirtualGamePad.dll>.
// Once MonoGame (DesktopGL) has loaded SDL2 and initialised its joystick and game controller
// subsystems, it attaches one SDL virtual joystick of type "game controller" to that same SDL
// instance; MonoGame then sees it arrive as player one. Its only behaviour: the Start button
// (SDL game controller button 6) is held while Tab is held on the keyboard of the game's
// window; no screen of either game reads Tab itself. If a real game controller is already
// connected, it attaches nothing.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

internal class StartupHook
{
    private static int started;

    public static void Initialize()
    {
        // Start only in processes that load MonoGame, so other .NET programs that inherit the
        // environment variable (dotnet CLI, MSBuild, test hosts without MonoGame) are untouched.
        AppDomain.CurrentDomain.AssemblyLoad += (s, e) => Consider(e.LoadedAssembly);
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            Consider(a);
    }

    private static void Consider(Assembly a)
    {
        if (a.GetName().Name != "MonoGame.Framework" || Interlocked.Exchange(ref started, 1) != 0)
            return;
        var thread = new Thread(VirtualGamePad.Run) { IsBackground = true, Name = "VirtualGamePad" };
        thread.Start();
    }
}

internal static unsafe class VirtualGamePad
{
    private const string SdlSoname = "libSDL2-2.0.so.0";
    private const int RTLD_LAZY = 0x1, RTLD_NOLOAD = 0x4;
    private const uint SDL_INIT_JOYSTICK = 0x200, SDL_INIT_GAMECONTROLLER = 0x2000;
    private const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;
    private const int AxisCount = 6;        // SDL_CONTROLLER_AXIS_MAX
    private const int ButtonCount = 15;     // A, B, X, Y, Back, Guide, Start, sticks, shoulders, d-pad
    private const int ButtonStart = 6;      // SDL_CONTROLLER_BUTTON_START
    private const int ScancodeTab = 43;     // SDL_SCANCODE_TAB

    [DllImport("libc.so.6", EntryPoint = "dlopen")]
    private static extern IntPtr dlopen_libc(string file, int mode);

    [DllImport("libdl.so.2", EntryPoint = "dlopen")]
    private static extern IntPtr dlopen_libdl(string file, int mode);

    private static IntPtr DlopenNoLoad(string file)
    {
        try { return dlopen_libc(file, RTLD_LAZY | RTLD_NOLOAD); }
        catch (EntryPointNotFoundException) { return dlopen_libdl(file, RTLD_LAZY | RTLD_NOLOAD); }
        catch (DllNotFoundException) { return dlopen_libdl(file, RTLD_LAZY | RTLD_NOLOAD); }
    }

    private static void Log(string message) => Console.Error.WriteLine("VirtualGamePad: " + message);

    public static void Run()
    {
        try
        {
            if (!OperatingSystem.IsLinux())
                return;

            // Bind to the SDL that MonoGame has already loaded: RTLD_NOLOAD never loads a copy of
            // its own, and asking by soname matches the loaded library whatever path MonoGame used.
            IntPtr sdl;
            while ((sdl = DlopenNoLoad(SdlSoname)) == IntPtr.Zero)
                Thread.Sleep(20);

            var wasInit = (delegate* unmanaged<uint, uint>)NativeLibrary.GetExport(sdl, "SDL_WasInit");
            const uint wanted = SDL_INIT_JOYSTICK | SDL_INIT_GAMECONTROLLER;
            while ((wasInit(wanted) & wanted) != wanted)
                Thread.Sleep(20);

            if (!NativeLibrary.TryGetExport(sdl, "SDL_JoystickAttachVirtual", out IntPtr attachPtr))
            {
                Log("this SDL2 has no SDL_JoystickAttachVirtual (needs SDL >= 2.0.14); no virtual pad.");
                return;
            }
            var attach = (delegate* unmanaged<int, int, int, int, int>)attachPtr;
            var lockJoysticks = (delegate* unmanaged<void>)NativeLibrary.GetExport(sdl, "SDL_LockJoysticks");
            var unlockJoysticks = (delegate* unmanaged<void>)NativeLibrary.GetExport(sdl, "SDL_UnlockJoysticks");
            var numJoysticks = (delegate* unmanaged<int>)NativeLibrary.GetExport(sdl, "SDL_NumJoysticks");
            var isGameController = (delegate* unmanaged<int, int>)NativeLibrary.GetExport(sdl, "SDL_IsGameController");
            var open = (delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen");
            var setAxis = (delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis");
            var setButton = (delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton");
            var getKeyboardState = (delegate* unmanaged<int*, byte*>)NativeLibrary.GetExport(sdl, "SDL_GetKeyboardState");
            var getError = (delegate* unmanaged<IntPtr>)NativeLibrary.GetExport(sdl, "SDL_GetError");

            IntPtr joystick = IntPtr.Zero;
            lockJoysticks();
            try
            {
                int count = numJoysticks();
                for (int i = 0; i < count; i++)
                {
                    if (isGameController(i) != 0)
                    {
                        Log("a game controller is connected; no virtual pad.");
                        return;
                    }
                }
                int index = attach(SDL_JOYSTICK_TYPE_GAMECONTROLLER, AxisCount, ButtonCount, 0);
                if (index >= 0)
                    joystick = open(index);
                if (joystick != IntPtr.Zero)
                {
                    // Triggers rest at the bottom of their range (0 would read as half pressed).
                    setAxis(joystick, 4, short.MinValue);
                    setAxis(joystick, 5, short.MinValue);
                }
            }
            finally
            {
                unlockJoysticks();
            }
            if (joystick == IntPtr.Zero)
            {
                Log("could not attach a virtual game controller: " + Marshal.PtrToStringUTF8(getError()));
                return;
            }
            Log("virtual game controller attached; Tab holds Start.");

            byte held = 0;
            while (true)
            {
                Thread.Sleep(16);
                byte* keys = getKeyboardState(null);
                byte down = (byte)(keys[ScancodeTab] != 0 ? 1 : 0);
                if (down == held)
                    continue;
                lockJoysticks();
                try
                {
                    if ((wasInit(SDL_INIT_JOYSTICK) & SDL_INIT_JOYSTICK) == 0)
                        return; // SDL has shut down; the joystick is gone.
                    setButton(joystick, ButtonStart, down);
                }
                finally
                {
                    unlockJoysticks();
                }
                held = down;
            }
        }
        catch (Exception e)
        {
            Log(e.GetType().Name + ": " + e.Message);
        }
    }
}
