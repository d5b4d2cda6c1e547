using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
    /// <summary>
    /// Scene.
    /// </summary>
    public class Scene : Object3D
    {
        public Scene()
            : this("scene")
        {
        }
        public Scene(string name)
            : base(name)
        {
        }

        public override void CreateMesh() { }
        
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("scene");
            base.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Write XML file.
        /// </summary>
        /// <param name="filename"></param>
        public void WriteXml(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = true;
            settings.Indent = true;

            // The stream is closed by the writer on Close because CloseOutput is set; an exception
            // before then leaves the file open.
            StreamWriter stream = new StreamWriter(filename);
            XmlWriter writer = XmlWriter.Create(stream, settings);
            writer.WriteStartDocument();

            WriteXml(writer);

            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Read XML file.
        /// </summary>
        /// <param name="filename"></param>
        public void ReadXml(string filename)
        {
            // Existing children are cleared before reading, so a failed read below leaves the
            // scene empty.
            if (Children != null)
                Children.Clear();

            XDocument doc;
            try{
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so external entities and references are
                // not fetched.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(filename, readerSettings))
                    doc = XDocument.Load(reader);
            } catch{ return; }

            var sceneElement = doc.Elements("scene").GetEnumerator();
            // Only the first top-level "scene" element is read; a file whose root has another name
            // loads nothing.
            if (!sceneElement.MoveNext())
                return;

            ReadXml(sceneElement.Current);
        }

        public override void ReadXml(XElement xmlNode)
        {
            base.ReadXml(xmlNode);
        }

        /// <summary>
        /// Search an array of object by type starting from this object.
        /// </summary>
        /// <typeparam name="T">Object type to find.</typeparam>
        /// <param name="obj3d">Parent object to analyse.</param>
        /// <returns>An array of all objects found.</returns>
        public static T[] FindObjects<T>(Object3D obj3d) where T : class
        {
            IList<T> arr = new List<T>();
            FindObjects(obj3d, arr);
            return arr.ToArray();
        }

        /// <summary>
        /// Search an array of object by type starting from this object.
        /// </summary>
        /// <typeparam name="T">Object type to find.</typeparam>
        /// <param name="obj3d">Parent object to analyse.</param>
        /// <param name="objList">List of put objects.</param>
        public static void FindObjects<T>(Object3D obj3d, IList<T> objList) where T : class
        {
            // The object itself is checked before its children, so results come in depth-first,
            // parent-before-child order.
            T match = obj3d as T;
            if (match != null)
                objList.Add(match);

            if (obj3d.Children != null)
            {
                foreach (Object3D child in obj3d.Children)
                    FindObjects<T>(child, objList);
            }
        }

        /// <summary>
        /// Search the first existing camera starting from this object.
        /// </summary>
        /// <param name="obj3d">Object to analyse.</param>
        /// <returns>The first found camera of null if do not exist.</returns>
        public static Camera FindDefaultCamera(Object3D obj3d)
        {
            // Depth-first search: a camera deeper under an earlier child wins over one under a
            // later sibling.
            Camera camera = obj3d as Camera;
            if (camera != null)
                return camera;

            if (obj3d.Children == null)
                return null;

            foreach (Object3D child in obj3d.Children)
            {
                Camera cam = FindDefaultCamera(child);
                if (cam != null)
                    return cam;
            }
            return null;
        }
    }
}
