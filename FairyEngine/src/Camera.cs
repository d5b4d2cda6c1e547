using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    /// <summary>
    /// Camera class.
    /// </summary>
    public class Camera : Object3D
    {
        /// <summary>
        /// Gets the viewprojection transform of this camera.
        /// </summary>
        public Matrix ViewProjection
        {
            get
            {
                // The view is the inverse of the camera's own transform, so the camera transform
                // has to stay invertible.
                return Matrix.Invert(Transform.LocalMatrix()) * projection;
            }
        }

        /// <summary>
        /// A perspective with width 1.154 and height 0.866 at the near plane (4:3), near 1 and far
        /// 1000.
        /// </summary>
        private Matrix projection = Matrix.CreatePerspective(1.154f, 0.866f, 1, 1000);

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera" /> class.
        /// </summary>
        /// <param name="name">The name of the new object.</param>
        public Camera(string name) : base(name)
        {
        }

        /// <summary>
        /// Rebuilds the mesh structure of this object.
        /// </summary>
        public override void CreateMesh()
        {
        }

        /// <summary>
        /// Writes the object to the given XML writer.
        /// </summary>
        /// <param name="writer">The XML writer to write to.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("camera");
            base.WriteXml(writer);
            // The projection is not saved; only the base object data is written.
            writer.WriteEndElement(); // camera
        }

        /// <summary>
        /// Reads the object to the given XML node.
        /// </summary>
        /// <param name="xmlNode">The XML node to read from.</param>
        public override void ReadXml(XElement xmlNode)
        {
            base.ReadXml(xmlNode);
        }
    }
}
