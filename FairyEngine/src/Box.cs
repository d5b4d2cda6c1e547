using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;

namespace FairyEngine
{
	/// <summary>
	/// Represents a box primitive
	/// </summary>
	public class Box : Object3D
	{
		#region Variables

		/// <summary>
		/// Eight shared corners, so neighbouring faces share vertices and their colour or UV
		/// values. Each face needs 6 indices, which gives 36 for the 12 triangles.
		/// </summary>
		private const int vertexCount = 8;
		private const int indexCount = 36;
		private BoxData data;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the minimum values of the box coordinates
		/// </summary>
		public Vector3 MinCoords
		{
			get { return this.data.MinCoords; }
			set { this.data.MinCoords = value; }
		}

		/// <summary>
		/// Gets or sets the maximum values of the box coordinates
		/// </summary>
		public Vector3 MaxCoords
		{
			get { return this.data.MaxCoords; }
			set { this.data.MaxCoords = value; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Box class
		/// </summary>
		public Box() : this("box", new BoxData(new Vector3(-1), new Vector3(1))) { }

		/// <summary>
		/// Initializes a new instance of the Box class
		/// </summary>
		/// <param name="data">Box data</param>
		public Box(string name, BoxData data) : base(name)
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
			MeshData meshData = new MeshData();

			// Define the vertex buffer
			VertexPositionColor[] vertices = 
			{
				new VertexPositionColor(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Color(0, 255, 255)),	// 0
				new VertexPositionColor(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Color(0, 0, 255)),	// 1
				new VertexPositionColor(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Color(255, 0, 255)), // 2
				new VertexPositionColor(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Color(255, 255, 255)),  // 3
				
				new VertexPositionColor(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Color(0, 255, 0)),	// 4
				new VertexPositionColor(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Color(0, 0, 0)),	// 5
				new VertexPositionColor(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Color(255, 0, 0)),	// 6
				new VertexPositionColor(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Color(255, 255, 0)),	// 7
			};
			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionColor>(vertexCount);
			meshData.vertexBuffer.SetData<VertexPositionColor>(vertices);
			meshData.vertexCount = vertexCount;

			// NOTE: Las caras están en CCW para que las cámaras las vean
			ushort[] indices =
			{
				// Front
				0, 1, 2, 0, 2, 3,
				// Right
				3, 2, 6, 3, 6, 7,
			    // Back
				7, 6, 5, 7, 5, 4,
				// Left
				4, 5, 1, 4, 1, 0,
				// Top
				4, 0, 3, 4, 3, 7,	
				// Bottom
				1, 5, 6, 1, 6, 2,			
			};
			meshData.indexBuffer = Renderer.Instance.CreateIndexBuffer<ushort>(Box.indexCount);
			meshData.indexBuffer.SetData<ushort>(indices);
			meshData.indexCount = Box.indexCount;
			meshData.primitiveType = PrimitiveType.TriangleList;
			meshData.primitiveCount = 12;

			// Load the effect
			Effect effect = Renderer.Instance.GetEffect(Visible ? "GouraudNoLight" : "FixedColor");
			
			// Create the mesh
			this.mesh = new Mesh(meshData, effect);
		}

		/// <summary>
		/// Creates the textured mesh
		/// </summary>
		public void CreateTexturedMesh()
		{
			MeshData meshData = new MeshData();

			// Define the vertex buffer
			VertexPositionTexture[] vertices = 
			{
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(0, 0)),	// 0
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(0, 1)),	// 1
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(1, 1)),  // 2
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(1, 0)),  // 3
				
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(0, 0)),	// 4
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(0, 1)),	// 5
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(1, 1)),	// 6
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(1, 0)),	// 7
			};
			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionTexture>(vertexCount);
			meshData.vertexBuffer.SetData<VertexPositionTexture>(vertices);
			meshData.vertexCount = vertexCount;

			// NOTE: Las caras están en CCW para que las cámaras las vean
			ushort[] indices =
			{
				// Front
				0, 1, 2, 0, 2, 3,
				// Right
				3, 2, 6, 3, 6, 7,
			    // Back
				7, 6, 5, 7, 5, 4,
				// Left
				4, 5, 1, 4, 1, 0,
				// Top
				4, 0, 3, 4, 3, 7,	
				// Bottom
				1, 5, 6, 1, 6, 2,			
			};
			meshData.indexBuffer = Renderer.Instance.CreateIndexBuffer<ushort>(Box.indexCount);
			meshData.indexBuffer.SetData<ushort>(indices);
			meshData.indexCount = Box.indexCount;
			meshData.primitiveType = PrimitiveType.TriangleList;
			meshData.primitiveCount = 12;

			// Load the effect
			Effect effect = Renderer.Instance.GetEffect("TextureNoLight");

			// Create the mesh
			this.mesh = new Mesh(meshData, effect);
		}
		
		/// <summary>
		/// Creates a textured mesh using the specified effect and the uvMin and uvMax texture coordinates
		/// </summary>
		/// <param name="fx"></param>
		/// <param name="uvMin"></param>
		/// <param name="uvMax"></param>
		public void CreateTexturedMesh(Effect fx, Vector2 uvMin, Vector2 uvMax)
		{
			// The caller supplies both the effect and the UV rectangle. uvMin is mapped to the
			// top-left corner and uvMax to the bottom-right corner of the front and back faces.
			MeshData meshData = new MeshData();

			// Define the vertex buffer
			VertexPositionTexture[] vertices = 
			{
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(uvMin.X, uvMin.Y)),	// 0
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(uvMin.X, uvMax.Y)),	// 1
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(uvMax.X, uvMax.Y)),	// 2
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(uvMax.X, uvMin.Y)),	// 3
				
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(uvMin.X, uvMin.Y)),	// 4
				new VertexPositionTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(uvMin.X, uvMax.Y)),	// 5
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(uvMax.X, uvMax.Y)),	// 6
				new VertexPositionTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(uvMax.X, uvMin.Y)),	// 7
			};
			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionTexture>(vertexCount);
			meshData.vertexBuffer.SetData<VertexPositionTexture>(vertices);
			meshData.vertexCount = vertexCount;

			// NOTE: Las caras están en CCW para que las cámaras las vean
			ushort[] indices =
			{
				// Front
				0, 1, 2, 0, 2, 3,
				// Right
				3, 2, 6, 3, 6, 7,
			    // Back
				7, 6, 5, 7, 5, 4,
				// Left
				4, 5, 1, 4, 1, 0,
				// Top
				4, 0, 3, 4, 3, 7,	
				// Bottom
				1, 5, 6, 1, 6, 2,			
			};
			meshData.indexBuffer = Renderer.Instance.CreateIndexBuffer<ushort>(Box.indexCount);
			meshData.indexBuffer.SetData<ushort>(indices);
			meshData.indexCount = Box.indexCount;
			meshData.primitiveType = PrimitiveType.TriangleList;
			meshData.primitiveCount = 12;

			// Create the mesh
			this.mesh = new Mesh(meshData, fx);
		}

		/// <summary>
		/// Creates the Dual textured mesh
		/// </summary>
		public void CreateDualTexturedMesh()
		{
			MeshData meshData = new MeshData();

			// Define the vertex buffer
			VertexPositionDualTexture[] vertices = 
			{
				new VertexPositionDualTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(0, 0), new Vector2(0,0)),	// 0
				new VertexPositionDualTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(0, 1), new Vector2(0,1)),	// 1
				new VertexPositionDualTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MaxCoords.Z), new Vector2(1, 1), new Vector2(1,1)),  // 2
				new VertexPositionDualTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MaxCoords.Z), new Vector2(1, 0), new Vector2(1,0)),  // 3
				
				new VertexPositionDualTexture(new Vector3(this.MinCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(0, 0), new Vector2(0,0)),	// 4
				new VertexPositionDualTexture(new Vector3(this.MinCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(0, 1), new Vector2(0,1)),	// 5
				new VertexPositionDualTexture(new Vector3(this.MaxCoords.X, this.MinCoords.Y, this.MinCoords.Z), new Vector2(1, 1), new Vector2(1,1)),	// 6
				new VertexPositionDualTexture(new Vector3(this.MaxCoords.X, this.MaxCoords.Y, this.MinCoords.Z), new Vector2(1, 0), new Vector2(1,0)),	// 7
			};
			meshData.vertexBuffer = Renderer.Instance.CreateVertexBuffer<VertexPositionDualTexture>(vertexCount);
			meshData.vertexBuffer.SetData<VertexPositionDualTexture>(vertices);
			meshData.vertexCount = vertexCount;

			// NOTE: Las caras están en CCW para que las cámaras las vean
			ushort[] indices =
			{
				// Front
				0, 1, 2, 0, 2, 3,
				// Right
				3, 2, 6, 3, 6, 7,
			    // Back
				7, 6, 5, 7, 5, 4,
				// Left
				4, 5, 1, 4, 1, 0,
				// Top
				4, 0, 3, 4, 3, 7,	
				// Bottom
				1, 5, 6, 1, 6, 2,			
			};
			meshData.indexBuffer = Renderer.Instance.CreateIndexBuffer<ushort>(Box.indexCount);
			meshData.indexBuffer.SetData<ushort>(indices);
			meshData.indexCount = Box.indexCount;
			meshData.primitiveType = PrimitiveType.TriangleList;
			meshData.primitiveCount = 12;

			// Load the effect
			Effect effect = Renderer.Instance.GetEffect("DualTextureNoLight");

			// Create the mesh
			this.mesh = new Mesh(meshData, effect);
		}

		/// <summary>
		/// Writes the data to an XML file
		/// </summary>
		/// <param name="writer">XML Writer</param>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("box");
			base.WriteXml(writer);
			writer.WriteElementString("mincoords", this.MinCoords.ToXmlString());
			writer.WriteElementString("maxcoords", this.MaxCoords.ToXmlString());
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
					case "mincoords":
						this.MinCoords = this.MinCoords.FromXmlString(node.Value);
						break;
					case "maxcoords":
						this.MaxCoords = this.MaxCoords.FromXmlString(node.Value);
						break;					
				}
			}
			this.CreateMesh();			
		}

		/// <summary>
		/// Makes a raycast start from a ray start in a determined direction
		/// inside the specified range and returns a hit result
		/// </summary>
		/// <param name="rayStart">Ray origin</param>
		/// <param name="rayDir">Ray direction</param>
		/// <param name="rayLength">Ray lenth</param>
		/// <returns>Returns an hit result</returns>
		public override HitResult? RayCast(Vector3 rayStart, Vector3 rayDir, float rayLength)
		{
			// Si no vamos a coger es que ni estamos dentro del árbol para realizar la petición
			if (!this.Collidable)
				return null;

			// Solo se comprueban rayos que avanzan únicamente en Z
			if (rayDir.X != 0 || rayDir.Y != 0) return null;

			// World transform of the box. The box is rebuilt from the two transformed corners as
			// an axis-aligned box in world space.
			Matrix w = this.WorldMatrix(); // Cachea la primera
			// Min coords
			Vector3 minCoord = Vector3.Transform(this.MinCoords, w);
			// Max coords
			Vector3 maxCoord = Vector3.Transform(this.MaxCoords, w);			
			// Ponemos el del mínimo valor de X e Y, vamos a comprobar esas caras
			// Min
			Vector3 vMin, vMax;
			// Min and max are taken per component, because a rotation or a negative scale can swap
			// which transformed corner is larger.
			vMin.X = MathHelper.Min(minCoord.X, maxCoord.X);
			vMin.Y = MathHelper.Min(minCoord.Y, maxCoord.Y);
			vMin.Z = MathHelper.Min(minCoord.Z, maxCoord.Z);
			// Max
			vMax.X = MathHelper.Max(minCoord.X, maxCoord.X);
			vMax.Y = MathHelper.Max(minCoord.Y, maxCoord.Y);
			vMax.Z = MathHelper.Max(minCoord.Z, maxCoord.Z);

			// Si está fuera en relación al tamaño de la cara                       
			if ((rayStart.X < vMin.X || rayStart.X > vMax.X) || (rayStart.Y < vMin.Y || rayStart.Y > vMax.Y))			
				return null;
			// Si el rayo está detrás de la cara o yendo paralelo
			if (rayStart.Z > vMax.Z && rayDir.Z > 0f || (rayStart.Z < vMin.Z && rayDir.Z < 0f))
				return null;
			// Está justo en medio del pady...
			if (rayStart.Z > vMin.Z && rayStart.Z < vMax.Z)
				return null;
			// Calcula la diferencia
			float distance = rayDir.Z > 0f ? (vMin.Z - rayStart.Z) : (rayStart.Z - vMax.Z);
			// Salta si es mayor a la longitud de rayo
			if (distance > rayLength)
				return null;
			
			return new HitResult(distance);
		}

		/// <summary>
		/// Render the mesh fast
		/// </summary>
		/// <param name="viewProjection">View projection</param>
		public void RenderMeshFast(Matrix viewProjection)
		{
			// Before CreateMesh or one of the textured variants has run, there is no mesh, and
			// nothing is drawn.
			if (this.mesh != null)
				this.mesh.RenderFast(viewProjection);
		}

		#endregion
	}
}
