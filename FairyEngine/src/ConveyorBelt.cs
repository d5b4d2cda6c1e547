using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    #region ConveyorBelt

    /// <summary>
    /// Conveyor belt: carries the objects on it (its children) along its local Z axis at a steady
    /// speed, and brings each one that runs off an end back at the other, so the load loops.
    /// </summary>
    public class ConveyorBelt : Object3D
    {
        /// <summary>
        /// Units per second along Z; a negative speed runs the belt backwards.
        /// </summary>
        private float speed;

        /// <summary>
        /// The belt runs from Z 0 to Z length.
        /// </summary>
        private float length;

        public ConveyorBelt(string name)
            : base(name)
        {
        }

        public override void CreateMesh()
        {
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("conveyorbelt");
            base.WriteXml(writer);
            writer.WriteElementString("speed", speed.ToXmlString());
            writer.WriteElementString("length", length.ToXmlString());
            writer.WriteEndElement();
        }

        public override void ReadXml(XElement xmlNode)
        {
            base.ReadXml(xmlNode);

            foreach (XElement xmlChildNode in xmlNode.Elements())
            {
                switch (xmlChildNode.Name.ToString())
                {
                    case "speed":
                        {
                            speed = speed.FromXmlString(xmlChildNode.Value);
                            break;
                        }
                    case "length":
                        {
                            length = length.FromXmlString(xmlChildNode.Value);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Moves the load on by one frame. The belt runs whether or not the robot is on it, as
        /// lifts do, and only moves its own load: Room hands no delta back for the robot.
        /// </summary>
        public void Update(float deltaTime, BoxData robotWorldAABB)
        {
            if (Children == null)
            {
                return;
            }

            foreach (Object3D child in Children)
            {
                Vector3 position = child.Position;
                position.Z += speed * deltaTime;

                if (position.Z > length)
                {
                    position.Z -= length;
                }
                else if (position.Z < 0)
                {
                    position.Z += length;
                }

                child.Position = position;
            }
        }
    }

    #endregion //ConveyorBelt
}
