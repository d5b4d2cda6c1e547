namespace FairyEngine
{
    /// <summary>
    /// Holder structure for intersection results.
    /// </summary>
    public struct HitResult
    {
        /// <summary>
        /// Read-only, so the struct never changes after it is built.
        /// </summary>
        private readonly float distance;

        /// <summary>
        /// Gets the distance from ray origin to intersection.
        /// </summary>
        public float Distance
        {
            get
            {
                return distance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HitResult" /> struct.
        /// </summary>
        /// <param name="distance">The distance from ray origin to intersection.</param>
        public HitResult(float distance)
        {
            this.distance = distance;
        }
    }
}
