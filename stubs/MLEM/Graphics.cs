// Stand-in for MLEM, which the NuGet registry here does not serve:
// the blank texture, the font wrapper, texture regions and nine-patches that src/ calls.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Extensions {
    public static class SpriteBatchExtensions {
        private static readonly ConditionalWeakTable<GraphicsDevice, Texture2D> BlankTextures = new();

        // One 1x1 white texture for each graphics device, made once and reused.
        public static Texture2D GetBlankTexture(this SpriteBatch batch) => BlankTextures.GetValue(batch.GraphicsDevice, device => {
            var texture = new Texture2D(device, 1, 1);
            texture.SetData(new[] {Color.White});
            return texture;
        });
    }
}

namespace MLEM.Font {
    public class GenericSpriteFont {
        private readonly SpriteFont _font;

        public GenericSpriteFont(SpriteFont font) {
            _font = font;
        }

        public Vector2 MeasureString(string text) => _font.MeasureString(text);

        public void DrawString(SpriteBatch batch, string text, Vector2 position) => batch.DrawString(_font, text, position, Color.White);
    }
}

namespace MLEM.Textures {
    public class TextureRegion {
        public readonly Texture2D Texture;
        public readonly Rectangle Area;

        public TextureRegion(Texture2D texture, int x, int y, int width, int height) {
            Texture = texture;
            Area = new Rectangle(x, y, width, height);
        }

        public void Draw(SpriteBatch batch, Rectangle destination) => batch.Draw(Texture, destination, Area, Color.White);
    }

    public class NinePatch {
        private readonly TextureRegion _region;
        private readonly int _padding;

        public NinePatch(TextureRegion region, int padding) {
            _region = region;
            _padding = padding;
        }

        // The corners keep their size; the edges and the middle stretch to fill the destination.
        public void Draw(SpriteBatch batch, Rectangle destination) {
            var sources = Slice(_region.Area);
            var targets = Slice(destination);
            for (var i = 0; i < 9; i++)
                batch.Draw(_region.Texture, targets[i], sources[i], Color.White);
        }

        private Rectangle[] Slice(Rectangle area) {
            int[] xs = {area.Left, area.Left + _padding, area.Right - _padding, area.Right};
            int[] ys = {area.Top, area.Top + _padding, area.Bottom - _padding, area.Bottom};
            var parts = new Rectangle[9];
            for (var i = 0; i < 9; i++)
                parts[i] = new Rectangle(xs[i % 3], ys[i / 3], xs[i % 3 + 1] - xs[i % 3], ys[i / 3 + 1] - ys[i / 3]);
            return parts;
        }
    }
}
