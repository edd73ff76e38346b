/*
 * Holds a polygon as an ordered list of vertices and a list of edge vectors between consecutive
 * vertices, with the last vertex joined back to the first. Only BuildEdges recomputes the edges,
 * so it must be called after the points are added. Offset moves the vertices but leaves the edges
 * valid, because a translation does not change them. Center is the plain average of the vertices,
 * not the area centroid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace WelveRex
{
    public class THPolygon
    {
        List<Vector2> points = new List<Vector2>();
        List<Vector2> edges = new List<Vector2>();

        public THPolygon()
        {
        }
        internal void AddPoint(Vector2 point)
        {
            points.Add(point);
        }
        internal void BuildEdges()
        {
            edges.Clear();

            // Calculate the edges for each point.
            Vector2 A, B;
            for (int i = 0; i < points.Count; i++)
            {
                A = points[i];

                // The last vertex wraps to the first to close the shape; with a single point this
                // yields one zero edge.
                if (i + 1 >= points.Count)
                {
                    B = points[0];
                }
                else
                {
                    B = points[i + 1];
                }

                edges.Add(B - A);
            }
        }
        /// <summary>
        /// Both properties return the live lists, so changes made through them affect the polygon
        /// directly.
        /// </summary>
        public List<Vector2> Edges
        {
            get { return edges; }
        }
        public List<Vector2> Points
        {
            get { return points; }
        }
        public Vector2 Center
        {
            get 
            {
                float totalX = 0;
                float totalY = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    totalX += points[i].X;
                    totalY += points[i].Y;
                }
                // With no points this divides zero by zero and returns NaN components.
                return new Vector2(totalX / points.Count, totalY / points.Count);
            }
        }
        internal void Offset(Vector2 v)
        {
            Offset(v.X, v.Y);
        }
        internal void Offset(float x, float y)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 p = points[i];
                // Vector2 is a struct, so the shifted value has to be written back into the list.
                points[i] = new Vector2(p.X + x, p.Y + y);
            }
        }
        public override string ToString()
        {
            string result = "";
            for (int i = 0; i < points.Count; i++)
            {
                if (result != "")
                {
                    result += " ";
                }
                result += "{" + points[i].ToString() + "}";
            }
            return result;
        }
    }
}
