using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

// The engine and the games are singletons over one graphics device: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FairyEngine.Tests
{
    /// <summary>
    /// One hidden MonoGame game whose GraphicsDevice is handed to Renderer.Instance, with the
    /// default effects loaded. OpenGL answers only on the thread that made the device, so all
    /// graphics work runs on one thread of this fixture, through Run.
    /// Use: put [Collection(GraphicsCollection.Name)] on the test class, take a GraphicsFixture in
    /// its constructor and call fixture.Run(() => ...) around the code that needs the device.
    /// </summary>
    public sealed class GraphicsFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Game Game { get; private set; }

        public GraphicsFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.Start();

            Run(() =>
            {
                GameFixture.CleanEngine();
                Game = new Game();
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(Game);
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                Renderer.Instance.Initialize(Game.GraphicsDevice);
                Renderer.Instance.LoadDefaultEffects(Game.Content);
            });
        }

        /// <summary>
        /// Runs the action on the graphics thread and waits for it; its exception is thrown here.
        /// </summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition(Name)]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
    {
        public const string Name = "Graphics";
    }
}
