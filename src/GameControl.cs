/*
 * Runs the MonoGame loop for a skating scene: entities held by the manager bounce around an 880 by
 * 800 area, while the chief skater is steered across a 20 by 20 grid of 38-pixel cells. Each Draw,
 * NewEndPos rebuilds the grid by blocking cells near any entity and picks a nearby free target
 * cell. InitPathFinding then runs an A* search on a worker task and jumps the skater along the
 * result. Update moves the entities, ends the game when one comes within 60 pixels of the skater,
 * and tweens the drawn skater position. The grid, endPosAI, iColX, processing and findPath are
 * state shared by these methods, and the Pause, Go and Stop buttons change flags and state they
 * read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using IceSkater.GameObjects.Entities;
using MLEM.Extensions;
using MLEM.Font;
using IceSkater.GameMngr;
using IceSkater.GameObjects;
using MLEM.Pathfinding;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;
using MonoGame.Extended.Tweening;
using SpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Point = Microsoft.Xna.Framework.Point;
using Color = Microsoft.Xna.Framework.Color;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using GameTime = Microsoft.Xna.Framework.GameTime;
using Math = System.Math;
using SpriteFont = Microsoft.Xna.Framework.Graphics.SpriteFont;
using GamePad = Microsoft.Xna.Framework.Input.GamePad;
using PlayerIndex = Microsoft.Xna.Framework.PlayerIndex;


namespace IceSkater {
    
    public class GameControl : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Converts the radians from Math.Atan2 to degrees in Angle.
        /// </summary>
        private const double Rad2Deg = 180.0 / Math.PI;

        private ChiefSkater mySkater = new();
        private Mngr gameMngr = new();
        /// <summary>
        /// Drives the Linear field, which is drawn instead of the raw skater position while the
        /// Tweening checkbox is on.
        /// </summary>
        private readonly Tweener _tweener = new();
        /// <summary>
        /// Initialize installs this as the synchronization context, and Update calls Run on it once
        /// per frame, so the continuation after the await in InitPathFinding is posted here instead
        /// of resuming on the worker thread.
        /// </summary>
        private readonly GameThreadContext _gameThread = new();

        public const int MapWidth = 880;
        public const int MapHeight = 800;

        public Vector2 Size = new Vector2(50, 50);
        /// <summary>
        /// Shared by the entities, whose RandomizeVelocity draws from it; it is seeded from a fresh
        /// Guid hash, so runs differ.
        /// </summary>
        public readonly Random Random = new Random(Guid.NewGuid().GetHashCode());

        private Texture2D _texture, _skaterSprite, _chiefSkaterSprite;
        private SpriteFont gameFont;

        private Vector2 _position;
        private Vector2 endPosAI;
        private Vector2 oldChiefPos;
        public bool gamePause = false;

        public UiSystem UiSystem;

        public Panel panel, box, boxBottom;
        private Paragraph txtTime, txtObst;
        private Checkbox cBox1;

        private readonly GraphicsDeviceManager _graphics;
        public SpriteBatch _spriteBatch;

        private List<Component> _gameComponents;
        private Color _backgroundColour = Color.Snow;
        private List<Skater> waste = new List<Skater>();

        /// <summary>
        /// Pathfinding grid indexed [x, y], 20 by 20; true marks a cell free of entities, false a
        /// blocked one, and NewEndPos rebuilds it.
        /// </summary>
        private bool[,] world;
        public readonly CollisionComponent _collisionComponent;
        /// <summary>
        /// Set when an entity touches the skater and cleared only at the start of an in-game
        /// Update, so after a crash it stays true while the game is stopped and Draw keeps showing
        /// the collision text.
        /// </summary>
        private bool crash;
        /// <summary>
        /// Gates Draw's calls to NewEndPos and InitPathFinding.
        /// </summary>
        private bool processing = true;
        private bool init;

        private AStar2 pathfinder;
        private List<Point> path;
        /// <summary>
        /// Pixels per grid cell: cell (x, y) maps to pixel (x*38, y*38), and a pixel maps back by
        /// integer division, e.g. 380/38 = 10.
        /// </summary>
        private int scale = 38;
        /// <summary>
        /// Loop counter for the path walk in InitPathFinding, kept as a field.
        /// </summary>
        private int i;
        private int veloAngle;
        /// <summary>
        /// Set by NewEndPos when it picked a target cell in that call; Draw then starts a new
        /// search.
        /// </summary>
        private bool findPath;
        /// <summary>
        /// Direction of the iColX sweep: false while it counts down towards 4, true while it climbs
        /// back to 19.
        /// </summary>
        private bool moveRev;
        /// <summary>
        /// Counts Update calls; iColX is stepped in NewEndPos only when interval % 20 == 9, i.e.
        /// once every 20 frames.
        /// </summary>
        private int interval = 0;
        /// <summary>
        /// Upper limit on target columns in NewEndPos: a cell qualifies only if x &lt; iColX +
        /// iCol.
        /// </summary>
        private int iColX = 19;

        /// <summary>
        /// Tweened copy of the skater position, written by _tweener through the expression a =&gt;
        /// a.Linear.
        /// </summary>
        public Vector2 Linear;

        public GameControl() {
            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            // The collision space covers the whole map, 880 by 800.
            _collisionComponent = new CollisionComponent(new RectangleF(0, 0, MapWidth, MapHeight));
        }

        protected override void Initialize() {
            System.Threading.SynchronizationContext.SetSynchronizationContext(_gameThread);
            // The 900-pixel width holds only while base.Initialize runs, which calls LoadContent;
            // afterwards the width is set to 880, and Draw centres its prompt on that final width.
            _graphics.PreferredBackBufferWidth = 900;
            _graphics.PreferredBackBufferHeight = MapHeight;
            _graphics.ApplyChanges();


            endPosAI.X = 2;
            endPosAI.Y = 2;
            // Start position in pixels; Stop restores the same values.
            mySkater.position.X = 40;
            mySkater.position.Y = 30;
            processing = true;

            base.Initialize();

            _graphics.PreferredBackBufferHeight = MapHeight;
            _graphics.PreferredBackBufferWidth = MapWidth;
            _graphics.ApplyChanges();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _skaterSprite = Content.Load<Texture2D>("Skaters/ice-skater-clipart-md");
            _chiefSkaterSprite = Content.Load<Texture2D>("Skaters/skating-clipart-md");
            _texture =  Content.Load<Texture2D>("Textures/Test");
            _position = new Vector2(0, 0);
            gameFont = Content.Load<SpriteFont>("Fonts/spaceFont");
            // Allocated here because the NewEndPos and InitPathFinding calls just below read it.
            world = new bool[20, 20];

            // NewEndPos draws the blocked cells, so it needs an open batch.
            _spriteBatch.Begin();
            NewEndPos();
            _spriteBatch.End();

            // Not awaited: InitPathFinding is async void and returns to this method at its first
            // await.
            InitPathFinding();

            var style = new UntexturedStyle(_spriteBatch) {
                PanelTexture = null,
                Font = new GenericSpriteFont(Content.Load<SpriteFont>("Fonts/spaceFont")),
                ButtonTexture = new NinePatch(new TextureRegion(_texture, 24, 8, 16, 16), 4),
                CheckboxTexture = new NinePatch(new TextureRegion(_texture, 24, 8, 16, 16), 4),
                CheckboxCheckmark = new TextureRegion(_texture, 24, 0, 8, 8)
            };

            UiSystem = new UiSystem(this, style);


            panel = new Panel(Anchor.AutoLeft, new Vector2(250, 660), Vector2.Zero) { };
            UiSystem.Add("ExampleUi", panel);

            box = new Panel(Anchor.AutoLeft, new Vector2(250, 1), Vector2.Zero, true);
            txtTime = box.AddChild(new Paragraph(Anchor.TopCenter, 1, "Time: " + Math.Floor(gameMngr.totalTime).ToString()));
            txtObst = box.AddChild(new Paragraph(Anchor.AutoCenter, 1, "Obstacles: "));

            cBox1 = box.AddChild(new Checkbox(Anchor.AutoLeft, new Vector2(25, 35), " Tweening") { PositionOffset = new Vector2(0, 2) }); 

            boxBottom = new Panel(Anchor.BottomLeft, new Vector2(150, 1), Vector2.Zero, true);
            boxBottom.AddChild(new Button(Anchor.AutoLeft, new Vector2(125, 35), "Pause") { OnPressed = element => Pause(), PositionOffset = new Vector2(0, 2) });
            boxBottom.AddChild(new Button(Anchor.AutoLeft, new Vector2(125, 35), "Go on") { OnPressed = element => Go(), PositionOffset = new Vector2(0, 2) } );
            boxBottom.AddChild(new Button(Anchor.AutoLeft, new Vector2(125, 35), "Stop") { OnPressed = element => Stop(), PositionOffset = new Vector2(0, 2) } );
            boxBottom.AddChild(new Button(Anchor.AutoLeft, new Vector2(125, 35), "Exit") { OnPressed = element => Exit(), PositionOffset = new Vector2(0, 2) });

            UiSystem.Add("InfoBox", box);
            UiSystem.Add("BotttomBox", boxBottom);

            processing = true;
            // Starts with the tweened position drawn.
            cBox1.Checked = true;

            Debug.Print(" LoadContent #  processing = true; " + Math.Floor(gameMngr.totalTime).ToString());
        }

        protected override void Update(GameTime gameTime)
        {
            if(GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();

            _gameThread.Run();
            // Starts a tween every frame from Linear toward the skater's current position over one
            // second, repeating with auto-reverse and BackOut easing.
            _tweener.TweenTo(target: this, expression: a => a.Linear, toValue: new Vector2(mySkater.position.X, mySkater.position.Y), duration: 1f)
                .RepeatForever().AutoReverse().Easing(EasingFunctions.BackOut);

            // Seconds since the last frame, used to advance all tweens.
            float dt = gameTime.GetElapsedSeconds();
            _tweener.Update(dt);

            // Update the actual game
            base.Update(gameTime);
            interval++;
            UiSystem.Update(gameTime);

            // While paused, entity movement, the contact check and the collision component are
            // skipped; tweens, interval and the UI still advance.
            if (gamePause == false)
            {
                if (gameMngr.inGame)
                {
                    crash = false;

                    mySkater.Update(gameTime);

                    foreach (var r in waste)
                    {
                        gameMngr.skaters.Remove(r);
                    }
                }

                gameMngr.conUpdate(gameTime, this, MapWidth, MapHeight);

                foreach (var entity in gameMngr._entities)
                    entity.Update(gameTime);

                foreach (var entity in gameMngr._entities)
                {
                    // The contact distance is 30 plus the skater radius, 60 by default, and the
                    // check runs even when no game is in progress. For example, an entity at (100,
                    // 100) and the skater at (140, 130) are 50 apart, which ends the game.
                    var radius = 30 + mySkater.radius;

                    if (Vector2.Distance(entity.Bounds.Position, mySkater.position) < radius)
                    {
                        //Crashed, end Game
                        gameMngr.inGame = false;
                        // defaultPosition is a Vector2 struct, so the skater gets a copy.
                        mySkater.position = ChiefSkater.defaultPosition;
                        crash = true;
                    }
                }

                _collisionComponent.Update(gameTime);

                base.Update(gameTime);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // The batch is scaled by 38 so that NewEndPos can draw grid cells as 1-by-1 rectangles
            // in cell units.
            _spriteBatch.Begin(samplerState: SamplerState.PointClamp, effect: null, blendState: null, transformMatrix: Matrix.CreateScale(scale), sortMode: SpriteSortMode.Deferred, depthStencilState:null, rasterizerState: null);


            if (processing)
                NewEndPos();

            // During the first two seconds of totalTime, a search starts every frame regardless of
            // findPath.
            if ((findPath && processing) || Math.Floor(gameMngr.totalTime) < 2)
                InitPathFinding();

            _spriteBatch.End();
            // Restarted without the scale matrix, so the sprites and text below use pixel
            // coordinates.
            _spriteBatch.Begin();

            foreach (var e in gameMngr._entities)
            {
                e.Draw(_spriteBatch);
                // The sprite is offset by (-20, -60) from the entity's bounds position.
                _spriteBatch.Draw(_skaterSprite, new Vector2(e.Bounds.Position.X - 20, e.Bounds.Position.Y - 60), Color.White);
            }

            // Shown only once totalTime reaches 2 seconds.
            if (crash && Math.Floor(gameMngr.totalTime) > 1)
                _spriteBatch.DrawString(gameFont, "Obstacles: COLLISION !!", new Vector2(3, 172), Color.White);

            // The Tweening checkbox chooses between the tweened Linear and the raw position; both
            // are drawn 40 pixels up and left.
            if (cBox1.Checked) {
                _spriteBatch.Draw(_chiefSkaterSprite, new Vector2(Linear.X - 40, Linear.Y - 40), Color.White);    
            }
            else
            {
                _spriteBatch.Draw(_chiefSkaterSprite, new Vector2(mySkater.position.X - 40, mySkater.position.Y - 40), Color.White);    
            }


            oldChiefPos.X = mySkater.position.X;
            oldChiefPos.Y = mySkater.position.Y;

            if (!gameMngr.inGame)
            {
                string textNewGame = "Press Enter to Start the Game!";
                Vector2 sizeEG = gameFont.MeasureString(textNewGame);
                // With the final width of 880, centerX is 440, and the prompt is centred on it at
                // y = 200.
                int centerX = _graphics.PreferredBackBufferWidth / 2;
                _spriteBatch.DrawString(gameFont, textNewGame, new Vector2(centerX - (sizeEG.X / 2), 200), Color.White);
            }

            _spriteBatch.End();

            txtTime.Text = "Time: " + Math.Floor(gameMngr.totalTime).ToString();
            // The label reads "Skaters" with the entity count, replacing the "Obstacles" text set
            // in LoadContent.
            txtObst.Text = "Skaters: " + gameMngr._entities.Count.ToString();
            UiSystem.Draw(gameTime, _spriteBatch);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Builds an A* pathfinder over world and searches from the skater's cell to endPosAI on a
        /// worker task. If no path is found during a game, it picks a new target, teleports the
        /// skater there and starts another search without awaiting it. Otherwise it walks the
        /// skater through every path point in one pass.
        /// </summary>
        private async void InitPathFinding() {
            path = null;

            pathfinder = new AStar2((pos, nextPos) => {

                // The cost is 1 for a free cell inside the 20 by 20 grid and infinity for blocked
                // or out-of-range cells.
                return nextPos.X >= 0 && nextPos.Y >= 0 && nextPos.X < 20 && nextPos.Y < 20
                    ? world[nextPos.X, nextPos.Y] ? 1 : float.PositiveInfinity
                    : float.PositiveInfinity;

            }, false);

            // Pixel position to cell by integer division: a skater at (40, 30) starts from cell
            // (1, 0).
            Stack<Point> foundPath = await Task.Run(() => pathfinder.FindPath(new Point((int) mySkater.position.X / scale, (int) mySkater.position.Y / scale),
                new Point((int) endPosAI.X, (int) endPosAI.Y)));

            path = foundPath != null ? foundPath.ToList() : null;

            if (path == null && gameMngr.inGame) {
                // Unlike in NewEndPos, this step of iColX is not tied to interval.
                if (iColX > 4 && !moveRev)
                {
                    iColX--;
                }

                processing = true;
                // Uses the default batch here, not the scaled one from Draw.
                _spriteBatch.Begin();
                NewEndPos();
                _spriteBatch.End();

                // Teleports the skater to the new target cell, in pixels, before searching again.
                mySkater.position.X = endPosAI.X * scale;
                mySkater.position.Y = endPosAI.Y * scale;
                // Unawaited recursive call; each failed search can start another.
                InitPathFinding();
                // Keeps the iColX sweep within 4..19, with the same rules as NewEndPos.
                if (iColX == 4)
                {
                    moveRev = true;
                } 

                if (iColX == 19)
                {
                    moveRev = false;    
                }

                if (moveRev && interval % 20 == 9)
                {
                    iColX++;
                }

                Debug.Print(" Z 440 - Couldn't find a path, trying again; iColX -= " + iColX);

            } else {
                if (path != null && path.Count > 1 && gamePause == false) {

                    // Index 0 is skipped. Each later point overwrites endPosAI and the position,
                    // so after the loop the skater sits on the final point with no frame drawn
                    // between steps.
                    for (i = 1; i < path.Count; i++) {
                        var second = path[i];

                        if (i < path.Count ) {
                            processing = false;
                            endPosAI.X = second.X;
                            endPosAI.Y = second.Y;
                            mySkater.position.X = endPosAI.X * scale;
                            mySkater.position.Y = endPosAI.Y * scale;
                        }
                    }

                    processing = true;

                    if (path.Count == 1)
                    {
                        var first = path[0];

                        processing = false;
                        endPosAI.X = first.X;
                        endPosAI.Y = first.Y;
                        mySkater.position.X = endPosAI.X * scale;
                        mySkater.position.Y = endPosAI.Y * scale;
                        processing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes world and picks a target cell near the skater. It steps iColX first, then
        /// makes four passes over every cell, blocking cells near entities and recording qualifying
        /// free cells in endPosAI.
        /// </summary>
        public void NewEndPos() {

            findPath = false;

            // iColX falls by one every 20 frames until it reaches 4, flips moveRev, then climbs
            // back to 19. At iColX 5 on a step frame, it drops to 4, sets moveRev and rises back
            // to 5 within the same call.
            if (iColX > 4 && !moveRev && interval % 20 == 9)
            {
                iColX--;
            }
            if (iColX == 4)
            {
                moveRev = true;
            }

            if (iColX == 19)
            {
                moveRev = false;    
            }
            if (moveRev && interval % 20 == 9)
            {
                iColX++;
            }

            var blank = _spriteBatch.GetBlankTexture(); //init the placeholder
            // The window shrinks with each pass, and a match found in a later, smaller pass
            // overwrites one from an earlier pass, so the ring nearest the skater wins.
            for (var iCol = 5; iCol > 1; iCol--)
            {
                for (var x = 0; x < 20; x++) {
                    for (var y = 19; y > -1; y--) {
                        // Each cell is reset to free, then blocked if any entity is close.
                        world[x, y] = true;
                        if (world[x, y]) {
                            foreach (var skater in gameMngr._entities) {
                                Vector2 worldXY = new Vector2(x, y);

                                // Block radius in pixels, measured from the cell's top-left pixel
                                // scale * (x, y); with a 1-pixel blank texture it is 30 + 38/2 =
                                // 49.
                                var radius = 30 + blank.Width * scale / 2;

                                if (Vector2.Distance(skater.Bounds.Position, scale * worldXY)<radius)
                                { world[x, y] = false; }
                            }

                            if (world[x, y] == false)
                                _spriteBatch.Draw(blank, new Rectangle(x, y, 1, 1), Color.Transparent);
                        }

                        // A candidate must be an interior cell (3..18 on both axes) that is free
                        // and has four free neighbours. The x+1 and y-1 neighbours are not yet
                        // recomputed in this pass, so they still hold values from the previous
                        // pass or call.
                        if (gameMngr.inGame && x > 2 && x < 19 && y > 2 && y < 19 && world[x, y] && world[x-1, y] && world[x+1, y] && world[x, y-1] && world[x, y+1]) {

                            // Equivalent to |cellX - x| < iCol and |cellY - y| < iCol: with the
                            // skater in cell (10, 10) and iCol 2, both x and y range over 9..11.
                            if (((int)mySkater.position.X / scale) - x > -iCol && x-((int)mySkater.position.X / scale) > -iCol &&
                                ((int)mySkater.position.Y / scale) - y > -iCol && y-((int)mySkater.position.Y / scale) > -iCol)
                            {
                                // Within a pass the last match in scan order wins, i.e. the
                                // highest x below iColX + iCol, then the lowest y.
                                if (x < iColX+iCol)
                                {
                                    endPosAI.X = x; endPosAI.Y = y;
                                    findPath = true;
                                }
                            }

                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Heading from start to end in degrees, with Y flipped so that screen-up is positive: end
        /// (1, -1) from start (0, 0) gives 45.
        /// </summary>
        private double Angle(double startY, double endY, double startX, double endX) {
            var y = startY - endY;
            var x = endX - startX;

            return Math.Atan2(y, x) * Rad2Deg;
        }

        private void Pause()
        {
            // Read by Update and InitPathFinding to hold movement.
            gamePause = true;
        }

        private void Go()
        {
            gamePause = false;
        }
        
        private void Stop()
        {
            // Ends the game, removes every entity from both the manager and the collision
            // component, and resets the target and skater to the values Initialize sets.
            gameMngr.inGame = false;
            gameMngr._entities.ForEach(_collisionComponent.Remove);
            gameMngr._entities.Clear();
            init = true;
            endPosAI.X = 2;
            endPosAI.Y = 2;
            mySkater.position.X = 40;
            mySkater.position.Y = 30;
        }
    }
}
