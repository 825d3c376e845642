/*
 * Builds a triangle fan around an origin point in map coordinates and draws it as filled
 * triangles, as points or as lines. AddOrigin resets the point list and puts the centre in slot 0.
 * AddPoint and VPTFromRCL then append rim points, the latter either as a straight end point or as
 * a sine-eased arc between two radial controls, and each point widens the game node's control
 * rectangle. MakeIndices builds index arrays from the point count, and MapPointsToVertexPos turns
 * map points into vertices through a StencilOverlay. Both must have run before WriteToBuffer
 * draws.
 */
using System;
using WPPXNA.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WPPXNA.Engine
{
    public class ControlFan
    {
        protected GameNode _gameNode;
        public int iFirstVertex, iNumVertecies, iNumTriangles, iFirstIndex;
        /// <summary>
        /// Next free slot in mapPointList, so also the number of points added, origin included;
        /// every adding method writes there and then increments it, with no check against the array
        /// size.
        /// </summary>
        public short _plIdx;

        public Location _controlLoc;

        protected bool _drawPoints = false;
        protected bool _drawLines = false;

        #region indices and vertices
        protected FloatPoint[] mapPointList;
        protected VertexPositionNormalTexture[] vertexList;
        public short[] TriangleIndices;
        protected short[] FanListIndices;
        protected short[] LineList;
        #endregion

        public bool _UseStrightLines = false;
        protected float _xOrig, _yOrig;

        #region constructor
        /// <summary>
        /// iMaxNumPoints sizes both the point and vertex arrays; adding more points than this
        /// throws IndexOutOfRangeException.
        /// </summary>
        public ControlFan( GameNode gn, short iMaxNumPoints)
        {
            _gameNode = gn;
            mapPointList = new FloatPoint[iMaxNumPoints];
            vertexList = new VertexPositionNormalTexture[iMaxNumPoints];

            _drawPoints = false;
            _drawLines = false;
        }
        #endregion

        #region drawing (local)
        public bool DrawPoints
        {
            get { return _drawPoints; }
            // Setting either mode to true clears the other, so at most one is on; setting false
            // leaves the other unchanged.
            set { _drawPoints = value; if (_drawPoints) _drawLines = false; }
        }

        public bool DrawLines
        {
            get { return _drawLines; }
            set { _drawLines = value; if (_drawLines) _drawPoints = false; }
        }

        //draw the control points
        public void WritePointsToStencilBuffer(GraphicsDevice device)
        {
            // TriangleIndices is the sequence 0..n-1, so each vertex is drawn once as a point.
            device.DrawUserIndexedPrimitives(PrimitiveType.PointList, vertexList, 0, iNumVertecies, TriangleIndices, 0, iNumVertecies);
        }

        public void WriteLinesToStencilBuffer(GraphicsDevice device)
        {
            // Spokes from the centre to every other vertex plus edges between neighbouring rim
            // vertices; for 5 vertices and 3 triangles that gives 4 + 3 = 7 lines: 0-1, 0-2, 0-3,
            // 0-4, 1-2, 2-3, 3-4.
            int iNumLines = (iNumVertecies - 1) + iNumTriangles;
            LineList = new short[2 * iNumLines];
            short idx = 0;
            for (idx = 0; idx < (iNumVertecies - 1); idx++)
            {
                LineList[(2 * idx)] = 0;
                LineList[(2 * idx) + 1] = (short)(idx + 1);
            }

            for (short j = 0; j < iNumTriangles; j++)
            {
                // After the first loop idx equals iNumVertecies - 1, so the rim edges are stored
                // right after the spokes.
                LineList[(2 * (idx + j))] = (short)(j + 1);
                LineList[(2 * (idx + j)) + 1] = (short)(j + 2);
            }

            device.DrawUserIndexedPrimitives(PrimitiveType.LineList, vertexList, 0, iNumVertecies, LineList, 0, iNumLines);
        }

        //draw the control fan
        public void WriteFanToStencilBuffer(GraphicsDevice device)
        {
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexList, 0, iNumVertecies, FanListIndices, 0, iNumTriangles);
        }


        public void WriteToBuffer(GraphicsDevice device)
        {
            if (TriangleIndices == null)
                return;


            // A fan with no location is drawn; one whose location side is anything other than
            // sides.Japan draws nothing.
            if (_controlLoc == null || _controlLoc.side == sides.Japan)
            {
                if (_drawPoints)
                {
                    WritePointsToStencilBuffer(device);
                    return;

                }
                else if (_drawLines)
                {
                    WriteLinesToStencilBuffer(device);
                    return;
                }
                WriteFanToStencilBuffer(device);
            }


        }

        #endregion

        #region local fan
        public void MakeIndices()
        {
            // With fewer than three points there is no triangle, and the index arrays and counts
            // keep their earlier values; otherwise iNumVertecies equals _plIdx, e.g. origin plus 4
            // rim points gives 3 triangles.
            if (_plIdx > 2)
            {
                iNumTriangles = _plIdx - 2;
                iNumVertecies = iNumTriangles + 2;

                TriangleIndices = new short[iNumVertecies];

                for (short j = 0; j < iNumVertecies; j++)
                {
                    TriangleIndices[j] = j;
                }

                // MonoGame has no fans: the same fan as a list, triangle j = (0, j+1, j+2).
                FanListIndices = new short[3 * iNumTriangles];
                for (short j = 0; j < iNumTriangles; j++)
                {
                    // Slot 3*j is never written and keeps the array default 0, which is the centre
                    // vertex.
                    FanListIndices[3 * j + 1] = (short)(j + 1);
                    FanListIndices[3 * j + 2] = (short)(j + 2);
                }
            }
        }

        public void MapPointsToVertexPos(StencilOverlay controlOverlay)
        {
            if (controlOverlay == null)
                return;
            // Only the first _plIdx points are converted; later vertex slots keep whatever they
            // held before.
            for (int j = 0; j < _plIdx; j++)
            {
                vertexList[j] = controlOverlay.VertexPositionFromMapPoint(mapPointList[j]);
            }
        }

        protected float Spline0(float angle1, float angle2, float dist1, float delatD)
        {
            float x, y;
            // With only the origin present, the start point at angle1 and distance dist1 is added
            // first, so the straight segment gets both ends.
            if (_plIdx <= 1)
            {
                x = _xOrig + (float)Math.Cos(angle1) * dist1;
                y = _yOrig + (float)Math.Sin(angle1) * dist1;
                mapPointList[_plIdx].X = x;
                mapPointList[_plIdx].Y = y;
                _gameNode.UpdateControlRect(new Point((int)x, (int)y));
                ++_plIdx;
            }
            // The end point sits 0.005 radians short of angle2, at distance dist1 + delatD.
            x = _xOrig + (float)Math.Cos(angle2 - .005f) * (dist1 + delatD);
            y = _yOrig + (float)Math.Sin(angle2 - .005f) * (dist1 + delatD);

            mapPointList[_plIdx].X = x;
            mapPointList[_plIdx].Y = y;
            _gameNode.UpdateControlRect(new Point((int)x, (int)y));
            ++_plIdx;
            return angle2;
        }

        protected float Spline1(float angle1, float angle2, float dist1, float delatD)
        {
            // A positive start with a negative end is treated as crossing the ±π wrap, so adding
            // 2π makes the sweep run forward; in any other case where angle2 <= angle1 no points
            // are added.
            if (angle1 > 0 && angle2 < 0)
            {
                angle2 += 6.2831854f;	// may have to go beyond 360deg
            }

            float deltaA = angle2 - angle1;
            float dist = 0, angle;

            // Steps of 0.035 radians, with distance eased by a sine from dist1 toward dist1 +
            // delatD; e.g. angle1 = 0, angle2 = 0.07 gives points at 0 (dist1) and 0.035 (dist1 +
            // 0.707·delatD).
            for (angle = angle1; (angle < angle2) && (deltaA != 0); angle += 0.035f)
            {
                float deltaAngle = angle - angle1;
                dist = (float)(dist1 + delatD * Math.Sin(Math.PI / 2.0f * (deltaAngle / deltaA)));

                float x = _xOrig + (float)Math.Cos(angle) * dist;
                float y = _yOrig + (float)Math.Sin(angle) * dist;
                mapPointList[_plIdx].X = x;
                mapPointList[_plIdx].Y = y;
                _gameNode.UpdateControlRect(new Point((int)x, (int)y));
                ++_plIdx;

            }
            // Returns the first angle reached at or past angle2, or angle1 when no step ran.
            return angle;
        }

        public float VPTFromRCL(ref GameNode.RadialControl rcl1, ref GameNode.RadialControl rcl2)
        {
            float angle2 = rcl2._angleFromOrigin;
            float angle1 = rcl1._angleFromOrigin;
            float delatD = rcl2._controlDistance - rcl1._controlDistance;
            float endAngle;
            // The global straight-line flag or the first control's own flag picks the single
            // straight point; otherwise the eased arc is used.
            if (_UseStrightLines || rcl1._bStraightLine)
            {
                endAngle = Spline0(angle1, angle2, rcl1._controlDistance, delatD);
            }
            else
            {
                endAngle = Spline1(angle1, angle2, rcl1._controlDistance, delatD);
            }
            return endAngle;
        }

        public void AddOrigin(float xPos, float yPos)
        {
            _xOrig = xPos;
            _yOrig = yPos;
            mapPointList[0].X = _xOrig;
            mapPointList[0].Y = _yOrig;
            _gameNode.UpdateControlRect(new Point((int)_xOrig, (int)_yOrig));
            // Restarting at 1 makes the next point the first rim point; the counts stay zero until
            // MakeIndices recomputes them.
            _plIdx = 1;
            iNumTriangles = 0;
            iNumVertecies = 0;
        }

        public void AddPoint(float xPos, float yPos)
        {
            mapPointList[_plIdx].X = xPos;
            mapPointList[_plIdx].Y = yPos;
            _gameNode.UpdateControlRect(new Point((int)xPos, (int)yPos));
            _plIdx++;
        }
        #endregion
    }

}
