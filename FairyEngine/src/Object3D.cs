/*
 * Base for every node in the scene tree. Each object carries a name, a transform, an optional
 * mesh, visibility, collision and enabled flags, and a list of children with a link back to its
 * parent. Drawing, ray casting and XML saving and loading all recurse down this tree, combining
 * each node's local matrix with its parent's along the way. Loading builds the tree from XML by
 * mapping element names to concrete types in CreateObject, and each new node is attached before it
 * reads its own element. Subclasses supply CreateMesh and may override RayCast, RenderMesh and the
 * XML methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    #region Object3D (Abstract Class)

    public abstract class Object3D
    {
        protected String name;
        /// <summary>
        /// Local transform relative to the parent; Position, Rotation and Scale read and write
        /// through it.
        /// </summary>
        protected Transform transform;
        protected Mesh mesh;
        protected bool visible = true;
        protected bool collidable = true;
        protected bool enabled = true;
        /// <summary>
        /// Null until the first AddChild; every traversal below checks for null before it loops.
        /// </summary>
        private IList<Object3D> children;
        /// <summary>
        /// Set by AddChild and cleared by RemoveChild; WorldMatrix and GetScene follow it upward.
        /// </summary>
        private Object3D parent;

        /// <summary>
        /// Scale and rotation get neutral values so an object that is never moved or loaded is not
        /// collapsed to zero size.
        /// </summary>
        public Object3D()
        {
            //By default, scale is 1
            transform.Scale = 1;

            //By default, rotation is Quaternion.Identity
            transform.Rotation = Quaternion.Identity;
        }

        public Object3D(String name)
            : this()
        {
            this.name = name;
        }

        public abstract void CreateMesh();

        public String Name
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

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }

        public bool Collidable
        {
            get
            {
                return collidable;
            }
            set
            {
                collidable = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        public Transform Transform
        {
            get
            {
                return transform;
            }
            set
            {
                transform = value;
            }
        }

        public Vector3 Position
        {
            get
            {
                return transform.Position;
            }
            set
            {
                transform.Position = value;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                return transform.Rotation;
            }
            set
            {
                transform.Rotation = value;
            }
        }

        public float Scale
        {
            get
            {
                return transform.Scale;
            }
            set
            {
                transform.Scale = value;
            }
        }

        public IList<Object3D> Children
        {
            get
            {
                return children;
            }
        }

        public Object3D Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Plain objects are never hit; RecursiveRayCast relies on an override to report a hit and
        /// its Distance.
        /// </summary>
        public virtual HitResult? RayCast(Vector3 rayStart, Vector3 rayDir, float rayLength)
        {
            return null;
        }

        /// <summary>
        /// Finds the nearest hit in this subtree. A disabled or non-collidable object cuts off its
        /// whole subtree. After each hit the ray length shrinks to that hit's distance and is
        /// passed to the remaining children, and any later child hit replaces the current result.
        /// For example, a hit on this object at 10 makes the children search with length 10; a
        /// child hit at 6 then wins, and later children search with 6.
        /// </summary>
        public HitResult? RecursiveRayCast(Vector3 rayStart, Vector3 rayDir, float rayLength)
        {
            if (!Enabled || !Collidable)
            {
                return null;
            }

            //Do a raycast against me
            HitResult? hitResult = RayCast(rayStart, rayDir, rayLength);
            if (hitResult != null)
            {
                //I got a hit, but is there anyone closer?
                rayLength = hitResult.Value.Distance;
            }

            //Do a raycast against my children if I have any
            if (children != null)
            {
                foreach (Object3D child in children)
                {
                    HitResult? childHit = child.RecursiveRayCast(rayStart, rayDir, rayLength);
                    if (childHit != null)
                    {
                        //Someone closer!
                        hitResult = childHit;
                        rayLength = childHit.Value.Distance;
                    }
                }
            }

            return hitResult;
        }

        public virtual void RenderMesh(Matrix viewProjection)
        {
            if (mesh != null)
            {
                // DebugHelp overrides the flags, so hidden or disabled meshes still render.
                if ((enabled && visible) || Renderer.Instance.DebugHelp)
                {
                    mesh.Render(viewProjection, this);
                }
            }
        }

        public void Draw(Matrix viewProjection)
        {
            // A hidden or disabled object skips its whole subtree as well, unless DebugHelp is on.
            if ((!enabled || !visible) && !Renderer.Instance.DebugHelp)
            {
                return;
            }

            // XNA multiplies row vectors, so putting the local matrix first nests the transforms:
            // a grandchild is drawn with its local matrix times its parent's, times this one's,
            // times the camera's view-projection.
            Matrix myViewProjection = Transform.LocalMatrix() * viewProjection;

            RenderMesh(myViewProjection);

            if (children != null)
            {
                foreach (Object3D child in children)
                {
                    child.Draw(myViewProjection);
                }
            }
        }

        public Matrix WorldMatrix()
        {
            // Same order as Draw, built by recursion up the parent chain: the local matrix first,
            // then each ancestor's; a root returns just its local matrix.
            Matrix worldMatrix = transform.LocalMatrix();

            if (parent != null)
            {
                worldMatrix *= parent.WorldMatrix();
            }

            return worldMatrix;
        }

        public void AddChild(Object3D child)
        {
            if (child == null)
            {
                return;
            }

            if (children == null)
            {
                children = new List<Object3D>();
            }

            // Adding the same child twice leaves one entry, but the parent link is still set.
            if (!children.Contains(child))
            {
                children.Add(child);
            }

            child.parent = this;
        }

        public void AddChildren(Object3D[] children)
        {
            foreach (Object3D child in children)
            {
                AddChild(child);
            }
        }

        public void RemoveChild(Object3D child)
        {
            if (children == null || child == null)
            {
                return;
            }

            // Only the first occurrence is removed; AddChild keeps it to at most one.
            children.Remove(child);
            child.parent = null;
        }

        public void RemoveChildren(Object3D[] children)
        {
            foreach (Object3D child in children)
            {
                RemoveChild(child);
            }
        }

        public void RemoveAllChildren()
        {
            if (children != null)
            {
                children.Clear();
            }
        }

        /// <summary>
        /// Depth-first search: each child is checked, then its descendants when recurse is true,
        /// before the next sibling, so the first match in that order wins, not the shallowest one.
        /// Names compare by exact, case-sensitive string equality; returns null when nothing
        /// matches.
        /// </summary>
        public Object3D FindChild(string name, bool recurse)
        {
            if (children == null)
            {
                return null;
            }

            foreach (Object3D child in children)
            {
                if (child.Name == name)
                {
                    return child;
                }

                if (recurse)
                {
                    Object3D descendant = child.FindChild(name, recurse);
                    if (descendant != null)
                    {
                        return descendant;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns this object if it is a Scene, otherwise the nearest Scene ancestor, or null once
        /// a root that is not a Scene is reached.
        /// </summary>
        public Scene GetScene()
        {
            Scene scene = this as Scene;

            if (scene != null)
            {
                return scene;
            }

            if (parent != null)
            {
                return parent.GetScene();
            }

            return null;
        }

        /// <summary>
        /// Attributes are written first because XmlWriter needs them before any child element; the
        /// caller must already have opened this object's element, as Door does with its door
        /// element. Each child writes its own element inside children.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("visible", Visible.ToString());
            writer.WriteAttributeString("collidable", Collidable.ToString());
            writer.WriteAttributeString("enabled", Enabled.ToString());

            writer.WriteElementString("position", Position.ToXmlString());
            writer.WriteElementString("rotation", Rotation.ToXmlString());
            writer.WriteElementString("scale", Scale.ToXmlString());

            if (Children != null)
            {
                writer.WriteStartElement("children");
                foreach (Object3D child in Children)
                {
                    child.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
        }

        public virtual void ReadXml(XElement xmlNode)
        {
            XAttribute xnName = xmlNode.Attribute("name");
            // Each missing attribute keeps the current value, so the constructor defaults survive
            // sparse XML.
            Name = (xnName != null) ? xnName.Value : Name;

            XAttribute xnVisible = xmlNode.Attribute("visible");
            Visible = (xnVisible != null) ? Convert.ToBoolean(xnVisible.Value) : Visible;

            XAttribute xnCollidable = xmlNode.Attribute("collidable");
            Collidable = (xnCollidable != null) ? Convert.ToBoolean(xnCollidable.Value) : Collidable;

            XAttribute xnEnabled = xmlNode.Attribute("enabled");
            Enabled = (xnEnabled != null) ? Convert.ToBoolean(xnEnabled.Value) : Enabled;

            // An element with only attributes has no transform or children to read.
            if (!xmlNode.HasElements)
            {
                return;
            }

            foreach (XElement xmlChildNode in xmlNode.Elements())
            {
                switch (xmlChildNode.Name.ToString())
                {
                    case "position":
                        {
                            Position = Position.FromXmlString(xmlChildNode.Value);
                            break;
                        }
                    case "rotation":
                        {
                            Rotation = Rotation.FromXmlString(xmlChildNode.Value);
                            break;
                        }
                    case "scale":
                        {
                            Scale = Scale.FromXmlString(xmlChildNode.Value);
                            break;
                        }
                    case "children":
                        {
                            if (xmlChildNode.HasElements)
                            {
                                // An empty children element adds nothing; otherwise each
                                // recognized child is created and attached.
                                CreateChildren(xmlChildNode);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each child element's name picks the type through CreateObject; an unknown name yields
        /// null and that element is skipped. The node is attached before ReadXml, so it already has
        /// its parent while it reads its own data and its own children.
        /// </summary>
        public void CreateChildren(XElement xmlNode)
        {
            foreach (XElement xmlChildNode in xmlNode.Elements())
            {
                Object3D node = CreateObject(xmlChildNode.Name.ToString());
                if (node != null)
                {
                    AddChild(node);
                    node.ReadXml(xmlChildNode);
                }
            }
        }

        public static Object3D CreateObject(string className)
        {
            Object3D result = null;

            // Matching is case-insensitive, so Box and box both create a Box. Each type gets a
            // default name and, for shapes, default shape data; any other name returns null.
            switch (className.ToLower())
            {
                case "box":
                    result = new Box("box", default(BoxData));
                    break;
                case "camera":
                    result = new Camera("camera");
                    break;
                case "cone":
                    result = new Cone("cone", default(ConeData));
                    break;
                case "conveyorbelt":
                    result = new ConveyorBelt("conveyorbelt");
                    break;
                case "door":
                    result = new Door("door");
                    break;
                case "interact":
                    result = new Interact("interact");
                    break;
                case "lift":
                    result = new Lift("lift");
                    break;
                case "instance":
                    result = new ObjectInstance("instance");
                    break;
                case "scene":
                    result = new Scene("scene");
                    break;
                case "sphere":
                    result = new Sphere("sphere", default(SphereData));
                    break;
                case "triggerbox":
                    result = new TriggerBox("triggerbox", default(BoxData));
                    break;
                default:
                    break;
            }

            return result;
        }
    }

    #endregion //Object3D (Abstract Class)
}
