/*
 * Holds one jigsaw piece: its fixed grid cell, a byte of side flags marking each side as a
 * straight border, a tab or neither, a quarter-turn rotation, a position and scale, and the ranges
 * of vertices it owns in shared lists. CreateVertices appends textured triangles for the face and
 * CreateOutline appends a line strip for the edge. Each records where its vertices start and how
 * many it added, so the caller can draw every piece from the shared lists. UpdateTransform
 * combines rotation, scale and position into Transform. WriteXml and ReadXml save and restore the
 * flags, position, rotation and board state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml;
using FairyEngine;
using System.Xml.Linq;

namespace JigsawGuru
{
    public class Piece
    {
        /// <summary>
        /// Two bits per side, clockwise from the top: a Border bit and a Tab bit. Each side's pair
        /// sits two bits above the previous side's pair, which RotatedSideIsFlagged relies on.
        /// </summary>
        [Flags]
        public enum BorderFlags
        {
            TopBorder = 0x01,
            TopTab = 0x02,
            RightBorder = 0x04,
            RightTab = 0x08,
            BottomBorder = 0x10,
            BottomTab = 0x20,
            LeftBorder = 0x40,
            LeftTab = 0x80
        }

        private const string pieceName = "piece";
        private const string onboardName = "onboard";
        private const string flagsName = "flags";
        private const string posName = "pos";
        private const string rotName = "rot";

        private readonly int rowNumber;
        private readonly int columnNumber;
        /// <summary>
        /// Only the low byte is used, and WriteXml stores it as a byte.
        /// </summary>
        private BorderFlags borders;
        /// <summary>
        /// Start index and count of this piece's triangle vertices in the list given to
        /// CreateVertices.
        /// </summary>
        private int firstVertex;
        private int nbVertices;
        /// <summary>
        /// Start index and count of this piece's outline vertices in the list given to
        /// CreateOutline.
        /// </summary>
        private int firstOutlineVertex;
        private int outlineVertexCount;
        /// <summary>
        /// Quarter turns, kept within 0..3 by the Rotations setter.
        /// </summary>
        private int rotations;
        private Matrix transform;

        public int Row { get { return rowNumber; } }
        public int Column { get { return columnNumber; } }
        /// <summary>
        /// Both are -1 from the constructor until a caller sets them; they are separate from the
        /// fixed Row and Column.
        /// </summary>
        public int VirtualRow { get; set; }
        public int VirtualColumn { get; set; }

        public int FirstVertex { get { return firstVertex; } }
        public int VertexCount { get { return nbVertices; } }
        public int FirstOutlineVertex { get { return firstOutlineVertex; } }
        public int OutlineVertexCount { get { return outlineVertexCount; } }

        public bool IsOnBoard { get; set; }
        public Vector3 Position { get; set; }
        public float Scale { get; set; }
        public int Rotations
        {
            get { return rotations; }
            // Masks to 0..3, so 5 becomes 1 and -1 becomes 3.
            set { rotations = value & 3; }
        }
        public float RotationAngle
        {
            get { return rotations * MathHelper.PiOver2;}
        }
        /// <summary>
        /// The angle UpdateTransform actually applies. It is independent of RotationAngle, except
        /// that ReadXml copies RotationAngle into it.
        /// </summary>
        public float CurrentRotationAngle { get; set; }

        public Matrix Transform { get { return transform; } }

        public bool TopIsBorder
        {
            get
            {
                return TestBorderFlag(BorderFlags.TopBorder);
            }
            set
            {
                SetBorderFlag(BorderFlags.TopBorder, value);
            }
        }
        public bool TopIsTab
        {
            get
            {
                return TestBorderFlag(BorderFlags.TopTab);
            }
            set
            {
                SetBorderFlag(BorderFlags.TopTab, value);
            }
        }
        public bool BottomIsBorder
        {
            get
            {
                return TestBorderFlag(BorderFlags.BottomBorder);
            }
            set
            {
                SetBorderFlag(BorderFlags.BottomBorder, value);
            }
        }
        public bool BottomIsTab
        {
            get
            {
                return TestBorderFlag(BorderFlags.BottomTab);
            }
            set
            {
                SetBorderFlag(BorderFlags.BottomTab, value);
            }
        }
        public bool LeftIsBorder
        {
            get
            {
                return TestBorderFlag(BorderFlags.LeftBorder);
            }
            set
            {
                SetBorderFlag(BorderFlags.LeftBorder, value);
            }
        }
        public bool LeftIsTab
        {
            get
            {
                return TestBorderFlag(BorderFlags.LeftTab);
            }
            set
            {
                SetBorderFlag(BorderFlags.LeftTab, value);
            }
        }
        public bool RightIsBorder
        {
            get
            {
                return TestBorderFlag(BorderFlags.RightBorder);
            }
            set
            {
                SetBorderFlag(BorderFlags.RightBorder, value);
            }
        }
        public bool RightIsTab
        {
            get
            {
                return TestBorderFlag(BorderFlags.RightTab);
            }
            set
            {
                SetBorderFlag(BorderFlags.RightTab, value);
            }
        }
        public bool IsBorder
        {
            get 
            {
                return TopIsBorder || BottomIsBorder || LeftIsBorder || RightIsBorder;
            } 
        }
        /// <summary>
        /// Counts the border sides and reports two or more.
        /// </summary>
        public bool IsCorner 
        { 
            get 
            {
                int borderCount = 0;
                borderCount = TopIsBorder ? borderCount + 1 : borderCount;
                borderCount = BottomIsBorder ? borderCount + 1 : borderCount;
                borderCount = LeftIsBorder ? borderCount + 1 : borderCount;
                borderCount = RightIsBorder ? borderCount + 1 : borderCount;
                return borderCount> 1;//at least two borders set
            }
        }

        /// <summary>
        /// Starts off the board at scale 1, with no rotation and no side flags.
        /// </summary>
        public Piece(int row, int col)
        {
            rowNumber = row;
            columnNumber = col;
            IsOnBoard = false;
            Scale = 1;
            VirtualColumn = VirtualRow = -1;
        }

        private bool TestBorderFlag(BorderFlags flag)
        {
            return (borders & flag) != 0;
        }

        private void SetBorderFlag(BorderFlags flag, bool value)
        {
            if (value)
            {
                borders |= flag;
            }
            else
            {
                // Clears the bit by masking with its complement within a byte: clearing TopTab
                // (0x02) masks with 255 - 2 = 0xFD.
                borders = (BorderFlags)((int)borders & (255 - (int)flag));
            }
        }

        /// <summary>
        /// Tests a side flag as seen after the piece's quarter turns. The byte is copied into bits
        /// 8 to 15, so shifting the flag two bits per turn wraps around the four sides. Example:
        /// LeftTab is 0x80; with rotations 3 it shifts by 6 to 0x2000, which lands on the copy of
        /// 0x20, so the result is BottomTab's bit.
        /// </summary>
        public bool RotatedSideIsFlagged(BorderFlags flag)
        {
            int b = (int)(byte)borders * (1 | 0x100);
            int f = (int)flag;
            f <<= 2*rotations;
            return (b & f) != 0;
        }

        /// <summary>
        /// Appends four triangles from the piece center to each pair of adjacent corners. A tab
        /// side adds one more triangle that reaches the point one unit out from the center. The
        /// first texture coordinate places the piece in its cell of the whole image: with 4
        /// columns, column 1 and the top-left corner, U is (1.5 - 0.5) * 0.25 = 0.25. The second
        /// texture coordinate comes from uvBorder, uvBlank or uvTab, depending on the side.
        /// </summary>
        public void CreateVertices(IList<VertexPositionDualTexture> vertices, int nbRows, int nbColumns)
        {
            // Recorded before appending, so FirstVertex points at this piece's first triangle.
            firstVertex = vertices.Count;
            nbVertices = 0;
            Vector2 unit = Vector2.Zero;
            unit.X = 1f / nbColumns;
            unit.Y = 1f / nbRows;
            Vector2 gridPos = Vector2.Zero;
            // Cell center in grid units: the column and row plus one half.
            gridPos.X = 0.5f + columnNumber;
            gridPos.Y = 0.5f + rowNumber;

            //center, [0] - [3]
            CreateTriangleVertices(vertices, 0, 4, 3, TopIsBorder || TopIsTab ? uvBorder : uvBlank, gridPos, unit);
            if (TopIsTab)
            {
                CreateTriangleVertices(vertices, 3, 8, 0, uvTab, gridPos, unit);
            }
            CreateTriangleVertices(vertices, 2, 4, 1, BottomIsBorder || BottomIsTab ? uvBorder : uvBlank, gridPos, unit);
            if (BottomIsTab)
            {
                CreateTriangleVertices(vertices, 1, 6, 2, uvTab, gridPos, unit);
            }
            CreateTriangleVertices(vertices, 1, 4, 0, LeftIsBorder || LeftIsTab ? uvBorder : uvBlank, gridPos, unit);
            if (LeftIsTab)
            {
                CreateTriangleVertices(vertices, 0, 5, 1, uvTab, gridPos, unit);
            }
            CreateTriangleVertices(vertices, 3, 4, 2, RightIsBorder || RightIsTab ? uvBorder : uvBlank, gridPos, unit);
            if (RightIsTab)
            {
                CreateTriangleVertices(vertices, 2, 7, 3, uvTab, gridPos, unit);
            }
        }

        /// <summary>
        /// Adds one triangle. uvs gives each point's offset in texture space, where V points down
        /// while Y points up; that is why the top-left point has uvs (-0.5, -0.5).
        /// </summary>
        private void CreateTriangleVertices(IList<VertexPositionDualTexture> vertices, int vtx0, int vtx1, int vtx2, Vector2[] texCoord1, Vector2 uvAtCenter, Vector2 uvFactor)
        {
            vertices.Add(new VertexPositionDualTexture(xyz[vtx0], (uvAtCenter + uvs[vtx0]) * uvFactor, texCoord1[0]));
            vertices.Add(new VertexPositionDualTexture(xyz[vtx1], (uvAtCenter + uvs[vtx1]) * uvFactor, texCoord1[1]));
            vertices.Add(new VertexPositionDualTexture(xyz[vtx2], (uvAtCenter + uvs[vtx2]) * uvFactor, texCoord1[2]));
            nbVertices += 3;
        }

        /// <summary>
        /// Appends one closed line strip that starts and ends at the top-left corner and runs
        /// clockwise. A border side is a straight segment, and any other side gets a knob drawn
        /// outward for a tab or inward for a blank. outlineVertexCount counts the vertices added;
        /// the strip has one line segment fewer.
        /// </summary>
        public void CreateOutline(IList<VertexPositionColor> vertices)
        {
            firstOutlineVertex = vertices.Count;
            outlineVertexCount = 0;
            Color color = Color.White;

            // Top-left corner; the strip's last vertex repeats it to close the loop.
            vertices.Add(new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), color));
            if (!TopIsBorder)
            {
                CreateOutlineSide(vertices, color, 0, 2, TopIsTab ? 1 : -1);
            }
            vertices.Add(new VertexPositionColor(new Vector3(0.5f, 0.5f, 0), color));
            // Counts the starting vertex and the top-right corner.
            outlineVertexCount += 2;

            if (!RightIsBorder)
            {
                CreateOutlineSide(vertices, color, 2, 1, RightIsTab ? 1 : -1);
            }
            vertices.Add(new VertexPositionColor(new Vector3(0.5f, -0.5f, 0), color));
            outlineVertexCount += 1;

            if (!BottomIsBorder)
            {
                CreateOutlineSide(vertices, color, 1, 3, BottomIsTab ? 1 : -1);
            }
            vertices.Add(new VertexPositionColor(new Vector3(-0.5f, -0.5f, 0), color));
            outlineVertexCount += 1;

            if (!LeftIsBorder)
            {
                CreateOutlineSide(vertices, color, 3, 0, LeftIsTab ? 1 : -1);
            }
            vertices.Add(new VertexPositionColor(new Vector3(-0.5f, 0.5f, 0), color));
            // Total: 5 corner vertices plus 23 for each non-border side, so a piece with no border
            // sides has 97.
            outlineVertexCount += 1;
        }

        /// <summary>
        /// Fills the scratch array with x, -x, y and -y, so CreateOutlineSide can pick signed
        /// coordinates by index.
        /// </summary>
        private void SetOutlineCoords(float x, float y)
        {
            outlineCoords[0] = x;
            outlineCoords[1] = -x;
            outlineCoords[2] = y;
            outlineCoords[3] = -y;
        }

        /// <summary>
        /// Builds one side in a frame where the side runs along x at y = 0.5 and yDir points
        /// outward (+1, tab) or inward (-1). xIndex and yIndex then map it into the piece by
        /// choosing among x, -x, y and -y. The top side uses (x, y). The right side uses (y, -x),
        /// which gives X = 0.5 and Y running down from about 0.105. The bottom and left sides
        /// follow the same pattern, so every side is traced clockwise.
        /// </summary>
        private void CreateOutlineSide(IList<VertexPositionColor> vertices, 
            Color color, int xIndex, int yIndex, float yDir)
        {
            // The point where the knob leaves the straight edge, followed by a short step of
            // 0.02734375 along yDir.
            SetOutlineCoords(-0.10546875f, 0.5f);
            vertices.Add(new VertexPositionColor(
                new Vector3(outlineCoords[xIndex], outlineCoords[yIndex], 0), color));

            SetOutlineCoords(-0.10546875f, 0.5f + yDir * 0.02734375f);
            vertices.Add(new VertexPositionColor(
                new Vector3(outlineCoords[xIndex], outlineCoords[yIndex], 0), color));

            // Arc from 45 to 315 degrees in 15-degree steps, 19 points in all, around a circle of
            // radius 0.1640625 centered 0.15234375 along yDir. At 180 degrees the point is x = 0,
            // y = 0.5 + yDir * 0.31640625, the far end of the knob.
            for (int angle = 45; angle <= 315; angle += 15)
            {
                float theta = MathHelper.ToRadians(angle);
                SetOutlineCoords(-(float)Math.Sin(theta) * 0.1640625f,
                    0.5f + yDir * (0.15234375f + (-(float)Math.Cos(theta) * 0.1640625f)));
                vertices.Add(new VertexPositionColor(
                    new Vector3(outlineCoords[xIndex], outlineCoords[yIndex], 0), color));
                outlineVertexCount++;
            }

            SetOutlineCoords(0.10546875f, 0.5f + yDir * 0.02734375f);
            vertices.Add(new VertexPositionColor(
                new Vector3(outlineCoords[xIndex], outlineCoords[yIndex], 0), color));

            SetOutlineCoords(0.10546875f, 0.5f);
            vertices.Add(new VertexPositionColor(
                new Vector3(outlineCoords[xIndex], outlineCoords[yIndex], 0), color));

            // Counts the four straight-edge points; together with the 19 arc points, each side
            // adds 23.
            outlineVertexCount += 4;
        }

        /// <summary>
        /// Stores the bool and the flags byte as text and the position through ToXmlString. Row,
        /// column, scale and the vertex ranges are not written.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(pieceName);
            writer.WriteAttributeString(onboardName, IsOnBoard.ToString());
            writer.WriteAttributeString(flagsName, ((byte)borders).ToString());
            writer.WriteAttributeString(posName, Position.ToXmlString());
            writer.WriteAttributeString(rotName, rotations.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// A missing attribute falls back to a default: off the board, no flags, zero position, no
        /// rotation. A malformed value makes the Parse call throw, and nothing here catches it.
        /// </summary>
        public void ReadXml(XElement xmlNode)
        {
            XAttribute onboardAttr = xmlNode.Attribute(onboardName);
            IsOnBoard = (onboardAttr != null) ? Boolean.Parse(onboardAttr.Value) : false;

            XAttribute flagsAttr = xmlNode.Attribute(flagsName);
            borders = (BorderFlags)((flagsAttr != null) ? Byte.Parse(flagsAttr.Value) : 0);

            XAttribute posAttr = xmlNode.Attribute(posName);
            // The parsed value replaces Position.
            Position = (posAttr != null) ? this.Position.FromXmlString(posAttr.Value) : Vector3.Zero;

            XAttribute rotAttr = xmlNode.Attribute(rotName);
            rotations = (rotAttr != null) ? Int32.Parse(rotAttr.Value) : 0;
            // Sets the applied angle to the stored quarter turns, so Transform matches the
            // restored rotation once UpdateTransform runs.
            CurrentRotationAngle = RotationAngle;
        }

        /// <summary>
        /// Multiplies rotation, then scale, then translation in XNA's row-vector order. Vertices
        /// are therefore turned about the piece center, scaled, and then moved to Position.
        /// Identity steps are skipped, and Transform changes only when this method is called.
        /// </summary>
        public void UpdateTransform()
        {
            transform = Matrix.CreateTranslation(Position);
            if (Scale != 1)
            {
                transform = Matrix.CreateScale(Scale) * transform;
            }
            if (CurrentRotationAngle != 0)
            {
                transform = Matrix.CreateRotationZ(CurrentRotationAngle) * transform;
            }
        }

        /// <summary>
        /// Second texture coordinates for the three points of a side triangle, one table per side
        /// kind; the extra tab triangle also uses uvTab.
        /// </summary>
        private static readonly Vector2[] uvBorder = {new Vector2(0.02f, 0.01f), 
                                                      new Vector2(0.5f, 0.49f), 
                                                      new Vector2(0.98f, 0.01f)};

        private static readonly Vector2[] uvBlank = {new Vector2(0.01f, 0.98f),
                                                      new Vector2(0.49f, 0.5f), 
                                                      new Vector2(0.01f, 0.02f)};

        private static readonly Vector2[] uvTab = {new Vector2(0.99f, 0.02f),
                                                    new Vector2(0.51f, 0.5f),
                                                    new Vector2(0.99f, 0.98f)};

        /// <summary>
        /// Piece-space points: the four corners counterclockwise from top-left, then the center,
        /// then the points one unit out to the left, bottom, right and top.
        /// </summary>
        private static readonly Vector3[] xyz = {new Vector3(-0.5f, 0.5f, 0),
                                                 new Vector3(-0.5f, -0.5f, 0),
                                                 new Vector3(0.5f, -0.5f, 0),
                                                 new Vector3(0.5f, 0.5f, 0),
                                                 new Vector3(0, 0, 0),
                                                 new Vector3(-1, 0, 0),
                                                 new Vector3(0, -1, 0),
                                                 new Vector3(1, 0, 0),
                                                 new Vector3(0, 1, 0)};
        /// <summary>
        /// Texture offsets that match xyz index by index, in cell units with V flipped.
        /// </summary>
        private static readonly Vector2[] uvs = {new Vector2(-.5f, -.5f),
                                                 new Vector2(-.5f, .5f),
                                                 new Vector2(.5f, .5f),
                                                 new Vector2(.5f, -.5f),
                                                 new Vector2(0f, 0f),
                                                 new Vector2(-1f, 0f),
                                                 new Vector2(0f, 1f),
                                                 new Vector2(1f, 0f),
                                                 new Vector2(0f, -1f)};
        /// <summary>
        /// Scratch array shared by all pieces, overwritten before every outline vertex.
        /// </summary>
        private static readonly float[] outlineCoords = new float[4];
    }
}
