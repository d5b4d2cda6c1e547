using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Position, uniform scale and rotation for one object.
    /// </summary>
    public struct Transform
    {
        /// <summary>Keep track of object position.</summary>
        private Vector3 position;

        /// <summary>Keep track of object scale.</summary>
        private float scale;

        /// <summary>Keep track of object rotation.</summary>
        private Quaternion rotation;

        #region Properties

        /// <summary>
        /// Gets or sets the object's position.
        /// </summary>
        /// <value>The object's position.</value>
        public Vector3 Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// Gets or sets the object's scale.
        /// </summary>
        /// <value>The object's scale.</value>
        public float Scale
        {
            get { return this.scale; }
            set { this.scale = value; }
        }

        /// <summary>
        /// Gets or sets the object's rotation.
        /// </summary>
        /// <value>The object's rotation.</value>
        public Quaternion Rotation
        {
            get { return this.rotation; }
            set { this.rotation = value; }
        }

        #endregion

        public Transform(Vector3 position, Quaternion rotation, float scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        /// <summary>
        /// Computes the object's local world matrix.
        /// </summary>
        /// <returns>The local world matrix.</returns>
        public Matrix LocalMatrix()
        {
            // Scale, then rotate, then translate, so the position is not scaled or rotated.
            return Matrix.CreateScale(this.scale) * Matrix.CreateFromQuaternion(this.rotation) * Matrix.CreateTranslation(this.position);
        }
    }
}
