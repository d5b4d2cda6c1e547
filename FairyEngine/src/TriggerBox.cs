using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
	/// <summary>
	/// Represents an invisible box that tells whether another box is inside it
	/// </summary>
	public class TriggerBox : Box
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the TriggerBox class
		/// </summary>
		public TriggerBox() : this("triggerbox", new BoxData(new Vector3(-1), new Vector3(1))) { }

		/// <summary>
		/// Initializes a new instance of the TriggerBox class
		/// </summary>
		/// <param name="name">Object name</param>
		/// <param name="data">Box data</param>
		public TriggerBox(string name, BoxData data) : base(name, data)
		{
			// Hidden, so it is drawn only with debug help (and with the fixed colour effect), and
			// not collidable, so rays and the robot pass through it.
			this.Visible = false;
			this.Collidable = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes the data to an XML file
		/// </summary>
		/// <param name="writer">XML Writer</param>
		public override void WriteXml(XmlWriter writer)
		{
			// Box writes the same content as a "box" element; it is renamed so it reads back as a
			// trigger box.
			XDocument doc = new XDocument();
			using (XmlWriter boxWriter = doc.CreateWriter())
				base.WriteXml(boxWriter);
			doc.Root.Name = "triggerbox";
			doc.Root.WriteTo(writer);
		}

		/// <summary>
		/// Tells whether the box lies wholly inside the trigger. The trigger's own box is taken to
		/// world space through its world matrix, as the trigger may sit under a moving object.
		/// </summary>
		/// <param name="box">Box in world coordinates</param>
		/// <returns>True if the box is inside the trigger</returns>
		public bool Contains(BoxData box)
		{
			Matrix w = this.WorldMatrix();
			Vector3 minCoord = Vector3.Transform(this.MinCoords, w);
			Vector3 maxCoord = Vector3.Transform(this.MaxCoords, w);
			// Min and max are taken per component, because a rotation or a negative scale can swap
			// which transformed corner is larger.
			BoundingBox world = new BoundingBox(Vector3.Min(minCoord, maxCoord), Vector3.Max(minCoord, maxCoord));
			return world.Contains(new BoundingBox(box.MinCoords, box.MaxCoords)) == ContainmentType.Contains;
		}

		#endregion
	}
}
