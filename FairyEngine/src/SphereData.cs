using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Defines a sphere.
    /// </summary>
    public struct SphereData
    {
        private Vector3 center;
        /// <summary>
        /// The constructor does not check the radius, so it may be negative.
        /// </summary>
        private float radius;

        /// <summary>
        /// Gets or sets the center.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                return center;
            }

            set
            {
                center = value;
            }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        public float Radius
        {
            get
            {
                return radius;
            }

            set
            {
                radius = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SphereData" /> struct with the given dimensions.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        public SphereData(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }
    }
}
