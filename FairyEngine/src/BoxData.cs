using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Defines a box.
    /// </summary>
    public struct BoxData
    {
        /// <summary>
        /// The constructor does not check that min is below max on every axis.
        /// </summary>
        private Vector3 minCoords;
        private Vector3 maxCoords;

        /// <summary>
        /// Gets or sets the minimum coordinates.
        /// </summary>
        public Vector3 MinCoords
        {
            get
            {
                return minCoords;
            }

            set
            {
                minCoords = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum coordinates.
        /// </summary>
        public Vector3 MaxCoords
        {
            get
            {
                return maxCoords;
            }

            set
            {
                maxCoords = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoxData" /> struct with the given dimensions.
        /// </summary>
        /// <param name="minCoords">The minimum coordinates.</param>
        /// <param name="maxCoords">The maximum coordinates.</param>
        public BoxData(Vector3 minCoords, Vector3 maxCoords)
        {
            this.minCoords = minCoords;
            this.maxCoords = maxCoords;
        }
    }
}
