using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TarDistillation;

// A minimal Wavefront .obj reader: positions, texture coordinates, normals, and faces
// with any number of corners, fanned into triangles.
internal static class ObjMesh
{
    // Faces meeting at a sharper angle than this keep separate normals when the
    // normals are computed rather than read from the file.
    private const float SmoothingAngle = 60f;

    private static readonly char[] Whitespace = { ' ', '\t' };

    public static Mesh Load(string path, string name)
    {
        var positions = new List<Vector3>();
        var uvs = new List<Vector2>();
        var normals = new List<Vector3>();
        var corners = new List<Corner>();

        foreach (string raw in File.ReadLines(path))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == '#')
            {
                continue;
            }

            // Tabs and repeated spaces are split away, so fields[0] is always the keyword of a
            // non-empty line.
            string[] fields = line.Split(Whitespace, StringSplitOptions.RemoveEmptyEntries);
            // Any other keyword, such as o, g, s or usemtl, is skipped.
            switch (fields[0])
            {
                case "v":
                    // Converted to Unity's left-handed coordinates by flipping z.
                    positions.Add(new Vector3(Num(fields, 1), Num(fields, 2), -Num(fields, 3)));
                    break;

                case "vt":
                    uvs.Add(new Vector2(Num(fields, 1), Num(fields, 2)));
                    break;

                case "vn":
                    normals.Add(new Vector3(Num(fields, 1), Num(fields, 2), -Num(fields, 3)));
                    break;

                case "f":
                    // The current list lengths are passed so negative indices resolve against what
                    // has been read so far, as the format requires.
                    AddFace(fields, positions.Count, uvs.Count, normals.Count, corners);
                    break;
            }
        }

        if (corners.Count == 0)
        {
            throw new InvalidDataException(Path.GetFileName(path) + " holds no faces");
        }

        return Build(name, corners, positions, uvs, normals);
    }

    // Everything after the first corner fans out from it, which triangulates convex faces.
    // Flipping z mirrors each face, so its triangles are wound the other way round.
    private static void AddFace(string[] fields, int vCount, int vtCount, int vnCount, List<Corner> corners)
    {
        // A face of n corners gives n-2 triangles; fewer than three corners add nothing.
        for (int i = 2; i < fields.Length - 1; i++)
        {
            corners.Add(Corner.Parse(fields[1], vCount, vtCount, vnCount));
            corners.Add(Corner.Parse(fields[i + 1], vCount, vtCount, vnCount));
            corners.Add(Corner.Parse(fields[i], vCount, vtCount, vnCount));
        }
    }

    private static Mesh Build(string name, List<Corner> corners,
        List<Vector3> positions, List<Vector2> uvs, List<Vector3> normals)
    {
        // The mesh is centred on its bounding box.
        var bounds = new Bounds(positions[corners[0].Position], Vector3.zero);
        foreach (Corner corner in corners)
        {
            bounds.Encapsulate(positions[corner.Position]);
        }
        Vector3 centre = bounds.center;

        // Only whole triangles are used.
        int total = corners.Count - corners.Count % 3;
        var vertices = new Vector3[total];
        var coords = new Vector2[total];
        var triangles = new int[total];
        for (int i = 0; i < total; i++)
        {
            Corner corner = corners[i];
            vertices[i] = positions[corner.Position] - centre;
            // A missing or out of range texture index falls back to (0,0) instead of throwing.
            coords[i] = corner.Uv >= 0 && corner.Uv < uvs.Count ? uvs[corner.Uv] : Vector2.zero;
            // No vertex is shared, so each triangle keeps its own UVs and normals; 3 corners per
            // triangle.
            triangles[i] = i;
        }

        var mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = vertices;
        mesh.uv = coords;
        mesh.triangles = triangles;
        mesh.normals = Normals(corners, vertices, normals);
        mesh.RecalculateBounds();
        mesh.RecalculateTangents();
        return mesh;
    }

    // The file's normals where it has any. Otherwise each corner averages the normals of
    // the faces sharing its position, as long as they are within SmoothingAngle of its own face.
    private static Vector3[] Normals(List<Corner> corners, Vector3[] vertices, List<Vector3> fileNormals)
    {
        int count = vertices.Length;
        var result = new Vector3[count];

        if (fileNormals.Count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                int n = corners[i].Normal;
                // A missing or bad normal index points the corner straight up.
                result[i] = n >= 0 && n < fileNormals.Count ? fileNormals[n].normalized : Vector3.up;
            }
            return result;
        }

        var faces = new Vector3[count / 3];
        for (int i = 0; i < faces.Length; i++)
        {
            Vector3 a = vertices[i * 3];
            Vector3 b = vertices[i * 3 + 1];
            Vector3 c = vertices[i * 3 + 2];
            faces[i] = Vector3.Cross(b - a, c - a).normalized;
        }

        var facesAt = new Dictionary<int, List<int>>();
        for (int i = 0; i < count; i++)
        {
            if (!facesAt.TryGetValue(corners[i].Position, out List<int> faceList))
            {
                faceList = new List<int>();
                facesAt[corners[i].Position] = faceList;
            }
            faceList.Add(i / 3);
        }

        // Cosine of 60 degrees is 0.5, so a neighbour face counts when the dot product of the unit
        // normals is at least 0.5.
        float minCosine = Mathf.Cos(SmoothingAngle * Mathf.Deg2Rad);
        for (int i = 0; i < count; i++)
        {
            Vector3 own = faces[i / 3];
            Vector3 smooth = Vector3.zero;
            foreach (int face in facesAt[corners[i].Position])
            {
                if (Vector3.Dot(own, faces[face]) >= minCosine)
                {
                    smooth += faces[face];
                }
            }
            // A degenerate face has a zero normal and matches nothing, so it keeps its zero
            // normal.
            result[i] = smooth == Vector3.zero ? own : smooth.normalized;
        }

        return result;
    }

    private static float Num(string[] fields, int index) =>
        index < fields.Length ? float.Parse(fields[index], NumberStyles.Float, CultureInfo.InvariantCulture) : 0f;

    private struct Corner
    {
        public int Position;
        public int Uv;
        public int Normal;

        public static Corner Parse(string token, int vCount, int vtCount, int vnCount)
        {
            string[] parts = token.Split('/');
            return new Corner
            {
                Position = Index(parts, 0, vCount),
                Uv = Index(parts, 1, vtCount),
                Normal = Index(parts, 2, vnCount),
            };
        }

        // OBJ counts from 1, and may count back from the end of the list it indexes.
        private static int Index(string[] parts, int slot, int count)
        {
            if (slot >= parts.Length || parts[slot].Length == 0)
            {
                return -1;
            }
            int value = int.Parse(parts[slot], CultureInfo.InvariantCulture);
            // Worked example: with 8 vertices read, 3 becomes index 2 and -1 becomes 7, the last
            // one; an empty slot as in 3//5 gives -1.
            return value >= 0 ? value - 1 : count + value;
        }
    }
}
