using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
	/// <summary>
	/// Represents a cone primitive, coded in a COLLADA-friendly way
	/// </summary>
	public class Cone : Object3D
	{
		#region Variables

		/// <summary>
		/// Private cone data
		/// </summary>
		private ConeData data;

		private int meridianCount = 17;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the cone axis
		/// </summary>
		public Axis Axis
		{
			get { return this.data.Axis; }
			set { this.data.Axis = value; }
		}

		/// <summary>
		/// Gets or sets the height
		/// </summary>
		public float Height
		{
			get { return this.data.Height; }
			set { this.data.Height = value; }
		}

		/// <summary>
		/// Gets or sets the first base radius
		/// </summary>
		public float Radius1
		{
			get { return this.data.Radius1; }
			set { this.data.Radius1 = value; }
		}

		/// <summary>
		/// Gets or sets the second base radius
		/// </summary>
		public float Radius2
		{
			get { return this.data.Radius2; }
			set { this.data.Radius2 = value; }
		}

		/// <summary>
		/// Gets or sets the meridian count
		/// </summary>
		public int MeridianCount
		{
			get { return this.meridianCount; }
			set { this.meridianCount = value; }
		}
		
		/// <summary>
		/// Gets the vertex count
		/// </summary>
		private int VertexCount
		{
			// Two rings of meridianCount vertices: indices 0..meridianCount-1 form the base at
			// height 0 with Radius1, the next meridianCount form the top at Height with Radius2.
			get { return this.meridianCount * 2; }
		}

		/// <summary>
		/// Gets the index count
		/// </summary>
		private int IndexCount
		{
			get 
			{
				// Side: two triangles per gap between neighbouring meridians. Each base with a
				// radius above zero adds a fan of meridianCount - 2 triangles; a zero radius gives
				// a point, which needs no cap. Example: 17 meridians with Radius1 = 1 and Radius2
				// = 0 give 96 + 45 = 141 indices.
				int count = (this.meridianCount - 1) * 6;
				if (this.Radius1 > 0) count += (this.meridianCount - 2) * 3;
				if (this.Radius2 > 0) count += (this.meridianCount - 2) * 3;
				return count;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Cone class
		/// </summary>
		public Cone() : this("cone", new ConeData(Axis.Z, 1.0f, 0.0f, 1.0f)) { }

		/// <summary>
		/// Initializes a new instance of the Cone class
		/// </summary>
		/// <param name="data">Cone data</param>
		public Cone(string name, ConeData data) : base(name)
		{
			this.data = data;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the mesh
		/// </summary>
		public override void CreateMesh()
		{
			// Data
			MeshData meshData = new MeshData();
			VertexPositionColor[] vertices = new VertexPositionColor[this.VertexCount];	// vertex buffer

			// Create the vertices
			int index = 0;
			Color[] colors = { new Color(0, 0, 255), new Color(0, 255, 0), new Color(255, 0, 0) };
			for (int i = 0; i < this.meridianCount; i++)
			{
				// Create the vertex points
				double angle = i * MathHelper.TwoPi / (this.meridianCount - 1);
				double cosAngle = Math.Cos(angle);
				double sinAngle = Math.Sin(angle);

				float x1 = (float)(this.Radius1 * cosAngle);
				float y1 = (float)(this.Radius1 * sinAngle);
				float x2 = (float)(this.Radius2 * cosAngle);
				float y2 = (float)(this.Radius2 * sinAngle);

				Vector3 v1 = Vector3.Zero;
				Vector3 v2 = Vector3.Zero;

				// The Axis value chooses which world axis carries the height; the other two hold
				// the circle. Any value not listed is built like Z.
				switch (this.Axis)
				{
					case Axis.X:
						v1.Y = x1;
						v1.Z = y1;
						v1.X = 0;
						v2.Y = x2;
						v2.Z = y2;
						v2.X = this.Height;						
						break;
					case Axis.Y:
						v1.Z = x1;
						v1.X = y1;
						v1.Y = 0;
						v2.Z = x2;
						v2.X = y2;
						v2.Y = this.Height;						
						break;
					default:
					case Axis.Z:
						v1.X = x1;
						v1.Y = y1;
						v1.Z = 0;
						v2.X = x2;
						v2.Y = y2;
						v2.Z = this.Height;						
						break;
				}

				// Base vertices alternate between the first two colours on even and odd meridians;
				// every top vertex takes the third colour.
				vertices[index] = new VertexPositionColor(v1, colors[i & 1]);
				// The top-ring vertex for meridian i is always stored meridianCount slots after
				// its base vertex, and the index loops below depend on that offset.
				vertices[index + this.meridianCount] = new VertexPositionColor(v2, colors[2]);
				index++;
			}

			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionColor>(this.VertexCount);
			meshData.vertexBuffer.SetData<VertexPositionColor>(vertices);
			meshData.vertexCount = this.VertexCount;

			// Create the index buffer
			ushort[] indices = new ushort[this.IndexCount];

			int ind = 0;
			// The indices are ushort, so VertexCount must stay at or below 65536 (meridianCount up
			// to 32768).
			for (int i = 0; i < meridianCount - 1; i++)
			{
				indices[ind++] = (ushort)i;
				indices[ind++] = (ushort)(i + 1 + meridianCount);
				indices[ind++] = (ushort)(i + meridianCount);

				indices[ind++] = (ushort)i;
				indices[ind++] = (ushort)(i + 1);
				indices[ind++] = (ushort)(i + 1 + meridianCount);				
			}

			if (this.Radius1 > 0)
			{
				// The fan is anchored at vertex 0 of the base ring. Its winding is the reverse of
				// the top fan so that each cap faces outward.
				for (int i = 1; i < meridianCount - 1; i++)
				{
					indices[ind++] = 0;
					indices[ind++] = (ushort)(i + 1);
					indices[ind++] = (ushort)i;
				}
			}

			if (this.Radius2 > 0)
			{
				for (int i = 1; i < meridianCount - 1; i++)
				{
					indices[ind++] = (ushort)meridianCount;
					indices[ind++] = (ushort)(meridianCount + i);
					indices[ind++] = (ushort)(meridianCount + i + 1);
				}
			}
			
			meshData.indexBuffer = Renderer.Instance.CreateIndexBuffer<ushort>(this.IndexCount);
			meshData.indexBuffer.SetData<ushort>(indices);
			meshData.indexCount = this.IndexCount;
			meshData.primitiveType = PrimitiveType.TriangleList;
			meshData.primitiveCount = this.IndexCount / 3;

			// Load the effect
			Effect effect = Renderer.Instance.GetEffect("GouraudNoLight");

			// Create the mesh
			this.mesh = new Mesh(meshData, effect);
		}
	
		/// <summary>
		/// Writes the data to an XML file
		/// </summary>
		/// <param name="writer">XML Writer</param>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("cone");
			base.WriteXml(writer);
			writer.WriteElementString("axis", ((int)this.Axis).ToString());
			writer.WriteElementString("height", this.Height.ToXmlString());
			writer.WriteElementString("radius1", this.Radius1.ToXmlString());
			writer.WriteElementString("radius2", this.Radius2.ToXmlString());
			writer.WriteElementString("meridians", this.MeridianCount.ToString());
			writer.WriteEndElement();						
		}

		/// <summary>
		/// Reads the data from an XElement
		/// </summary>
		/// <param name="xmlNode">XML Node that contains the data</param>
		public override void ReadXml(XElement xmlNode)
		{
			base.ReadXml(xmlNode);
			// Axis is reset to Z before parsing, so a saved cone without an axis element loads
			// along Z. The other fields keep their current values when their element is missing.
			this.Axis = Axis.Z;
			foreach (XElement node in xmlNode.Elements())
			{
				switch (node.Name.ToString())
				{
					case "axis":
						this.Axis = (Axis)Convert.ToInt32(node.Value);
						break;
					case "height":
						this.Height = this.Height.FromXmlString(node.Value);
						break;
					case "radius1":
						this.Radius1 = this.Radius1.FromXmlString(node.Value);
						break;
					case "radius2":
						this.Radius2 = this.Radius2.FromXmlString(node.Value);
						break;
					case "meridians":
						this.MeridianCount = Convert.ToInt32(node.Value);
						break;					
				}
			}
			// The mesh is rebuilt only after every element has been read, so it uses the loaded
			// values.
			this.CreateMesh();			
		}

		#endregion
	}
}
