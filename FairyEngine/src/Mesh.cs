using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
	/// <summary>
	/// Represents a mesh made by a data mesh and an effect
	/// </summary>
	public class Mesh
	{
		#region Variables

		/// <summary>
		/// Mesh data
		/// </summary>
		private MeshData data;

		/// <summary>
		/// Mesh effect
		/// </summary>
		private Effect fx;

		/// <summary>
		/// World view projection parameter
		/// </summary>
		private EffectParameter worldViewProj;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the Mesh class
		/// </summary>
		/// <param name="data">Mesh data</param>
		/// <param name="fx">Mesh effect</param>
		public Mesh(MeshData data, Effect fx)
		{
			this.data = data;
			this.fx = fx;
			// This value is cached for RenderFast, which needs the effect to have a
			// "WorldViewProj" parameter. Render also accepts effects that only have "Projection".
			this.worldViewProj = fx.Parameters["WorldViewProj"];
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Renders the mesh
		/// </summary>
		/// <param name="viewProjection">View and projection matrices</param>
		public void Render(Matrix viewProjection, Object3D owner)
		{
			// The wireframe state is saved here and put back at the end, so any change made while
			// drawing does not carry over to the next mesh.
			bool oldWireframe = Renderer.Instance.Wireframe;

			// An owner that is hidden but still collidable is drawn with a red diffuse colour. The
			// effect must then have a "DiffuseColor" parameter, and after the draw it is reset to
			// white so that other users of the shared effect are not tinted.
			if (!owner.Visible && owner.Collidable)
			{
				// Estamos seleccionados, no somos visible pero collidamos
				fx.Parameters["DiffuseColor"].SetValue(Vector4.UnitX + Vector4.UnitW); // Color rojo con alpha 1
			}

			// Set the world view projection matrix in the effect
			if (fx.Parameters["WorldViewProj"] != null)
			{
				fx.Parameters["WorldViewProj"].SetValue(viewProjection);
			}
			else
			{
				fx.Parameters["Projection"].SetValue(viewProjection);
			}

			Renderer.Instance.DrawIndexedPrimitives(
					this.data.primitiveType,
					this.data.vertexBuffer,
					this.data.vertexCount,
					this.data.indexBuffer,
					this.data.primitiveCount,
					this.fx);


			if (!owner.Visible && owner.Collidable)
			{
				// Restauramos el color
				fx.Parameters["DiffuseColor"].SetValue(Vector4.One);
				Renderer.Instance.Wireframe = oldWireframe;
			}

			Renderer.Instance.Wireframe = oldWireframe;
		}

		/// <summary>
		/// Renders the mesh in the fastest way possible, setting the 
		/// draw bound vertex and index buffers and asigning the worldViewProjection
		/// </summary>
		/// <param name="viewProjection">View and projection matrices</param>
		public void RenderFast(Matrix viewProjection)
		{
			// Set the world view projection matrix in the effect
			worldViewProj.SetValue(viewProjection);
			
			Renderer.Instance.DrawIndexedPrimitives(
					this.data.primitiveType,
					this.data.vertexBuffer,
					this.data.vertexCount,
					this.data.indexBuffer,
					this.data.primitiveCount,
					this.fx);
		}

		#endregion
	}
}
