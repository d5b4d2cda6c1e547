using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Mesh Data
    /// </summary>
    public struct MeshData
    {
        /// <summary>
        /// Vertex buffer.
        /// </summary>
        public VertexBuffer vertexBuffer;
        /// <summary>
        /// # Vertices.
        /// </summary>
        public int vertexCount;
        /// <summary>
        /// Index Buffer.
        /// </summary>
        public IndexBuffer indexBuffer;
        /// <summary>
        /// # Indices.
        /// </summary>
        public int indexCount;
        /// <summary>
        /// Primitive type.
        /// </summary>
        public PrimitiveType primitiveType;
        /// <summary>
        /// # primitives.
        /// </summary>
        public int primitiveCount;
    }
}
