/*
 * Embeds another scene file as a child of this object. The constructor adds an empty Scene child,
 * and each assignment to Filename reads the named file from under the Content folder into that
 * same child. When saving, the child is detached during the base write and only the filename is
 * written. Reading restores the child by assigning Filename again, which reloads the file.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
    /// <summary>
    /// Instances of other scene files
    /// </summary>
    public class ObjectInstance : Object3D
    {
        /// <summary>
        /// Created once in the constructor and kept as a child. LoadScene reads into this same
        /// object on every load rather than making a new one.
        /// </summary>
        Scene scene;
        string filename;

        public string Filename
        {
            get { return filename; }
            set
            {
                filename = value;
                // Loading runs on every assignment, including assigning the same name again.
                LoadScene();
            }
        }

        public ObjectInstance() : this("instance")
        {
        }

        public ObjectInstance(string name) : base(name)
        {
            scene = new Scene("auto-generated instance");
            AddChild(scene);
        }

        #region overrides
        public override void CreateMesh()
        {
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("instance");
            // Detaching the child keeps whatever base.WriteXml writes for children from including
            // the loaded scene. Adding it back straight after leaves the live hierarchy unchanged.
            RemoveChild(scene);
            base.WriteXml(writer);
            AddChild(scene);

            writer.WriteElementString("filename", Filename);
            writer.WriteEndElement();
        }

        public override void ReadXml(XElement xmlNode)
        {
            base.ReadXml(xmlNode);
            foreach (XElement node in xmlNode.Elements())
            {
                switch (node.Name.ToString())
                {
                    case "filename":
                        // Going through the property, not the field, is what triggers LoadScene.
                        Filename = node.Value;
                        break;
                }
            }

            CreateMesh();
        }
        #endregion

        private void LoadScene()
        {
            // The path is relative to the Content folder. The name is reset
            // afterwards because reading may overwrite it.
            scene.ReadXml(System.IO.Path.Combine("Content", filename));
            scene.Name = "auto-generated instance";
        }
    }
}
