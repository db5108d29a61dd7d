using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace asteroids
{
    /// <summary>
    /// Turns a content Model into flat vertex and triangle-index arrays, with bone transforms baked
    /// in, for physics meshes.
    /// </summary>
    public static class ModelDataExtractor
    {
        /// <summary>
        /// Extracts a set of vertices and indices from the model and outputs them in a format
        /// supported by the BEPU physics library.
        /// </summary>
        /// <param name="collisionModel"></param>
        /// <param name="vertices"></param>
        /// <param name="indices"></param>
        public static void GetVerticesAndIndicesFromModel(Model collisionModel,
            out BEPUutilities.Vector3[] vertices, out int[] indices)
        {
            Vector3[] xnaVertices;
            // Shares the XNA extraction, then converts each vertex to BEPU's vector type one for
            // one.
            GetVerticesAndIndicesFromModel(collisionModel, out xnaVertices, out indices);
            vertices = new BEPUutilities.Vector3[xnaVertices.Length];
            for (int i = 0; i < xnaVertices.Length; i++)
            {
                vertices[i] = Util.xna2bepu(xnaVertices[i]);
            }
        }
        /// <summary>
        /// Extracts a set of vertices and indices from the model and outputs them in a format
        /// supported by the XNA rendering framework.
        /// </summary>
        /// <param name="collisionModel"></param>
        /// <param name="vertices"></param>
        /// <param name="indices"></param>
        public static void GetVerticesAndIndicesFromModel(Model collisionModel,
            out Vector3[] vertices, out int[] indices)
        {
            // Create lists of vertices and indices
            List<Vector3> verts = new List<Vector3>();
            List<int> inds = new List<int>();

            // Transforms meshes
            Matrix[] bTransforms = new Matrix[collisionModel.Bones.Count];
            // Absolute transforms are needed so nested meshes land in model space rather than in
            // their parent bone's space.
            collisionModel.CopyAbsoluteBoneTransformsTo(bTransforms);

            // add all meshes
            foreach (ModelMesh mesh in collisionModel.Meshes)
            {
                Matrix meshT;
                if (mesh.ParentBone == null)
                    meshT = Matrix.Identity;
                else
                    meshT = bTransforms[mesh.ParentBone.Index];

                // add ths mesh to the end of the lists
                AddMesh(mesh, meshT, verts, inds);
            }

            vertices = verts.ToArray();
            indices = inds.ToArray();
        }
        /// <summary>
        /// Adds the geometry of the speified model mesh to the lists.
        /// </summary>
        /// <param name="collisionModelMesh"></param>
        /// <param name="transform"></param>
        /// <param name="vertices"></param>
        /// <param name="indices"></param>
        public static void AddMesh(ModelMesh collisionModelMesh, Matrix transform,
            List<Vector3> vertices, IList<int> indices)
        {
            foreach (ModelMeshPart mmp in collisionModelMesh.MeshParts)
            {
                // Indices in each part are local to that part, so they are offset by the vertex
                // count collected before it.
                int firstV = vertices.Count;

                Vector3[] partVerticies = new Vector3[mmp.NumVertices];
                int vertexStride = mmp.VertexBuffer.VertexDeclaration.VertexStride;
                // Reads only the first 12 bytes of each vertex at the stride, which assumes
                // position is the first vertex element.
                mmp.VertexBuffer.GetData<Vector3>(
                    mmp.VertexOffset * vertexStride,
                    partVerticies, 0, mmp.NumVertices, vertexStride);

                // Transforms in place, writing back into the same array.
                Vector3.Transform(partVerticies, ref transform, partVerticies);

                vertices.AddRange(partVerticies);

                // If there are more than ushort.MaxValue + 1 vertices in the mesh,
                // the values won't fit in a single short.
                if (mmp.IndexBuffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
                {
                    int[] partIndices = new int[mmp.PrimitiveCount * 3];
                    mmp.IndexBuffer.GetData<int>(
                        mmp.StartIndex * 4,
                        partIndices, 0, mmp.PrimitiveCount * 3);

                    foreach (int i in partIndices)
                    {
                        indices.Add(firstV + i);
                    }
                }
                else
                {
                    ushort[] partIndices = new ushort[mmp.PrimitiveCount * 3];
                    mmp.IndexBuffer.GetData<ushort>(
                        mmp.StartIndex * 2,
                        partIndices, 0, mmp.PrimitiveCount * 3);

                    foreach (ushort i in partIndices)
                    {
                        indices.Add(firstV + i);
                    }
                }
            }
        }
    }
}
