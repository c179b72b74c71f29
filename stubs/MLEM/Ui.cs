// Stand-in for MLEM.Ui, which the NuGet registry here does not serve: panels, paragraphs, a checkbox and buttons,
// laid out from their anchors and sizes, drawn with the style's textures and font, clicked with the mouse's left button.
using System;
using System.Collections.Generic;
using MLEM.Font;
using MLEM.Textures;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MLEM.Ui {
    public enum Anchor {
        AutoLeft,
        AutoCenter,
        TopCenter,
        BottomLeft
    }

    public class UiSystem {
        private readonly Game _game;
        private readonly UntexturedStyle _style;
        private readonly Dictionary<string, Element> _roots = new();
        private MouseState _lastMouse;

        public UiSystem(Game game, UntexturedStyle style) {
            _game = game;
            _style = style;
        }

        public void Add(string name, Element root) => _roots.Add(name, root);

        // Each root is laid out alone in the game's viewport; a left click goes to the elements under the mouse.
        public void Update(GameTime gameTime) {
            foreach (var root in _roots.Values)
                root.Arrange(_game.GraphicsDevice.Viewport.Bounds, null, _style);
            var mouse = Mouse.GetState();
            // Only a press of the mouse's left button is handled here, unlike MLEM's UiSystem,
            // which also takes keyboard, gamepad and touch input.
            if (mouse.LeftButton == ButtonState.Pressed && _lastMouse.LeftButton == ButtonState.Released)
                foreach (var root in _roots.Values)
                    root.Click(mouse.Position);
            _lastMouse = mouse;
        }

        // Draws the roots as the last Update laid them out.
        public void Draw(GameTime gameTime, SpriteBatch batch) {
            batch.Begin();
            foreach (var root in _roots.Values)
                root.Draw(batch, _style);
            batch.End();
        }
    }
}

namespace MLEM.Ui.Style {
    // A texture left null draws nothing.
    public class UntexturedStyle {
        public NinePatch PanelTexture, ButtonTexture, CheckboxTexture;
        public TextureRegion CheckboxCheckmark;
        public GenericSpriteFont Font;

        /// <summary>
        /// The batch is ignored and every texture and the font stay null, unlike MLEM's
        /// UntexturedStyle, which makes plain textures from the batch.
        /// </summary>
        public UntexturedStyle(SpriteBatch batch) { }
    }
}

namespace MLEM.Ui.Elements {
    public class Element {
        public Vector2 PositionOffset;
        internal Rectangle Area;
        protected readonly List<Element> Children = new();
        private readonly Anchor _anchor;
        private readonly Vector2 _size;

        protected Element(Anchor anchor, Vector2 size) {
            _anchor = anchor;
            _size = size;
        }

        public T AddChild<T>(T element) where T : Element {
            Children.Add(element);
            return element;
        }

        // A size of 1 or less is that share of the parent's, more is pixels. Auto anchors stack below the previous sibling.
        internal virtual void Arrange(Rectangle parent, Element previous, UntexturedStyle style) {
            var width = (int) (_size.X <= 1 ? _size.X * parent.Width : _size.X);
            var height = Height(parent.Height, style);
            var top = previous != null && _anchor is Anchor.AutoLeft or Anchor.AutoCenter ? previous.Area.Bottom : parent.Top;
            var position = _anchor switch {
                Anchor.AutoCenter or Anchor.TopCenter => new Point(parent.Center.X - width / 2, top),
                Anchor.BottomLeft => new Point(parent.Left, parent.Bottom - height),
                _ => new Point(parent.Left, top)
            };
            Area = new Rectangle(position + PositionOffset.ToPoint(), new Point(width, height));
            Element last = null;
            foreach (var child in Children) {
                child.Arrange(Area, last, style);
                last = child;
            }
        }

        protected virtual int Height(int parentHeight, UntexturedStyle style) => (int) (_size.Y <= 1 ? _size.Y * parentHeight : _size.Y);

        internal virtual void Draw(SpriteBatch batch, UntexturedStyle style) {
            foreach (var child in Children)
                child.Draw(batch, style);
        }

        /// <summary>
        /// The click goes to every element under the position, parents and children alike, unlike
        /// MLEM, which gives it only to the element under the mouse.
        /// </summary>
        internal void Click(Point position) {
            if (Area.Contains(position))
                OnClick();
            foreach (var child in Children)
                child.Click(position);
        }

        protected virtual void OnClick() { }
    }

    public class Panel : Element {
        private readonly bool _heightFromChildren;
        private int _childrenHeight;

        public Panel(Anchor anchor, Vector2 size, Vector2 positionOffset, bool setHeightBasedOnChildren = false) : base(anchor, size) {
            PositionOffset = positionOffset;
            _heightFromChildren = setHeightBasedOnChildren;
        }

        // A panel as tall as its children is laid out again once their height is known.
        internal override void Arrange(Rectangle parent, Element previous, UntexturedStyle style) {
            base.Arrange(parent, previous, style);
            if (!_heightFromChildren)
                return;
            var bottom = Area.Top;
            foreach (var child in Children)
                bottom = Math.Max(bottom, child.Area.Bottom);
            if (bottom - Area.Top == _childrenHeight)
                return;
            _childrenHeight = bottom - Area.Top;
            base.Arrange(parent, previous, style);
        }

        protected override int Height(int parentHeight, UntexturedStyle style) => _heightFromChildren ? _childrenHeight : base.Height(parentHeight, style);

        internal override void Draw(SpriteBatch batch, UntexturedStyle style) {
            style.PanelTexture?.Draw(batch, Area);
            base.Draw(batch, style);
        }
    }

    public class Paragraph : Element {
        public string Text;

        public Paragraph(Anchor anchor, float width, string text) : base(anchor, new Vector2(width, 0)) {
            Text = text;
        }

        /// <summary>
        /// The paragraph is one line as tall as its text and is never wrapped to its width, unlike
        /// MLEM's Paragraph, which wraps its text to its width.
        /// </summary>
        protected override int Height(int parentHeight, UntexturedStyle style) => (int) style.Font.MeasureString(Text).Y;

        internal override void Draw(SpriteBatch batch, UntexturedStyle style) => style.Font.DrawString(batch, Text, Area.Location.ToVector2());
    }

    public class Checkbox : Element {
        public bool Checked;
        private readonly string _label;

        public Checkbox(Anchor anchor, Vector2 size, string label) : base(anchor, size) {
            _label = label;
        }

        protected override void OnClick() => Checked = !Checked;

        // A square box, the checkmark inside it when checked, and the label beside it.
        internal override void Draw(SpriteBatch batch, UntexturedStyle style) {
            var side = Math.Min(Area.Width, Area.Height);
            var box = new Rectangle(Area.X, Area.Center.Y - side / 2, side, side);
            style.CheckboxTexture?.Draw(batch, box);
            if (Checked)
                style.CheckboxCheckmark?.Draw(batch, new Rectangle(box.Center - new Point(side / 4), new Point(side / 2)));
            style.Font.DrawString(batch, _label, new Vector2(box.Right, Area.Center.Y - style.Font.MeasureString(_label).Y / 2));
        }
    }

    public class Button : Element {
        public Action<Element> OnPressed;
        private readonly string _text;

        public Button(Anchor anchor, Vector2 size, string text) : base(anchor, size) {
            _text = text;
        }

        protected override void OnClick() => OnPressed?.Invoke(this);

        internal override void Draw(SpriteBatch batch, UntexturedStyle style) {
            style.ButtonTexture?.Draw(batch, Area);
            style.Font.DrawString(batch, _text, Area.Center.ToVector2() - style.Font.MeasureString(_text) / 2);
        }
    }
}
