/*
 * A sliding door object. It owns a private Scene that holds the door geometry, which is loaded
 * from an XML scene file, and a trigger box that marks the area where the door reacts. ReadXml
 * sets DoorFile, which loads the geometry at once, and then CreateMesh rebuilds the private scene
 * with that geometry and a fresh trigger. Each frame the caller asks Contains whether something is
 * inside the trigger and passes the answer to Update, which slides the geometry along local X
 * between 0 and -1.9 through a four-state cycle. When saved, the private scene is left out of the
 * children, and only the file name and the lock flag are written.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    #region Door

    public class Door : Object3D
    {
        #region States

        /// <summary>
        /// The cycle runs Closed, Opening, Opened, Closing, then Closed again, and only Update
        /// moves it.
        /// </summary>
        public enum State
        {
            Closed,
            Opening,
            Opened,
            Closing
        }

        #endregion //States

        /// <summary>
        /// Container added as this door's child in the constructor; it holds the loaded geometry
        /// and the trigger, and it is what RenderMesh draws.
        /// </summary>
        private Scene scene;

        /// <summary>
        /// Geometry read from DoorFile; it is null until DoorFile is set, and Update moves it, so a
        /// file must be loaded before Update runs.
        /// </summary>
        private Scene door;

        /// <summary>
        /// Created by CreateMesh; until then Contains reports false.
        /// </summary>
        private TriggerBox trigger;

        private string doorFile;

        private State state = State.Closed;

        /// <summary>
        /// Checked only while Closed, so locking a door that is already opening or open does not
        /// stop it.
        /// </summary>
        private bool locked;

        public Door()
            : this("door")
        {
        }

        public Door(string name)
            : base(name)
        {
            scene = new Scene("auto-generated door");
            AddChild(scene);
        }

        public string DoorFile
        {
            get
            {
                return doorFile;
            }

            // Setting the file reloads the geometry immediately, so the file must exist under
            // Content when it is assigned.
            set
            {
                doorFile = value;
                LoadScene();
            }
        }

        public bool Locked
        {
            get
            {
                return locked;
            }

            set
            {
                locked = value;
            }
        }

        public override void CreateMesh()
        {
            // Clearing first lets CreateMesh run repeatedly without stacking duplicate geometry or
            // triggers; the old trigger is dropped and a new one is built.
            scene.RemoveAllChildren();

            scene.AddChild(door);

            // The trigger reaches 1 unit either side of the private scene's origin in X and Y, and
            // 2 units either side in Z.
            trigger = new TriggerBox("LTrigger", new BoxData(new Vector3(-1, -1, -2), new Vector3(1, 1, 2)));
            trigger.CreateMesh();
            scene.AddChild(trigger);
        }

        public override void RenderMesh(Matrix viewProjection)
        {
            if (scene != null)
            {
                // The view-projection passed in already includes this door's transform, combined
                // by Object3D.Draw.
                scene.Draw(viewProjection);
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("door");

            // The private scene is detached while the base writes its children, so the generated
            // geometry and trigger are not saved; on load the door is rebuilt from scenefile
            // instead. Reattaching it right after keeps it in the tree.
            RemoveChild(scene);
            base.WriteXml(writer);
            AddChild(scene);

            writer.WriteElementString("scenefile", doorFile);
            // bool.ToString gives True or False, which bool.Parse in ReadXml accepts.
            writer.WriteElementString("locked", locked.ToString());

            writer.WriteEndElement();
        }

        public override void ReadXml(XElement xmlNode)
        {
            // The base reads the name, flags, transform and any saved children; it ignores
            // scenefile and locked, which are handled below.
            base.ReadXml(xmlNode);

            foreach (XElement xmlChildNode in xmlNode.Elements())
            {
                switch (xmlChildNode.Name.ToString())
                {
                    case "scenefile":
                        {
                            DoorFile = xmlChildNode.Value;
                            break;
                        }
                    case "locked":
                        {
                            Locked = bool.Parse(xmlChildNode.Value);
                            break;
                        }
                }
            }

            // Runs after the loop so the trigger is rebuilt around the geometry just loaded; if
            // there was no scenefile element, door stays null and only the trigger is added.
            CreateMesh();
        }

        private void LoadScene()
        {
            if (door == null)
            {
                // Created once and reused, so later file changes are read into the same Scene
                // object.
                door = new Scene(null);
                scene.AddChild(door);
            }

            // The name is the file part of the path: a/b.xml gives b.xml.
            door.Name = Path.GetFileName(doorFile);

            // DoorFile is taken relative to the Content folder.
            string path = Path.Combine("Content", doorFile);
            door.ReadXml(path);
        }

        public bool Contains(BoxData box)
        {
            if (trigger == null)
            {
                return false;
            }

            //Test if the box is inside the trigger box
            return trigger.Contains(box);
        }

        /// <summary>
        /// The checks run in sequence, so several transitions can happen in one call: a Closed door
        /// that sees nearDoor starts moving in the same frame, and an Opened door with nothing near
        /// starts closing in the same frame. The door slides 4 units per second; with deltaTime
        /// 0.25 the opening offsets go 0, then -1.0, then -2.0, which is clamped to -1.9, and the
        /// state turns Opened. Returns the state after this frame's step.
        /// </summary>
        public State Update(float deltaTime, bool nearDoor)
        {
            if (state == State.Closed)
            {
                if (nearDoor && !locked)
                {
                    state = State.Opening;
                }
            }

            if (state == State.Opening)
            {
                Vector3 doorPos = door.Position;
                float offset = doorPos.X;

                //Make sure the door does not over-open
                offset -= 4f * deltaTime;
                // Reaching the clamp is also what ends Opening; the state turns Opened only here.
                if (offset < -1.9f)
                {
                    offset = -1.9f;
                    state = State.Opened;
                }

                doorPos.X = offset;
                door.Position = doorPos;
            }

            if (state == State.Opened && !nearDoor)
            {
                state = State.Closing;
            }

            if (state == State.Closing)
            {
                Vector3 doorPos = door.Position;
                float offset = doorPos.X;

                //Make sure the door does not over-close
                offset += 4f * deltaTime;
                // Closing always runs to 0, because only the Closed state looks at nearDoor.
                if (offset > 0)
                {
                    offset = 0;
                    state = State.Closed;
                }

                doorPos.X = offset;
                door.Position = doorPos;
            }

            return state;
        }
    }

    #endregion //Door
}
