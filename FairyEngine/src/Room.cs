using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    /// <summary>
    /// A room is just a scene with utility methods to directly interact with it.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// Possible result for the update method.
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// In progress.
            /// </summary>
            InProgress = 0,

            /// <summary>
            /// Level has been completed.
            /// </summary>
            Completed = 1,

            /// <summary>
            /// Level has been detected.
            /// </summary>
            Detected = 2,

            /// <summary>
            /// Reset the position of the robot.
            /// </summary>
            ResetPosition = 3,
        };



        protected string levelName;
        protected Scene level;
        protected Lift[] lifts;
        protected Door[] doors;
        protected Interact[] interacts;
        protected ConveyorBelt[] conveyors;


        /// <summary>
        /// Create the room but do not load it yet.
        /// </summary>
        /// <param name="levelName">Name of the XML level file.</param>
        public Room(string levelName)
        {
            this.levelName = levelName;
        }


        //------------------------------------------------------------------------

        #region Level Management Methods

        /// <summary>
        /// Load the level.
        /// </summary>
        /// <param name="camera">Main camera.</param>
        public virtual void Load(Camera camera)
        {
            // load the level
            string name = Path.GetFileNameWithoutExtension(levelName);
            // The scene is named after the file name without folder or extension, so
            // "Levels/room1.xml" gives "room1".
            level = new Scene(name);
            // A missing or malformed file leaves the scene empty rather than throwing, and every
            // array below is then empty.
            level.ReadXml(levelName);

            // find lifts, doors and interactable objects
            lifts = Scene.FindObjects<Lift>(level);
            doors = Scene.FindObjects<Door>(level);
            interacts = Scene.FindObjects<Interact>(level);
            conveyors = Scene.FindObjects<ConveyorBelt>(level);
        }


        /// <summary>
        /// Load level content.
        /// Must be called after all loadable game element are added to the scene.
        /// </summary>
        /// <param name="contentMgr">Content manager.</param>
        public virtual void LoadContent(ContentManager contentMgr)
        {
        }
        
        
        /// <summary>
        /// Update the level.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="robotWorldAABB">World AABB of the robot.</param>
        /// <param name="actionPressed">Primary action key pressed.</param>
        /// <param name="wantedDirection">Wanted direction of the robot.</param>
        /// <param name="robotDelta">Delta of the robot.</param>
        /// <returns>Object containing states to perform some actions.</returns>
        public virtual Result Update(float deltaTime,
            BoxData robotWorldAABB, bool actionPressed, float wantedDirection,
            out Vector3 robotDelta)
        {
            // Lifts run first because they produce the vertical delta handed back to the caller;
            // only the Y component is ever non-zero.
            robotDelta = Vector3.UnitY * UpdateLifts(deltaTime,
                robotWorldAABB, actionPressed, wantedDirection);
            UpdateDoors(deltaTime, robotWorldAABB);
            UpdateInteracts(robotWorldAABB, actionPressed);
            UpdateConveyors(deltaTime, robotWorldAABB);

            // The base room never finishes or detects; subclasses override Update to return other
            // results.
            return Result.InProgress;
        }


        /// <summary>
        /// Update lifts.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="robotWorldAABB">Robot world AABB.</param>
        /// <param name="actionPressed">Table of pressed button.</param>
        /// <param name="wantedDirection">Wanted direction of the robot.</param>
        /// <returns>Lift delta applied to the player.</returns>
        protected virtual float UpdateLifts(float deltaTime,
            BoxData robotWorldAABB, bool actionPressed, float wantedDirection)
        {
            // Stays zero when the robot is in no lift, so the caller applies no vertical movement.
            float robotDelta = 0.0f;

            foreach (Lift lift in lifts)
            {
                // A call is placed only on a frame where the action key is pressed; holding it
                // places the call again every frame.
                if (actionPressed)
                {
                    Lift.CallInfo? wantedFloor = lift.InCallPosition(robotWorldAABB);
                    if (wantedFloor != null)
                        lift.PlaceCall(wantedFloor.Value);
                }

                bool isInside = lift.Contains(robotWorldAABB);
                // Every lift is updated each frame whether or not the robot is near it, so lifts
                // keep moving on their own.
                float y = lift.Update(deltaTime, isInside, wantedDirection);

                // If the robot's box is inside several lifts, the last one in scene order wins.
                if (isInside)
                    robotDelta = y;
            }

            return robotDelta;
        }


        /// <summary>
        /// Update doors.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="robotWorldAABB">Robot world AABB.</param>
        protected virtual void UpdateDoors(float deltaTime, BoxData robotWorldAABB)
        {
            foreach (Door door in doors)
            {
                // A door opens only while the robot's box is inside it, so it closes again once
                // the robot leaves.
                bool isOpening = door.Contains(robotWorldAABB);
                door.Update(deltaTime, isOpening);
            }
        }


        /// <summary>
        /// Update interactable objects.
        /// </summary>
        /// <param name="robotWorldAABB">Robot world AABB.</param>
        /// <param name="actionPressed">Table of pressed button.</param>
        protected virtual void UpdateInteracts(BoxData robotWorldAABB, bool actionPressed)
        {
            // The whole scene is passed so an interactive object can act on other objects in it.
            foreach (Interact interact in interacts)
                interact.Update(level, robotWorldAABB, actionPressed);
        }


        /// <summary>
        /// Update conveyors.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="robotWorldAABB">Robot world AABB.</param>
        protected virtual void UpdateConveyors(float deltaTime, BoxData robotWorldAABB)
        {
            foreach (ConveyorBelt conveyor in conveyors)
                conveyor.Update(deltaTime, robotWorldAABB);
        }


        /// <summary>
        /// Draw the level.
        /// </summary>
        /// <param name="viewProjection">Camera transformation.</param>
        public virtual void Draw(Matrix viewProjection)
        {
            level.Draw(viewProjection);
        }


        /// <summary>
        /// Adjust the camera.
        /// </summary>
        /// <param name="camera">Current camera.</param>
        /// <param name="debugCamera">Set to true when the debug camera is enabled.</param>
        public virtual void AdjustCamera(Camera camera, bool debugCamera)
        {
        }


        /// <summary>
        /// Prevent controls.
        /// </summary>
        /// <returns>True to prevent controls.</returns>
        public virtual bool BlockedControls()
        {
            return false;
        }


        /// <summary>
        /// Prevent text for blobs.
        /// </summary>
        /// <returns>True to prevent for blobs.</returns>
        public virtual bool BlockedText()
        {
            return false;
        }

        #endregion


        #region Physics, Traigger and Info Methods

        /// <summary>
        /// Launch a ray cast.
        /// </summary>
        /// <param name="rayStart">Start position.</param>
        /// <param name="rayDir">Direction.</param>
        /// <param name="rayLength">Ray length.</param>
        /// <returns>Null if nothing have been hit. Otherwise hit callback data.</returns>
        public HitResult? RecursiveRayCast(Vector3 rayStart, Vector3 rayDir, float rayLength)
        {
            return level.RecursiveRayCast(rayStart, rayDir, rayLength);
        }


        /// <summary>
        /// Returns the text to display indicating that the player can interact
        /// with the game element, or null to not display anything.
        /// </summary>
        /// <param name="robotWorldAABB">Robot world AABB.</param>
        /// <returns>The interact text string.</returns>
        public string InteractText(BoxData robotWorldAABB)
        {
            foreach (Interact interact in interacts)
            {
                // The first interactive object that contains the robot wins, in scene order.
                if (interact.Contains(robotWorldAABB))
                    return interact.Description ?? "{A}";
            }
            return null;
        }


        /// <summary>
        /// Return some information to display when debugging.
        /// </summary>
        /// <returns>Text to display for debugging.</returns>
        public string DebugText(BoxData robotWorldAABB)
        {
            // Returns an empty string, not null, when the robot is in no lift and no call box.
            string msg = "";

            // lifts
            foreach (Lift lift in lifts)
            {
                if (lift.Contains(robotWorldAABB))
                    msg += "[in " + lift.Name + "]";

                Lift.CallInfo? wantedFloor = lift.InCallPosition(robotWorldAABB);
                if (wantedFloor != null)
                    msg += "[callbox " + lift.Name +
                        " floor " + wantedFloor.Value.Floor + "]";
            }

            return msg;
        }

        #endregion
    }
}
