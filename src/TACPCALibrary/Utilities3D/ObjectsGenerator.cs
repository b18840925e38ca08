/*
 * Builds 3D shapes for the chart as triangle meshes and adds each to the given viewport as a
 * ModelVisual3D. Each public method fills one MeshGeometry3D through the private builders and then
 * hands it to AddVisual, which freezes it, gives it a one-color material and appends it, so the
 * mesh must be complete before that call. MakeCoordinateGrid draws axes and optional grid lines
 * the same way and then reports the extents through OnCoordinateGridSizeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TACPCALibrary.BubbleChart;

namespace TACPCALibrary.Utilities3D
{
    /// <summary>
    /// Builds the chart's 3D objects and appends them to a viewport. Sizes are half extents, like a radius:
    /// a cube of size s spans center ± s, a cylinder or cone of height h spans center.Y ± h.
    /// </summary>
    public static class ObjectsGenerator
    {
        #region Constants

        /// <summary>
        /// The sphere mesh has (12 + 1) x (20 + 1) = 273 vertices and 12 x 20 x 2 = 480 triangles;
        /// each cylinder disk and side is cut into 25 segments.
        /// </summary>
        private const int SphereStacks = 12;
        private const int SphereSlices = 20;
        private const int CylinderSides = 25;
        /// <summary>
        /// Full widths of the bars AddBar draws for axes and grid lines, in world units.
        /// </summary>
        private const double AxisThickness = 0.04;
        private const double GridThickness = 0.01;
        private static readonly Color AxisColor = Colors.Black;
        private static readonly Color GridColor = Colors.Gray;

        #endregion

        #region Events

        public delegate void CoordinateGridSizeChangedHandler(Viewport3D viewport, double x, double y, double z);

        /// <summary>
        /// Raised at the end of every MakeCoordinateGrid call with the viewport and the three
        /// extents just drawn.
        /// </summary>
        public static event CoordinateGridSizeChangedHandler OnCoordinateGridSizeChanged;

        #endregion

        #region Shapes

        public static ModelVisual3D Sphere(Point3D center, double radius, Color color, double opacity, Viewport3D viewport,
            DependencyProperty dp = null, ModelVisualAttachment attachment = null)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            AddSphere(mesh, center, radius);
            return AddVisual(mesh, color, opacity, viewport, dp, attachment);
        }

        public static ModelVisual3D Cube(Point3D center, double size, Color color, double opacity, Viewport3D viewport,
            DependencyProperty dp = null, ModelVisualAttachment attachment = null)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            AddBox(mesh, center, new Vector3D(size, size, size));
            return AddVisual(mesh, color, opacity, viewport, dp, attachment);
        }

        public static ModelVisual3D Cylinder(Point3D center, double radius, double height, Color color, double opacity,
            Viewport3D viewport, DependencyProperty dp = null, ModelVisualAttachment attachment = null)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            // Profile bottom center, bottom rim, top rim, top center: AddLathe turns it into a
            // bottom disk, the side wall and a top disk, spanning center.Y - height to center.Y +
            // height.
            AddLathe(mesh, center, CylinderSides, new Point(0, -height), new Point(radius, -height),
                new Point(radius, height), new Point(0, height));
            return AddVisual(mesh, color, opacity, viewport, dp, attachment);
        }

        /// <summary>
        /// A cone with the given number of sides; 3 sides make a pyramid.
        /// </summary>
        public static ModelVisual3D Cone(Point3D center, double radius, double height, int sides, Color color, double opacity,
            Viewport3D viewport, DependencyProperty dp = null, ModelVisualAttachment attachment = null)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            // Profile bottom center, bottom rim, apex: a base disk and a sloping side closing at
            // center.Y + height.
            AddLathe(mesh, center, sides, new Point(0, -height), new Point(radius, -height), new Point(0, height));
            return AddVisual(mesh, color, opacity, viewport, dp, attachment);
        }

        /// <summary>
        /// Three thin bars through the center, each reaching size from it.
        /// </summary>
        public static ModelVisual3D Cross(Point3D center, double size, Color color, double opacity, Viewport3D viewport,
            DependencyProperty dp, ModelVisualAttachment attachment)
        {
            // Example: size 1.5 gives thickness 0.1, so each bar is 3 long and 0.2 thick, since
            // AddBox takes half extents.
            double thickness = size / 15;
            MeshGeometry3D mesh = new MeshGeometry3D();
            AddBox(mesh, center, new Vector3D(size, thickness, thickness));
            AddBox(mesh, center, new Vector3D(thickness, size, thickness));
            AddBox(mesh, center, new Vector3D(thickness, thickness, size));
            return AddVisual(mesh, color, opacity, viewport, dp, attachment);
        }

        #endregion

        #region Coordinate grid

        public static void MakeCoordinateGrid(double maxValue, Viewport3D viewport, bool drawGrids)
        {
            MakeCoordinateGrid(maxValue, maxValue, maxValue, viewport, drawGrids);
        }

        /// <summary>
        /// The three axes from the origin and, when drawGrids, unit grid lines on the back planes x=0, y=0 and z=0.
        /// </summary>
        public static void MakeCoordinateGrid(double maxX, double maxY, double maxZ, Viewport3D viewport, bool drawGrids)
        {
            MeshGeometry3D axes = new MeshGeometry3D();
            // Each axis is a bar of full width AxisThickness from the origin to its maximum.
            AddBar(axes, new Point3D(0, 0, 0), new Point3D(maxX, 0, 0), AxisThickness);
            AddBar(axes, new Point3D(0, 0, 0), new Point3D(0, maxY, 0), AxisThickness);
            AddBar(axes, new Point3D(0, 0, 0), new Point3D(0, 0, maxZ), AxisThickness);
            AddVisual(axes, AxisColor, 1, viewport, null, null);

            if (drawGrids)
            {
                MeshGeometry3D grid = new MeshGeometry3D();
                // Lines stand at the whole numbers from 1 up to the extent: maxX 3.5 gives lines
                // at 1, 2 and 3, and an extent below 1 gives none. All lines share one mesh and
                // one visual.
                for (int x = 1; x <= maxX; ++x)
                {
                    AddBar(grid, new Point3D(x, 0, 0), new Point3D(x, maxY, 0), GridThickness);
                    AddBar(grid, new Point3D(x, 0, 0), new Point3D(x, 0, maxZ), GridThickness);
                }
                for (int y = 1; y <= maxY; ++y)
                {
                    AddBar(grid, new Point3D(0, y, 0), new Point3D(maxX, y, 0), GridThickness);
                    AddBar(grid, new Point3D(0, y, 0), new Point3D(0, y, maxZ), GridThickness);
                }
                for (int z = 1; z <= maxZ; ++z)
                {
                    AddBar(grid, new Point3D(0, 0, z), new Point3D(maxX, 0, z), GridThickness);
                    AddBar(grid, new Point3D(0, 0, z), new Point3D(0, maxY, z), GridThickness);
                }
                AddVisual(grid, GridColor, 1, viewport, null, null);
            }

            if (OnCoordinateGridSizeChanged != null)
            {
                OnCoordinateGridSizeChanged(viewport, maxX, maxY, maxZ);
            }
        }

        #endregion

        #region Mesh builders

        private static ModelVisual3D AddVisual(MeshGeometry3D mesh, Color color, double opacity, Viewport3D viewport,
            DependencyProperty dp, ModelVisualAttachment attachment)
        {
            // Opacity is set on the brush, so the one material carries the transparency for front
            // and back faces.
            SolidColorBrush brush = new SolidColorBrush(color) { Opacity = opacity };
            DiffuseMaterial material = new DiffuseMaterial(brush);
            // Freezing makes the material and the mesh read-only, so nothing may be added to the
            // mesh after this; it also lets WPF use them from any thread.
            material.Freeze();
            mesh.Freeze();
            ModelVisual3D visual = new ModelVisual3D
            {
                Content = new GeometryModel3D(mesh, material) { BackMaterial = material }
            };
            // Both dp and attachment are needed; the attachment is then stored on the visual under
            // dp.
            if (dp != null && attachment != null)
            {
                visual.SetValue(dp, attachment);
            }
            viewport.Children.Add(visual);
            return visual;
        }

        // A flat triangle with its own vertices (WPF then computes its face normal).
        private static void AddTriangle(MeshGeometry3D mesh, Point3D a, Point3D b, Point3D c)
        {
            int index = mesh.Positions.Count;
            mesh.Positions.Add(a);
            mesh.Positions.Add(b);
            mesh.Positions.Add(c);
            mesh.TriangleIndices.Add(index);
            mesh.TriangleIndices.Add(index + 1);
            mesh.TriangleIndices.Add(index + 2);
        }

        // Faces of a box by corner index (bit 0: +x, bit 1: +y, bit 2: +z), counter-clockwise seen from outside.
        private static readonly int[] BoxFaces = { 1, 3, 7, 5, 0, 4, 6, 2, 2, 6, 7, 3, 0, 1, 5, 4, 4, 5, 7, 6, 0, 2, 3, 1 };

        // An axis-aligned box spanning center ± halfSize.
        private static void AddBox(MeshGeometry3D mesh, Point3D center, Vector3D halfSize)
        {
            Point3D[] corners = new Point3D[8];
            for (int i = 0; i < 8; ++i)
            {
                // Corner i takes the plus side of each axis whose bit is set: i = 5 (bits 0 and 2)
                // is (center.X + hx, center.Y - hy, center.Z + hz).
                corners[i] = new Point3D(
                    center.X + ((i & 1) != 0 ? halfSize.X : -halfSize.X),
                    center.Y + ((i & 2) != 0 ? halfSize.Y : -halfSize.Y),
                    center.Z + ((i & 4) != 0 ? halfSize.Z : -halfSize.Z));
            }
            // Each group of four entries is one face; it is split into two triangles that share
            // its first corner, giving 12 triangles and 36 vertices per box.
            for (int f = 0; f < BoxFaces.Length; f += 4)
            {
                AddTriangle(mesh, corners[BoxFaces[f]], corners[BoxFaces[f + 1]], corners[BoxFaces[f + 2]]);
                AddTriangle(mesh, corners[BoxFaces[f]], corners[BoxFaces[f + 2]], corners[BoxFaces[f + 3]]);
            }
        }

        // A thin axis-aligned box from one point to another.
        private static void AddBar(MeshGeometry3D mesh, Point3D from, Point3D to, double thickness)
        {
            // Example: from (0, 0, 0) to (3, 0, 0) with thickness 0.04 gives center (1.5, 0, 0)
            // and half sizes (1.5, 0.02, 0.02). The box covers the bounding box of the two points,
            // so only axis-aligned segments come out as thin bars.
            Vector3D half = (to - from) / 2;
            Point3D center = from + half;
            AddBox(mesh, center, new Vector3D(
                Math.Max(Math.Abs(half.X), thickness / 2),
                Math.Max(Math.Abs(half.Y), thickness / 2),
                Math.Max(Math.Abs(half.Z), thickness / 2)));
        }

        // Turns a profile of (radius, y offset) points, bottom to top, about the vertical axis through center.
        private static void AddLathe(MeshGeometry3D mesh, Point3D center, int sides, params Point[] profile)
        {
            for (int p = 0; p + 1 < profile.Length; ++p)
            {
                Point low = profile[p];
                Point high = profile[p + 1];
                for (int s = 0; s < sides; ++s)
                {
                    double angle0 = 2 * Math.PI * s / sides;
                    double angle1 = 2 * Math.PI * (s + 1) / sides;
                    Point3D a = LathePoint(center, low, angle0);
                    Point3D b = LathePoint(center, low, angle1);
                    Point3D c = LathePoint(center, high, angle1);
                    Point3D d = LathePoint(center, high, angle0);
                    // A profile point on the axis (radius 0) collapses two corners into one, so
                    // that quad becomes a single triangle; this is how the disks of cylinders and
                    // cones become fans.
                    if (low.X > 0)
                    {
                        AddTriangle(mesh, a, c, b);
                    }
                    if (high.X > 0)
                    {
                        AddTriangle(mesh, a, d, c);
                    }
                }
            }
        }

        private static Point3D LathePoint(Point3D center, Point profilePoint, double angle)
        {
            return new Point3D(
                center.X + profilePoint.X * Math.Cos(angle),
                center.Y + profilePoint.Y,
                center.Z + profilePoint.X * Math.Sin(angle));
        }

        // A smooth sphere: shared vertices with their normals.
        private static void AddSphere(MeshGeometry3D mesh, Point3D center, double radius)
        {
            // Offsets the indices so the sphere can be added to a mesh that already holds
            // vertices.
            int first = mesh.Positions.Count;
            // phi runs from the top pole (0) to the bottom (π), and theta once round; both loops
            // include their end, so the seam column is duplicated and the vertex grid stays
            // rectangular.
            for (int i = 0; i <= SphereStacks; ++i)
            {
                double phi = Math.PI * i / SphereStacks;
                for (int j = 0; j <= SphereSlices; ++j)
                {
                    double theta = 2 * Math.PI * j / SphereSlices;
                    // A unit vector, since sin²φ(cos²θ + sin²θ) + cos²φ = 1, so it serves both as
                    // the vertex's direction from the center and as its normal.
                    Vector3D normal = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Cos(phi), Math.Sin(phi) * Math.Sin(theta));
                    mesh.Positions.Add(center + radius * normal);
                    mesh.Normals.Add(normal);
                }
            }
            int row = SphereSlices + 1;
            for (int i = 0; i < SphereStacks; ++i)
            {
                for (int j = 0; j < SphereSlices; ++j)
                {
                    // v00 and v01 are neighbours along a stack, and v10 and v11 are the same
                    // slices one stack lower; each grid cell becomes two triangles.
                    int v00 = first + i * row + j;
                    int v01 = v00 + 1;
                    int v10 = v00 + row;
                    int v11 = v10 + 1;
                    mesh.TriangleIndices.Add(v00);
                    mesh.TriangleIndices.Add(v01);
                    mesh.TriangleIndices.Add(v10);
                    mesh.TriangleIndices.Add(v01);
                    mesh.TriangleIndices.Add(v11);
                    mesh.TriangleIndices.Add(v10);
                }
            }
        }

        #endregion
    }
}
