using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WC3d
{
    // Custom vertex structure with a VertexElement declaration
    // and Size value.

    // Vertex with position and normal information    
    public struct VertexPositionNormal
    {
        // Note that the fields are declared in the same order as the
        // corresponding VertexElement definitions for each field.
        public Vector3 Position;
        public Vector3 Normal;
                
        // Constructor
        public VertexPositionNormal(Vector3 position, Vector3 normal)
        {
            this.Position = position;
            this.Normal = normal;
        }

        // Size of the vertex structure in bytes.
        public const int SizeInBytes = 24;

        // The VertexElements encapsulate the layout of vertex data.
        public static readonly VertexElement[] VertexElements =
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3,
                    VertexElementMethod.Default,
                    VertexElementUsage.Position, 0),

                new VertexElement(0, 12, VertexElementFormat.Vector3,
                    VertexElementMethod.Default,
                    VertexElementUsage.Normal, 0)
            };
    }
}
