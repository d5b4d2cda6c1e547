// Runs a real game class hidden on its own thread, for tests that drive its screens.
// Use (one collection per game class; xunit makes the fixture when the collection starts and
// disposes it when it ends, so one Game is alive at a time):
//   [CollectionDefinition("JigsawGuru")]
//   public class JigsawGuruCollection : ICollectionFixture<GameFixture<JigsawGuru.JigsawGuru>> { }
//   [Collection("JigsawGuru")] public class T { public T(GameFixture<JigsawGuru.JigsawGuru> g) { g.Begin(); } }
// g.Run(() => ...) runs code on the game's thread (OpenGL answers only there); the helpers below
// go there themselves. g.Select("MainMenu"); g.Frames(n, kb, pad) updates and draws n frames as
// the game's Update does; g.Press(Keys.Space) / g.Press(Buttons.A) releases, presses and releases
// (screens need a released frame before a press); g.PadStart() holds Start on a virtual SDL pad
// for screens that read GamePad.GetState themselves (StartMenu); g.Screen is the current screen,
// g.Find<T>() a registered one, g.Confirming/g.ConfirmText the confirmation dialog;
// GameFixture.Field<T>(obj, "name") / SetField read and write a private field, of a base class
// too; g.SavePath("x.xml") is a file in the save container, g.WriteSave("x.xml", text) writes
// one, g.Saves() lists them; g.Mouse(x, y, down) puts the mouse on the window for a frame.
// g.Begin() empties the saves, closes a pending confirmation and
// turns trial mode back on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace FairyEngine.Tests
{
    public static class GameFixture
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Gives the engine's singletons the state they had when the process started (their
        /// caches hold the textures, fonts and sounds of an earlier game's devices).
        /// </summary>
        public static void CleanEngine()
        {
            UIThread();
            foreach (object single in new object[] { GameScreenManager.Instance, Renderer.Instance, SoundPlayer.Instance,
                Serializer.Instance, MultitouchHelpers.Instance, PhotoChooser.Instance })
            {
                object fresh = Activator.CreateInstance(single.GetType(), true);
                foreach (FieldInfo f in single.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(single, f.GetValue(fresh));
            }
            typeof(MediaPlayer).GetField("MediaStateChanged", All).SetValue(null, null);
            // A disposed game shut OpenAL down but left it marked as started.
            FieldInfo sound = typeof(SoundEffect).GetField("_systemState", All);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
            FakeMouse();
            GuideHelpers.Player = PlayerIndex.One;
            Guide.IsTrialMode = true;
            GuideHelpers.CheckTrialMode();
        }

        /// <summary>
        /// The pointer the games see: MonoGame reads SDL's global mouse state, for which these
        /// stand in from the game's start on.
        /// </summary>
        public static int MouseX, MouseY, MouseButtons;

        private static void FakeMouse()
        {
            FieldInfo sdlMouse = typeof(Game).Assembly.GetType("Sdl+Mouse").GetField("GetGlobalState");
            ParameterExpression x = Expression.Parameter(typeof(int).MakeByRefType()), y = Expression.Parameter(typeof(int).MakeByRefType());
            Func<string, Expression> read = name => Expression.Field(null, typeof(GameFixture).GetField(name));
            sdlMouse.SetValue(null, Expression.Lambda(sdlMouse.FieldType, Expression.Block(Expression.Assign(x, read("MouseX")), Expression.Assign(y, read("MouseY")),
                Expression.Convert(read("MouseButtons"), sdlMouse.FieldType.GetMethod("Invoke").ReturnType)), x, y).Compile());
        }

        /// <summary>Makes this thread MonoGame's UI thread, the one graphics calls must come from.</summary>
        public static void UIThread()
        {
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", All)
                .SetValue(null, Environment.CurrentManagedThreadId);
        }

        public static T Field<T>(object obj, string name)
        {
            return (T)FieldOf(obj, name).GetValue(obj);
        }

        public static void SetField(object obj, string name, object value)
        {
            FieldOf(obj, name).SetValue(obj, value);
        }

        private static FieldInfo FieldOf(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null)
                    return f;
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        /// <summary>Attaches a virtual SDL game controller; returns its joystick.</summary>
        public static IntPtr AttachPad()
        {
            return SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern IntPtr SDL_JoystickOpen(int index);

        [DllImport("libSDL2-2.0.so.0")]
        public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    }

    public sealed class GameFixture<TGame> : IDisposable where TGame : Game, new()
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;
        private IntPtr pad;

        public TGame Game { get; private set; }

        /// <summary>EASYSTORAGE_ROOT of this game: a fresh temporary folder.</summary>
        public string SaveRoot { get; private set; }

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            SaveRoot = Directory.CreateTempSubdirectory().FullName;
            Run(() =>
            {
                Environment.SetEnvironmentVariable("EASYSTORAGE_ROOT", SaveRoot);
                Guide.IsTrialMode = true;
                GameFixture.UIThread();
                Game = new TGame();
                GameFixture.CleanEngine();
                SoundEffect.MasterVolume = MediaPlayer.Volume = 1f;
                Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Runs the action on the game's thread and waits; its exception is thrown here.
        /// </summary>
        public void Run(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// A clean start for a test: no saves, no pending confirmation, trial mode, no exit asked.
        /// </summary>
        public void Begin()
        {
            foreach (string file in Directory.GetFiles(SaveRoot, "*", SearchOption.AllDirectories))
                File.Delete(file);
            GameFixture.SetField(GameScreenManager.Instance, "confirmationInProgress", false);
            GameScreenManager.Instance.ExitRequested = false;
            Guide.IsTrialMode = true;
            GuideHelpers.CheckTrialMode();
        }

        public IGameScreen Select(string name, params object[] args)
        {
            return Run(() => GameScreenManager.Instance.Select(name, args));
        }

        public IGameScreen Screen
        {
            get { return GameFixture.Field<IGameScreen>(GameScreenManager.Instance, "currentScreen"); }
        }

        public T Find<T>() where T : IGameScreen
        {
            return GameFixture.Field<IList<IGameScreen>>(GameScreenManager.Instance, "gameScreens").OfType<T>().First();
        }

        public bool Confirming
        {
            get { return GameFixture.Field<bool>(GameScreenManager.Instance, "confirmationInProgress"); }
        }

        /// <summary>The first text block of the confirmation dialog on show.</summary>
        public string ConfirmText
        {
            get { return string.Join(" ", GameFixture.Field<string[]>(GameScreenManager.Instance.ConfirmationDlg, "text1")); }
        }

        /// <summary>
        /// Updates and draws n frames of 1/60 s, as the game's Update and Draw do.
        /// </summary>
        public void Frames(int n, KeyboardState kb = default(KeyboardState), GamePadState pad = default(GamePadState))
        {
            Run(() =>
            {
                for (int i = 0; i < n; i++)
                {
                    GameScreenManager.Instance.Update(1 / 60f, kb, pad, default(TouchCollection));
                    GameScreenManager.Instance.Draw();
                }
            });
        }

        /// <summary>
        /// Puts the mouse at a point of the game's window, with its button down or up, for a frame.
        /// </summary>
        public void Mouse(int x, int y, bool down)
        {
            Rectangle window = Run(() => Game.Window.ClientBounds);
            GameFixture.MouseX = window.X + x;
            GameFixture.MouseY = window.Y + y;
            GameFixture.MouseButtons = down ? 1 : 0;
            Frames(1);
        }

        public void Press(Keys key)
        {
            Frames(1);
            Frames(1, new KeyboardState(key));
            Frames(1);
        }

        public void Press(Buttons button)
        {
            Frames(1);
            Frames(1, default(KeyboardState), new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button));
            Frames(1);
        }

        /// <summary>
        /// Holds Start on a virtual SDL game controller (player one) for a few frames, then lets
        /// it go: for screens that ask GamePad.GetState themselves.
        /// </summary>
        public void PadStart()
        {
            PadButton(6, true);
            Frames(3);
            PadButton(6, false);
            Frames(1);
        }

        /// <summary>Holds or lets go a button of the virtual pad: 4 is Back, 6 is Start.</summary>
        public void PadButton(int button, bool down)
        {
            Run(() =>
            {
                if (pad == IntPtr.Zero)
                {
                    pad = GameFixture.AttachPad();
                }
                GameFixture.SDL_JoystickSetVirtualButton(pad, button, (byte)(down ? 1 : 0));
                PumpEvents();
            });
        }

        // The SDL event loop of the platform: adds the pad to GamePad and updates its buttons.
        private void PumpEvents()
        {
            object platform = GameFixture.Field<object>(Game, "Platform");
            platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(platform, null);
        }

        public string SavePath(string file)
        {
            return Path.Combine(SaveRoot, ApplicationHelpers.ApplicationShortName, file);
        }

        public void WriteSave(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath(file)));
            File.WriteAllText(SavePath(file), text);
        }

        public string[] Saves()
        {
            string folder = Path.Combine(SaveRoot, ApplicationHelpers.ApplicationShortName);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
        }

        public void Dispose()
        {
            Run(() =>
            {
                // Without its handler, stopping the song doesn't start the next one, so no song
                // streams while the game goes.
                typeof(MediaPlayer).GetField("MediaStateChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                MediaPlayer.Stop();
                Game.Dispose();
            });
            work.CompleteAdding();
            thread.Join();
            Directory.Delete(SaveRoot, true);
        }
    }
}
