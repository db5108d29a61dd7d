/*
 * Draws a textured cube of half-size 100 as the sky, one texture per face. LoadContent loads six
 * textures named from the skybox name with suffixes 1 to 6. It expands the eight corners into 36
 * vertices, two triangles per face, in the order front, left, back, right, top, bottom. Draw keeps
 * only the rotation of the camera view, so the cube stays centred on the camera. Depth is read but
 * not written, so other geometry can draw over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace asteroids.game
{
    public class Skybox : Entity
    {
        private BasicEffect effect;
        private VertexPositionTexture[] verts;

        private Texture2D[] textures = new Texture2D[6];

        private string name;

        public Skybox(AsteroidsGame game, string skyboxName) : base(game)
        {
            name = skyboxName;
        }

        public override void LoadContent()
        {
            effect = new BasicEffect(Game.GraphicsDevice);

            effect.World = Matrix.Identity;


            for (int i = 0; i < 6; i++)
                textures[i] = Game.Content.Load<Texture2D>("sky/" + name + "/" + name + "_" + (i + 1));

            Vector3[] points =
            {
                new Vector3(-1.0f, 1.0f , -1.0f),
                new Vector3(1.0f , 1.0f , -1.0f),
                new Vector3(1.0f, -1.0f, -1.0f),
                new Vector3(-1.0f, -1.0f, -1.0f),
                new Vector3(1.0f , 1.0f , 1.0f),
                new Vector3(-1.0f, 1.0f , 1.0f),
                new Vector3(-1.0f, -1.0f, 1.0f),
                new Vector3(1.0f, -1.0f, 1.0f),
            };

            int[] indices =
            {
                // front face
                    0, 2, 3, 0, 1, 2,
                // left face
                    5, 3, 6, 5, 0, 3,
                // back face
                    4, 6, 7, 4, 5, 6,
                // right face
                    1, 7, 2, 1, 4, 7,
                // top face
                    5, 1, 0, 5, 4, 1,
                // bottom face
                    3, 7, 6, 3, 2, 7
            };

            float scale = 100;

            int primitiveCount = indices.Length / 3;
            // 36 indices give 12 triangles and 36 vertices, six per face, with face i starting at
            // vertex i × 6.
            verts = new VertexPositionTexture[primitiveCount * 3];

            for (int i = 0; i < primitiveCount; i++)
            {
                for (int j = 0; j < 3; j++)
                    verts[i * 3 + j].Position = points[indices[i * 3 + j]] * scale;

                // The first triangle of each face gets UVs (0,0),(1,1),(0,1) and the second gets
                // (0,0),(1,0),(1,1). On the front face, corners 0, 1, 2 and 3 thus map to (0,0),
                // (1,0), (1,1) and (0,1), covering the whole texture.
                if (i % 2 == 0)
                {
                    verts[i * 3 + 0].TextureCoordinate = new Vector2(0, 0);
                    verts[i * 3 + 1].TextureCoordinate = new Vector2(1, 1);
                    verts[i * 3 + 2].TextureCoordinate = new Vector2(0, 1);
                }
                else
                {
                    verts[i * 3 + 0].TextureCoordinate = new Vector2(0, 0);
                    verts[i * 3 + 1].TextureCoordinate = new Vector2(1, 0);
                    verts[i * 3 + 2].TextureCoordinate = new Vector2(1, 1);
                }
            }
        }

        public override void Draw(GameTime time)
        {
            effect.TextureEnabled = true;
            effect.Projection = Game.Camera.Projection;
            // Rebuilding the view from its quaternion drops the camera's translation, so moving
            // never brings the ship near the cube's walls.
            effect.View = Matrix.CreateFromQuaternion(Quaternion.CreateFromRotationMatrix(Game.Camera.View));
            
            effect.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            
            for (int i = 0; i < 6; i++)
            {
                effect.Texture = textures[i];

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    Game.GraphicsDevice.DrawUserPrimitives(
                         PrimitiveType.TriangleList,
                         verts,
                         i * 6 ,
                         2
                     );
                }
            }
            
            // Restores normal depth writes for everything drawn after the sky.
            effect.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
