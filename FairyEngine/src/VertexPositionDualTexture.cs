/*
 * A vertex layout with a position and two texture-coordinate sets. The declaration's byte offsets
 * of 0, 12 and 20 follow the field sizes, a 12-byte Vector3 and two 8-byte Vector2s, so each
 * vertex takes 28 bytes. Changing the field order or types requires changing these offsets to
 * match.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    public struct VertexPositionDualTexture : IVertexType
    {
        public Vector3 Position;
        public Vector2 TexCoord0;
        public Vector2 TexCoord1;

        public VertexPositionDualTexture(Vector3 position, Vector2 texCoord0, Vector2 texCoord1)
        {
            this.Position = position;
            this.TexCoord0 = texCoord0;
            this.TexCoord1 = texCoord1;
        }

        /// <summary>
        /// With only one coordinate set given, it is copied into both channels.
        /// </summary>
        public VertexPositionDualTexture(Vector3 position, Vector2 texCoord0)
        {
            this.Position = position;
            this.TexCoord0 = texCoord0;
            this.TexCoord1 = texCoord0;
        }

        /// <summary>
        /// Usage index 0 and 1 separate the two texture-coordinate channels for the shader.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1)
        );

        #region IVertexType Members

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexPositionDualTexture.VertexDeclaration; }
        }

        #endregion
    }
}
