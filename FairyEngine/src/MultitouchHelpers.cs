/*
 * Routes gesture input either to the XNA TouchPanel or to an IMultitouchSimulator, through one
 * shared instance. While Simulator is null, EnabledGestures, IsGestureAvailable and ReadGesture
 * all go to TouchPanel; once a simulator is assigned, they all go to it instead. The choice is
 * made again on each call, so assigning or clearing Simulator at run time redirects the next read.
 * Gestures enabled on one source are not copied to the other.
 */
using Microsoft.Xna.Framework.Input.Touch;

namespace FairyEngine
{
    public sealed class MultitouchHelpers
    {
        /// <summary>
        /// Private, so Instance is the only way to reach the helper.
        /// </summary>
        private MultitouchHelpers()
        {
        }

        public static MultitouchHelpers Instance
        {
            get { return instance; }
        }

        // If set, use the simulator instead of calling the actual gesture routines
        private static readonly MultitouchHelpers instance = new MultitouchHelpers();
        private IMultitouchSimulator simulator;

        public IMultitouchSimulator Simulator
        {
            get { return simulator; }
            set { simulator = value; }
        }

        public GestureType EnabledGestures
        {
            get
            {
                if (simulator == null)
                {
                    return Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures;
                }
                return simulator.EnabledGestures;
            }
            set
            {
                if (simulator != null)
                {
                    simulator.EnabledGestures = value;
                }
                else
                {
                    Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures = value;
                }
            }
        }

        public bool IsGestureAvailable
        {
            get
            {
                if (simulator == null)
                {
                    return Microsoft.Xna.Framework.Input.Touch.TouchPanel.IsGestureAvailable;
                }
                return simulator.IsGestureAvailable;
            }
        }

        /// <summary>
        /// This reads from the same source that IsGestureAvailable checked only if Simulator was
        /// not changed between the two calls.
        /// </summary>
        public GestureSample ReadGesture()
        {
            if (simulator == null)
            {
                return Microsoft.Xna.Framework.Input.Touch.TouchPanel.ReadGesture();
            }
            return simulator.ReadGesture();
        }
    }
}
