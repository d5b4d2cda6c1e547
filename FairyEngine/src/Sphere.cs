using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
	/// <summary>
	/// Represents a sphere object, coded in a COLLADA-friendly way
	/// </summary>
	public class Sphere : Object3D
	{
		#region Variables

		/// <summary>
		/// Sphere data
		/// </summary>
		private SphereData data;

		private int parallelCount = 17;
		private int meridianCount = 17;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the sphere center
		/// </summary>
		public Vector3 Center
		{
			get { return this.data.Center; }
			set { this.data.Center = value; }
		}

		/// <summary>
		/// Gets or sets the sphere radius
		/// </summary>
		public float Radius
		{
			get { return this.data.Radius; }
			set { this.data.Radius = value; }
		}

		/// <summary>
		/// Gets or sets the parallel count
		/// </summary>
		public int ParallelCount
		{
			get { return this.parallelCount; }
			set { this.parallelCount = value; }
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
			// A grid with parallelCount rows of meridianCount vertices each. The first and last
			// columns share positions, which closes the seam, and every vertex of the top row and
			// of the bottom row sits on the same pole.
			get { return this.parallelCount * this.meridianCount; }
		}

		/// <summary>
		/// Gets the index count
		/// </summary>
		private int IndexCount
		{
			// Two triangles per grid cell. With the default 17 × 17 this is 16 × 16 × 6 = 1536
			// indices, and 289 vertices.
			get { return ((this.parallelCount - 1) * (this.meridianCount - 1)) * 6; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Sphere class
		/// </summary>
		public Sphere() : this("sphere", new SphereData(new Vector3(0), 1.0f)) { }

		/// <summary>
		/// Initializes a new instance of the Sphere class
		/// </summary>
		/// <param name="data">Sphere data</param>
		public Sphere(string name, SphereData data) : base(name)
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
			VertexPositionColor[] vertices = new VertexPositionColor[this.parallelCount * this.meridianCount];	// vertex buffer

			// Create the vertices
			int index = 0;
			Color color = new Color(255, 0, 0);
			for (int p = 0; p < this.parallelCount; p++)
			{
				// Green runs from 0 at the top pole to 255 at the bottom, and blue runs around the
				// meridians in the same way. Both divisions need a count of at least 2, or they
				// divide by zero.
				color.G = (byte)(255 * p / (this.parallelCount - 1));
				// The angle runs from 0 to π, so y goes from Center.Y + Radius down to Center.Y -
				// Radius. Y is always the polar axis here.
				double angle = p * Math.PI / (this.parallelCount - 1);
				double sinAngle = Math.Sin(angle);
				double cosAngle = Math.Cos(angle);

				for (int m = 0; m < this.meridianCount; m++)
				{
					color.B = (byte)(255 * m / (this.meridianCount - 1));
					double meridian = m * Math.PI * 2 / (this.meridianCount - 1);

					// Create the vertex points
					double x = this.Center.X + this.Radius * Math.Sin(meridian) * sinAngle;
					double y = this.Center.Y + this.Radius * cosAngle;
					double z = this.Center.Z + this.Radius * Math.Cos(meridian) * sinAngle;
					vertices[index++] = new VertexPositionColor(new Vector3((float)x, (float)y, (float)z), color);
				}
			}
			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionColor>(this.VertexCount);
			meshData.vertexBuffer.SetData<VertexPositionColor>(vertices);
			meshData.vertexCount = this.VertexCount;

			// Create the index buffer
			ushort[] indices = new ushort[this.IndexCount];
			int indx = 0;
			// The indices are ushort, so parallelCount × meridianCount must not go above 65536.
			for (int p = 0; p < this.parallelCount - 1; p++)
			{
				// parallelA is the first vertex of the current row and parallelB the first vertex
				// of the row below it, so each cell joins four vertices taken from two rows.
				int parallelA = p * this.meridianCount;
				int parallelB = parallelA + this.meridianCount;
				for (int m = 0; m < this.meridianCount - 1; m++)
				{
					indices[indx++] = (ushort)(m + parallelA);
					indices[indx++] = (ushort)(m + parallelB);
					indices[indx++] = (ushort)(m + 1 + parallelA);

					indices[indx++] = (ushort)(m + 1 + parallelA);
					indices[indx++] = (ushort)(m + parallelB);
					indices[indx++] = (ushort)(m + 1 + parallelB);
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
			writer.WriteStartElement("sphere");
			base.WriteXml(writer);
			writer.WriteElementString("center", this.Center.ToXmlString());
			writer.WriteElementString("radius", this.Radius.ToXmlString());
			writer.WriteElementString("parallels", this.ParallelCount.ToString());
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
			foreach (XElement node in xmlNode.Elements())
			{
				switch (node.Name.ToString())
				{
					case "center":
						this.Center = this.Center.FromXmlString(node.Value);
						break;
					case "radius":
						this.Radius = this.Radius.FromXmlString(node.Value);
						break;
					case "parallels":
						this.ParallelCount = Convert.ToInt32(node.Value);
						break;
					case "meridians":
						this.MeridianCount = Convert.ToInt32(node.Value);
						break;					
				}
			}
			// Parallel and meridian counts are read before the rebuild, so a changed tessellation
			// takes effect here.
			this.CreateMesh();			
		}

		#endregion
	}
}
