using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// A class that implements a working lift with multiple floors.
    /// </summary>
    public class Lift : Object3D
    {
        /// <summary>
        /// Outer container owned by this lift; CreateMesh empties and refills it, so nothing added
        /// to it directly survives a rebuild.
        /// </summary>
        private Scene scene;
        /// <summary>
        /// The cabin scene read from LiftFile; it stays null until LiftFile is set, and its Y
        /// position is the lift's current height.
        /// </summary>
        private Scene lift;
        private Floor[] floors;
        private int currentFloor;
        private int initialFloor;
        private string liftFile;
        /// <summary>
        /// Travel state: 0 when stationary, 1 going up, -1 going down. Update only moves the cabin
        /// while this is non-zero.
        /// </summary>
        private float direction;
        private TriggerBox trigger;
        private CallStatus callStatus;
        private int callFloor;
        private int callButton;
        /// <summary>
        /// Index 0 is the "leftwall" and index 1 the "rightwall" of the cabin scene; Update toggles
        /// both, so both must exist once the lift moves.
        /// </summary>
        private Object3D[] liftWalls = new Object3D[2];
        /// <summary>
        /// Scaled by deltaTime and by the current floor's speed factor to give the travel per
        /// update.
        /// </summary>
        private float speed = 1.0f;

        /// <summary>
        /// Gets or sets the floors that can be accessed by the lift.
        /// </summary>
        public Floor[] Floors
        {
            get
            {
                return floors;
            }

            set
            {
                floors = value;
            }
        }

        /// <summary>
        /// Gets or sets the floor at which the lift currently is stationed.
        /// </summary>
        public int CurrentFloor
        {
            get
            {
                return currentFloor;
            }

            set
            {
                // Goes through SetFloor so the old floor releases its walls and the new one opens
                // them; assigning the field directly would leave wall collision out of step.
                SetFloor(value);
            }
        }

        /// <summary>
        /// Gets or sets the floor at which the lift is initially stationed.
        /// </summary>
        public int InitialFloor
        {
            get
            {
                return initialFloor;
            }

            set
            {
                initialFloor = value;
            }
        }

        /// <summary>
        /// Gets or sets the XML file with the lift definition.
        /// </summary>
        public string LiftFile
        {
            get
            {
                return liftFile;
            }

            set
            {
                liftFile = value;
                // Setting the file reloads the cabin scene at once, so it must be a valid path
                // under Content.
                LoadScene();
            }
        }

        /// <summary>
        /// Gets the current direction of travel of the lift.
        /// </summary>
        public float Direction
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;
            }
        }

        /// <summary>
        /// Gets the current speed of travel of the lift.
        /// </summary>
        public float Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }

        /// <summary>
        /// Gets the trigger box for player location.
        /// </summary>
        public TriggerBox Trigger
        {
            get
            {
                return trigger;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Lift" /> class.
        /// </summary>
        public Lift()
            : this("lift")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Lift" /> class.
        /// </summary>
        /// <param name="name">The name of the new object.</param>
        public Lift(string name)
            : base(name)
        {
            scene = new Scene("auto-generated lift");
            AddChild(scene);
        }

        /// <summary>
        /// Rebuilds the mesh structure for the lift.
        /// </summary>
        public override void CreateMesh()
        {
            // clear lift elements
            scene.RemoveAllChildren();
            // The cabin is added back first because RemoveAllChildren also detached it.
            scene.AddChild(lift);

            // recreate floors
            if (floors != null)
            {
                foreach (Floor floor in floors)
                {
                    // Floors are rebuilt here so that ground flags changed after construction
                    // affect which buttons and triggers exist.
                    floor.CreateScene();
                    scene.AddChild(floor.Scene);
                }
            }

            // reset parameters
            CurrentFloor = initialFloor;
            // The bounds check lets a lift with no floors or no cabin be rebuilt without throwing;
            // initialFloor is not checked against negative values.
            if (floors != null && lift != null && initialFloor < floors.Length)
            {
                Vector3 position = lift.Position;
                position.Y = floors[initialFloor].Height;
                lift.Position = position;
            }
        }

        /// <summary>
        /// Draws the visible part of this object and its children.
        /// </summary>
        /// <param name="viewProjection">The viewprojection transform for the current frame.</param>
        public override void RenderMesh(Matrix viewProjection)
        {
            if (scene != null)
            {
                scene.Draw(viewProjection);
            }
        }

        /// <summary>
        /// Writes the object to the given XML writer.
        /// </summary>
        /// <param name="writer">The XML writer to write to.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("lift");
            // The generated scene is detached while the base class writes the children, so the
            // auto-built floors are not saved; it is reattached right after.
            RemoveChild(scene);
            base.WriteXml(writer);
            AddChild(scene);

            writer.WriteElementString("scenefile", LiftFile);
            // Written with the current culture, while floats use the invariant format; ReadXml
            // parses it back with int.Parse.
            writer.WriteElementString("initialfloor", InitialFloor.ToString());
            writer.WriteElementString("speed", Speed.ToXmlString());
            writer.WriteStartElement("floors");
            // ReadFloors reads exactly this many floor elements, so the count has to match the
            // elements written below.
            writer.WriteAttributeString("count", floors != null ? floors.Length.ToString() : "0");
            if (floors != null)
            {
                foreach (Floor floor in floors)
                {
                    writer.WriteStartElement("floor");
                    writer.WriteAttributeString("name", floor.Name);
                    writer.WriteAttributeString("height", floor.Height.ToXmlString());
                    writer.WriteAttributeString("leftground", floor.LeftGround.ToString());
                    writer.WriteAttributeString("rightground", floor.RightGround.ToString());
                    writer.WriteAttributeString("speedfactorup", floor.SpeedFactorUp.ToXmlString());
                    writer.WriteAttributeString("speedfactordown", floor.SpeedFactorDown.ToXmlString());
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();

            writer.WriteEndElement(); // lift
        }

        /// <summary>
        /// Reads the object to the given XML node.
        /// </summary>
        /// <param name="xmlNode">The XML node to read from.</param>
        public override void ReadXml(XElement xmlNode)
        {
            base.ReadXml(xmlNode);
            foreach (XElement node in xmlNode.Elements())
            {
                switch (node.Name.ToString())
                {
                    case "scenefile":
                        // Order matters: LiftFile loads the cabin, and "floors" replaces the
                        // array; CreateMesh below only runs after every element has been read.
                        LiftFile = node.Value;
                        break;
                    case "initialfloor":
                        // Parsed with the current culture, matching the way WriteXml writes it.
                        InitialFloor = int.Parse(node.Value);
                        break;
                    case "speed":
                        Speed = Speed.FromXmlString(node.Value);
                        break;
                    case "floors":
                        ReadFloors(node);
                        break;
                }
            }

            CreateMesh();
        }

        /// <summary>
        /// Reads the floor definitions from the given XML node.
        /// </summary>
        /// <param name="node">The XML node holding the floors.</param>
        private void ReadFloors(XElement node)
        {
            XAttribute countAttribute = node.Attribute("count");
            // A missing count gives an empty floor array, and any floor elements are then ignored.
            int count = countAttribute != null ? int.Parse(countAttribute.Value) : 0;
            floors = new Floor[count];

            IEnumerator<XElement> floorNodes = node.Elements().GetEnumerator();
            for (int i = 0; i < count; i++)
            {
                // The result of MoveNext is not checked; if there are fewer elements than count,
                // Current is no longer a valid floor element.
                floorNodes.MoveNext();
                XElement floorNode = floorNodes.Current;

                XAttribute attribute = floorNode.Attribute("name");
                // An unnamed floor takes the lift's own name.
                string floorName = attribute != null ? attribute.Value : Name;

                attribute = floorNode.Attribute("height");
                float floorHeight = attribute != null ? float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat) : 0.0f;

                attribute = floorNode.Attribute("leftground");
                // Missing ground flags default to true and missing speed factors to 1, matching
                // the Floor field defaults.
                bool leftGround = attribute != null ? bool.Parse(attribute.Value) : true;

                attribute = floorNode.Attribute("rightground");
                bool rightGround = attribute != null ? bool.Parse(attribute.Value) : true;

                attribute = floorNode.Attribute("speedfactorup");
                float speedFactorUp = attribute != null ? float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat) : 1.0f;

                attribute = floorNode.Attribute("speedfactordown");
                float speedFactorDown = attribute != null ? float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat) : 1.0f;

                // The constructor builds the scene before the flags below are set; CreateMesh
                // calls CreateScene again, so the flags take effect there.
                floors[i] = new Floor(floorName, floorHeight);
                floors[i].LeftGround = leftGround;
                floors[i].RightGround = rightGround;
                floors[i].SpeedFactorUp = speedFactorUp;
                floors[i].SpeedFactorDown = speedFactorDown;
            }
        }

        /// <summary>
        /// Loads the lift scene from the lift file.
        /// </summary>
        private void LoadScene()
        {
            if (lift == null)
            {
                // Created once, so later loads reuse the same cabin object and its place in the
                // scene.
                lift = new Scene(null);
                scene.AddChild(lift);
            }

            lift.Name = Path.GetFileName(liftFile);
            // Content paths are relative to the "Content" folder; the file is read as a scene
            // description.
            lift.ReadXml(Path.Combine("Content", liftFile));
            // Any of these three lookups returns null if the loaded scene lacks that named child.
            trigger = lift.FindChild("trigger", true) as TriggerBox;
            liftWalls[0] = lift.FindChild("leftwall", true);
            liftWalls[1] = lift.FindChild("rightwall", true);
        }

        /// <summary>
        /// Returns the object hit by a ray defined by an XNA style <see cref="Ray" /> class.
        /// </summary>
        /// <param name="rayStart">The start position of the ray in world coordinates.</param>
        /// <param name="rayDir">The normalized direction of the ray in world coordinates.</param>
        /// <param name="rayLength">The length of the ray.</param>
        /// <returns>
        /// A <see cref="HitResult" /> structure if an intersection was found; otherwise <c>null</c>.
        /// </returns>
        public override HitResult? RayCast(Vector3 rayStart, Vector3 rayDir, float rayLength)
        {
            // The lift never reports ray hits, so ray picking always passes through it.
            return null;
        }

        /// <summary>
        /// Determines whether the lift elevator contains the specified box.
        /// </summary>
        /// <param name="box">The box to test.</param>
        /// <returns>
        /// <c>true</c> if the box is inside lift; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(BoxData box)
        {
            if (trigger == null)
            {
                return false;
            }

            // Without a "trigger" child in the scene, the player is never treated as inside the
            // cabin.
            return trigger.Contains(box);
        }

        /// <summary>
        /// Determines whether the specified box is at a lift floor call position.
        /// </summary>
        /// <param name="box">The box to test.</param>
        /// <returns>Call info of containing floor with the 'Button' structure value 0 for left-button, 1 for right-button; otherwise <c>null</c>.</returns>
        public CallInfo? InCallPosition(BoxData box)
        {
            if (floors == null)
            {
                return null;
            }

            // The lowest floor index wins if the box lies in the triggers of several floors.
            for (int i = 0; i < floors.Length; i++)
            {
                int button = floors[i].InCallPosition(box);
                if (button >= 0)
                {
                    return new CallInfo(i, button);
                }
            }

            return null;
        }

        /// <summary>
        /// Places a calling order for the lift.
        /// </summary>
        /// <param name="call">The call.</param>
        /// <returns><c>true</c> if the order was placed, <c>false</c> if the elevator is busy or buttons already pressed</returns>
        public bool PlaceCall(CallInfo call)
        {
            // Only one call is kept at a time; later calls are refused until the lift has reached
            // the called floor.
            if (callStatus != CallStatus.NoCall)
            {
                return false;
            }

            callStatus = CallStatus.Waiting;
            callFloor = call.Floor;
            callButton = call.Button;
            // Presses the button visibly; assumes floors is loaded and the call's floor and button
            // exist.
            floors[callFloor].SwitchButton(callButton, callStatus);
            return true;
        }

        /// <summary>
        /// Updates the movement of the elevator.
        /// </summary>
        /// <param name="deltaTime">The elapsed time since the last update in milliseconds.</param>
        /// <param name="inLift">if set to <c>true</c> [in lift].</param>
        /// <param name="wantedDirection">The wanted direction.</param>
        /// <returns>When the lift goes through a floor passage, the vertical distance to the old level,
        /// o/w returns 0.</returns>
        public float Update(float deltaTime, bool inLift, float wantedDirection)
        {
            float heightShift = 0;
            // Assumes at least one floor; a null floors array throws here.
            int maxFloorOffset = floors.Length - 1;

            if (Direction == 0)
            {
                if (inLift)
                {
                    // Riding requests take precedence over a waiting call, because the call is
                    // only handled while Direction is still 0.
                    if (wantedDirection > 0 && currentFloor < maxFloorOffset)
                    {
                        Direction = 1;
                    }

                    if (wantedDirection < 0 && currentFloor > 0)
                    {
                        Direction = -1;
                    }
                }

                if (callStatus == CallStatus.Waiting && Direction == 0)
                {
                    // A call from the floor the lift is already at is served at once, without
                    // moving.
                    if (callFloor == currentFloor)
                    {
                        callStatus = CallStatus.NoCall;
                        floors[callFloor].SwitchButton(callButton, callStatus);
                    }
                    else
                    {
                        callStatus = CallStatus.Processing;
                        if (callFloor > currentFloor)
                        {
                            Direction = 1;
                        }

                        if (callFloor < currentFloor)
                        {
                            Direction = -1;
                        }
                    }
                }

                if (Direction != 0)
                {
                    // While moving, both cabin walls are made solid so the rider cannot step out
                    // between floors.
                    foreach (Object3D wall in liftWalls)
                    {
                        wall.Collidable = true;
                    }

                    // Closes the floor being left so its walls become solid too.
                    floors[currentFloor].MakeCurrent(false);
                }
            }
            else
            {
                // Example: speed 1, deltaTime 16 and factor 0.5 move the cabin 8 units per update;
                // deltaTime is in milliseconds, so Speed is units per millisecond.
                float shift = Direction * Speed * deltaTime;
                // The factor of the floor being left applies to the whole run up to the next
                // floor.
                shift *= Direction > 0 ? floors[currentFloor].SpeedFactorUp : floors[currentFloor].SpeedFactorDown;

                Vector3 position = lift.Position;
                float oldHeight = position.Y;
                float newHeight = oldHeight + shift;

                // A floor counts as passed once the cabin goes beyond its height; the cabin then
                // snaps exactly to that height if it stops there.
                if (Direction > 0 && newHeight > floors[currentFloor + 1].Height)
                {
                    currentFloor++;
                    // While serving a call, the lift passes through floors until it reaches the
                    // called floor; when not serving a call, it stops at each floor it reaches.
                    if (callStatus == CallStatus.Processing)
                    {
                        if (callFloor == currentFloor)
                        {
                            callStatus = CallStatus.NoCall;
                            newHeight = StopAtCurrentFloor();
                            floors[callFloor].SwitchButton(callButton, callStatus);
                        }
                    }
                    else
                    {
                        newHeight = StopAtCurrentFloor();
                    }
                }

                if (Direction < 0 && newHeight < floors[currentFloor - 1].Height)
                {
                    currentFloor--;
                    if (callStatus == CallStatus.Processing)
                    {
                        if (callFloor == currentFloor)
                        {
                            callStatus = CallStatus.NoCall;
                            newHeight = StopAtCurrentFloor();
                            floors[callFloor].SwitchButton(callButton, callStatus);
                        }
                    }
                    else
                    {
                        newHeight = StopAtCurrentFloor();
                    }
                }

                // Direction is 0 here only if StopAtCurrentFloor ran in this update.
                if (Direction == 0)
                {
                    foreach (Object3D wall in liftWalls)
                    {
                        wall.Collidable = false;
                    }

                    floors[currentFloor].MakeCurrent(true);
                }

                position.Y = newHeight;
                lift.Position = position;
                // Returned so the caller can move the rider by the same amount; after a stop this
                // includes the snap to the floor height.
                heightShift = newHeight - oldHeight;
            }

            return heightShift;
        }

        /// <summary>
        /// Stops the travel at current floor.
        /// </summary>
        /// <returns>The y-coordinate of the current floor.</returns>
        private float StopAtCurrentFloor()
        {
            Direction = 0;
            return floors[CurrentFloor].Height;
        }

        /// <summary>
        /// "Walk" the lift to a new floor.
        /// </summary>
        /// <param name="newFloor">The new floor.</param>
        private void SetFloor(int newFloor)
        {
            // Guards allow a floor to be set before floors is loaded; negative indices are not
            // checked.
            if (floors != null && currentFloor < floors.Length)
            {
                floors[currentFloor].MakeCurrent(false);
            }

            currentFloor = newFloor;
            if (floors != null && currentFloor < floors.Length)
            {
                floors[currentFloor].MakeCurrent(true);
            }
        }

        /// <summary>
        /// Resets the lift to the specified floor.
        /// </summary>
        /// <param name="newFloor">The new floor.</param>
        public void Reset(int newFloor)
        {
            SetFloor(newFloor);
            Vector3 position = lift.Position;
            // Unlike SetFloor, this also moves the cabin, so it needs both the cabin and the floor
            // to exist.
            position.Y = floors[newFloor].Height;
            lift.Position = position;
        }

        /// <summary>
        /// Types of call status.
        /// </summary>
        public enum CallStatus
        {
            NoCall,
            Waiting,
            Processing,
        }

        /// <summary>
        /// Information for a lift button call.
        /// </summary>
        public struct CallInfo
        {
            private readonly int floor;
            private readonly int button;

            /// <summary>
            /// Gets the number of the floor the called button is located at.
            /// </summary>
            public int Floor
            {
                get
                {
                    return floor;
                }
            }

            /// <summary>
            /// Gets the button, 0 for left, 1 for right button.
            /// </summary>
            public int Button
            {
                get
                {
                    return button;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="CallInfo" /> struct.
            /// </summary>
            /// <param name="floor">The floor.</param>
            /// <param name="button">The button: 0 for left, 1 for right one.</param>
            public CallInfo(int floor, int button)
            {
                this.floor = floor;
                this.button = button;
            }
        }

        /// <summary>
        /// Part of a lift that defines a floor.
        /// </summary>
        public class Floor
        {
            private string name;
            private float height;
            private Scene scene;
            private Object3D[] walls;
            private Object3D[] buttons;
            private TriggerBox[] buttonTriggers;

            /// <summary>
            /// Gets or sets the name of the floor.
            /// </summary>
            public string Name
            {
                get
                {
                    return name;
                }

                set
                {
                    name = value;
                }
            }

            /// <summary>
            /// Gets or sets the height of the floor.
            /// </summary>
            public float Height
            {
                get
                {
                    return height;
                }

                // Changing this does not move the existing walls or triggers until CreateScene
                // runs again.
                set
                {
                    height = value;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Floor" /> has left ground.
            /// </summary>
            /// <value>
            /// <c>true</c> if left ground; otherwise, <c>false</c>.
            /// </value>
            public bool LeftGround
            {
                get
                {
                    return leftGround;
                }

                set
                {
                    leftGround = value;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Floor" /> has right ground.
            /// </summary>
            /// <value>
            /// <c>true</c> if right ground; otherwise, <c>false</c>.
            /// </value>
            public bool RightGround
            {
                get
                {
                    return rightGround;
                }

                set
                {
                    rightGround = value;
                }
            }

            /// <summary>
            /// Gets or sets the speed factor when going up.
            /// </summary>
            public float SpeedFactorUp
            {
                get
                {
                    return speedFactorUp;
                }

                set
                {
                    speedFactorUp = value;
                }
            }

            /// <summary>
            /// Gets or sets the speed factor when going down.
            /// </summary>
            public float SpeedFactorDown
            {
                get
                {
                    return speedFactorDown;
                }

                set
                {
                    speedFactorDown = value;
                }
            }

            /// <summary>
            /// Gets the graphical representation of this lift element.
            /// </summary>
            public Scene Scene
            {
                get
                {
                    return scene;
                }
            }

            /// <summary>
            /// Placed after the properties but initialized before any constructor body runs.
            /// </summary>
            private bool leftGround = true;
            private bool rightGround = true;
            private float speedFactorUp = 1.0f;
            private float speedFactorDown = 1.0f;

            /// <summary>
            /// Initializes a new instance of the <see cref="Floor" /> class.
            /// </summary>
            public Floor()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Floor" /> class.
            /// </summary>
            /// <param name="name">The name of the floor.</param>
            /// <param name="height">The height of the floor above 0.</param>
            public Floor(string name, float height)
            {
                this.height = height;
                this.name = name;
                CreateScene();
            }

            /// <summary>
            /// Creates the scene of this lift element.
            /// </summary>
            public void CreateScene()
            {
                // Replaces the previous scene; the lift must add the new Scene to its container
                // again, as CreateMesh does.
                scene = new Scene(name);
                walls = new Object3D[2];

                // A thin invisible wall across the cabin opening, from 0.2 below to 0.5 above the
                // floor height.
                BoxData box = new BoxData(new Vector3(-1.0f, height - 0.2f, 1.5f), new Vector3(1.0f, height + 0.5f, 1.51f));
                walls[0] = new Box("leftwall", box);
                walls[0].Visible = false;
                walls[0].CreateMesh();

                box = new BoxData(new Vector3(-1.0f, height - 0.2f, -0.01f), new Vector3(1.0f, height + 0.5f, 0.0f));
                walls[1] = new Box("rightwall", box);
                walls[1].Visible = false;
                walls[1].CreateMesh();

                buttons = new Object3D[2];
                buttonTriggers = new TriggerBox[2];
                // A floor without ground on a side gets no button or trigger there; the array slot
                // stays null.
                if (leftGround)
                {
                    buttons[0] = new Cone("leftbutton", new ConeData(Axis.X, 0.01f, 0, 0.05f));
                    buttons[0].Position = new Vector3(-0.99f, height + 0.5f, 1.85f);
                    // A 180° turn about Y; this is the unpressed pose that SwitchButton restores
                    // on NoCall.
                    buttons[0].Rotation = new Quaternion(0, 1, 0, 0);
                    buttons[0].CreateMesh();

                    box = new BoxData(new Vector3(-1.0f, height - 0.1f, 1.5f), new Vector3(1.0f, height + 0.8f, 2.7f));
                    buttonTriggers[0] = new TriggerBox("LButtonTrigger", box);
                    buttonTriggers[0].CreateMesh();
                }

                if (rightGround)
                {
                    buttons[1] = new Cone("rightbutton", new ConeData(Axis.X, 0.01f, 0, 0.05f));
                    buttons[1].Position = new Vector3(-0.99f, height + 0.5f, -0.35f);
                    buttons[1].Rotation = new Quaternion(0, 1, 0, 0);
                    buttons[1].CreateMesh();

                    box = new BoxData(new Vector3(-1.0f, height - 0.1f, -1.2f), new Vector3(1.0f, height + 0.8f, 0.0f));
                    buttonTriggers[1] = new TriggerBox("RButtonTrigger", box);
                    buttonTriggers[1].CreateMesh();
                }

                scene.AddChildren(walls);
                scene.AddChildren(buttons);
                // Adding the null slots for missing buttons relies on AddChildren coping with null
                // entries.
                scene.AddChildren(buttonTriggers);
            }

            /// <summary>
            /// Makes this floor the current one or releases it.
            /// </summary>
            /// <param name="current"><c>true</c> if this floor becomes the current one; otherwise, <c>false</c>.</param>
            public void MakeCurrent(bool current)
            {
                // A wall is solid unless this is the current floor and there is ground on that
                // side to step onto.
                walls[0].Collidable = !current || !leftGround;
                walls[1].Collidable = !current || !rightGround;
            }

            /// <summary>
            /// Determines whether the specified box is at a call position.
            /// </summary>
            /// <param name="box">The box to test.</param>
            /// <returns>0 if at the left button,
            /// 1 if at the right button,
            /// -1 otherwise.</returns>
            public int InCallPosition(BoxData box)
            {
                if (buttonTriggers != null)
                {
                    for (int i = 0; i < buttonTriggers.Length; i++)
                    {
                        if (buttonTriggers[i] != null && buttonTriggers[i].Contains(box))
                        {
                            return i;
                        }
                    }
                }

                return -1;
            }

            /// <summary>
            /// Switches the called button.
            /// </summary>
            /// <param name="button">The button.</param>
            /// <param name="status">The new call status.</param>
            public void SwitchButton(int button, CallStatus status)
            {
                // Turned back when the call ends, and facing forward while the call is waiting or
                // in progress; the button on that side must exist.
                buttons[button].Rotation = status == CallStatus.NoCall ? new Quaternion(0, 1, 0, 0) : Quaternion.Identity;
            }
        }
    }
}
