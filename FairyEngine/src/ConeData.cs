/*
 * Holds the shape of a cone as an axis, a height and two radii. The fields are plain copies with
 * no checks, so zero, negative or mismatched values are stored exactly as given.
 */
namespace FairyEngine
{
    public struct ConeData
    {
        private Axis axis;
        private float height;
        private float radius1, radius2;

        public Axis Axis
        {
            get { return this.axis; }
            set { this.axis = value; }
        }

        public float Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public float Radius1
        {
            get { return this.radius1; }
            set { this.radius1 = value; }
        }

        public float Radius2
        {
            get { return this.radius2; }
            set { this.radius2 = value; }
        }

        /// <summary>
        /// Sets every field at once; default(ConeData) instead leaves the height and both radii at
        /// zero.
        /// </summary>
        public ConeData(Axis axis, float height, float radius1, float radius2)
        {
            this.axis = axis;
            this.height = height;
            this.radius1 = radius1;
            this.radius2 = radius2;
        }
    }
}
