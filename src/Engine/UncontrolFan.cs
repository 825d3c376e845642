using System;
using WPPXNA.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WPPXNA.Engine
{
    public class UncontrolFan
    {
        //"uncontrolled" not a protected location fan
        //this is the "magic 360deg blob" that covers the screen
        //used to clear and invert  controlled regions when dramatically redistributing power at the session beginning
        //  or after a huge battle in which many locations changed hands

        //the magic 360-deg blob scummily "caches" its points, this is inefficient for aggregate locs as this class
        //is called each game loop

        #region local fan
        protected GameNode _gameNode;

        protected VertexPositionNormalTexture[] vertexList;
        protected FloatPoint[] mapPointList;
        public short[] TriangleIndices;

        /// <summary>
        /// Eighteen 20° slices make a full circle, using 19 vertices (the centre plus 18 on the
        /// rim).
        /// </summary>
        private int iNumTriangles = 18;

        #endregion

        #region constructor
        public UncontrolFan(GameNode gn)
        {
            _gameNode = gn;
        }
        #endregion

        public void MapPointsToVertexPos(StencilOverlay controlOverlay)
        {
            if (controlOverlay == null)
                return;
            for (int j = 0; j < iNumTriangles+1; j++)
            {
                vertexList[j] = controlOverlay.VertexPositionFromMapPoint(mapPointList[j], true);
            }
        }

        public void MakeFanForLocation(Point ptCenter, float radius)
        {
            float x = ptCenter.X;
            float y = ptCenter.Y;
            float angleDelta;

            if (iNumTriangles > 0)
                angleDelta = (2 * (float)Math.PI) / iNumTriangles;
            else
                angleDelta = 0;

            mapPointList = new FloatPoint[iNumTriangles + 1];
            vertexList = new VertexPositionNormalTexture[iNumTriangles + 1];
            // The fan as a triangle list: (centre, rim i, rim i+1) per slice, and the last slice
            // closes on rim point 1. These values are fixed for 18 triangles.
            TriangleIndices = new short[]{0,1,2,0,2,3,0,3,4,0,4,5,0,5,6,0,6,7,0,7,8,0,8,9,0,9,10,0,10,11,0,11,12,0,12,13,0,13,14,0,14,15,0,15,16,0,16,17,0,17,18,0,18,1};



            mapPointList[0].X = x;
            mapPointList[0].Y = y;
            float angle = 0;
            for (int i = 1; i < iNumTriangles+1; i++)
            {
                // Angle 0 points up, since y shrinks by radius·cos. With y growing downward, the
                // points run clockwise on screen. The last rim point sits at 340°.
                x = ptCenter.X + radius * (float)Math.Sin(angle);
                y = ptCenter.Y - radius * (float)Math.Cos(angle);
                mapPointList[i].X = x;
                mapPointList[i].Y = y;
                angle += angleDelta;
            }
        }
        public void WriteFanToStencilBuffer(GraphicsDevice device)
        {
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexList, 0, iNumTriangles + 1, TriangleIndices, 0, iNumTriangles);
        }

    }

}
